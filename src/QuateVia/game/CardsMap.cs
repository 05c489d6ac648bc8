/*
 * Reads the card map lines into a lazily created singleton that maps card IDs to prefab paths.
 * Cards that pass the game's category, feature, obsolete and blacklist checks also get parsed
 * CardInfo entries, and ColorsMap's color infos are merged in afterwards. Lookups by ID or name
 * return CardInfo.defaultCard for unknown cards. GetCard and GetCardAsync turn an info into its
 * prefab's Card and refuse ID 0, color unlocks and color IDs.
 */
using QuateVia.avatar.items;
using QuateVia.sound;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace QuateVia.game
{
    public class CardsMap : PrefabsMap
    {
        public const string CARDS_FOLDER = "Cards/Resources/CardPrefabs/";
        public const string CARDS_PATH = "Assets/shared/Cards/Resources/CardPrefabs/";
        public const string MAP_FILE_PATH = "Assets/shared/Cards/Resources/CardsMap.txt";
        public const string GENERATED_COLOR = "GEN_COL";

        // NOTE: Update this whenever obsolete cards are added or removed.
        public static readonly int[] OBSOLETE_CARDS = {
            -29362334,
            -730106562,
            1673640702,
            -1673905632,
            -192157945,
            -581576602,
            -684317286,
            420994263,
            1993067076,
            -1482748469,
            -448323733,
            -818617209
        };

        /// <summary>
        /// A coroutine yielding on this waits until ready is set, which GetCardAsync does after its
        /// callback returns.
        /// </summary>
        public class WaitWhileLoading : CustomYieldInstruction
        {
            public override bool keepWaiting { get { return !ready; } }
            public bool ready = false;
        }

        private static CardsMap _instance;
        /// <summary>
        /// Holds the IDs dropped by the checks in Load; GetCardInfo uses it only to skip the
        /// not-mapped warning.
        /// </summary>
        private List<int> filteredPrefabs = new List<int>();
        private Dictionary<int, CardInfo> cardInfoMap = new Dictionary<int, CardInfo>();

        private CardsMap() {}

        /// <summary>
        /// Each line is an id, '|', a prefab path, '|', then the CardInfo fields. For example
        /// "123|Cards/X|2|1|0|A|50" maps 123 to "Cards/X", names the card "X" and passes
        /// "2|1|0|A|50" to CardInfo.Parse. Every line gets a path, even one that is filtered later.
        /// </summary>
        protected override void Load(IList<string> lines)
        {
            prefabsMap = new Dictionary<int, string>();
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                int numEndPos = line.IndexOf('|');
                int pathEndPos = line.IndexOf('|', numEndPos + 1);
                if (pathEndPos < 0)
                {
                    pathEndPos = line.Length - 1;
                }
                int id = int.Parse(line.Substring(0, numEndPos));
                numEndPos += 1;
                string pathStr = line.Substring(numEndPos, pathEndPos - numEndPos);
                prefabsMap[id] = pathStr;

                // The name is the last path segment, so "Cards/X" gives "X"; a path without '/' is
                // used whole.
                string name = pathStr.Substring(pathStr.LastIndexOf('/') + 1);

                CardInfo card =CardInfo.Parse(id, name, line.Substring(pathEndPos+1));

                // A card is kept only if its category and its features each share a bit with the
                // allowed values in GameSettings. A card with no features, value 0, therefore
                // always fails this check.
                if (((card.cardCategory & GameSettings.cardSettings.availableCardCategories) == 0) ||
                    ((card.features &  GameSettings.cardSettings.availableCardFeatures) == 0))
                {
                    filteredPrefabs.Add(card.prefabID);
                }
                else if (IsCardObsolete(card.prefabID))
                {
                    // If the card is filtered out as obsolete, don't try to advertise it
                    // in the store, it won't be available in the inventory either
                    filteredPrefabs.Add(card.prefabID);
                }
                else if (GameSettings.cardSettings.BlacklistedCardIDs != null && GameSettings.cardSettings.BlacklistedCardIDs.Contains(card.prefabID))
                {
                    filteredPrefabs.Add(card.prefabID);
                }
                else
                {
                    cardInfoMap[card.prefabID] = card;
                }
            }

            // Add color info to map that's not found in the card map
            var colorInfos = ColorsMap.Instance.GetNonDefaultColorCardInfos();
            // Color infos are added after the checks, so they are never filtered and they replace
            // any card entry with the same ID.
            foreach (CardInfo info in colorInfos)
            {
                cardInfoMap[info.prefabID] = info;
            }
        }

        internal static void ForceInit()
        {
            if (_instance == null)
                CreateInstance();
        }

        public static CardsMap Instance
        {
            get
            {
                if (_instance == null)
                    CreateInstance();
                return _instance;
            }
        }

        private static void CreateInstance()
        {
            _instance = new CardsMap();
            // The base is given the map name without folder or extension, "CardsMap" for
            // MAP_FILE_PATH.
            _instance.Initialize(System.IO.Path.GetFileNameWithoutExtension(MAP_FILE_PATH));
        }

        /// <summary>
        /// Returns true only for IDs in cardInfoMap, which includes the color infos. Filtered,
        /// obsolete and blacklisted cards return false even though their paths are mapped.
        /// </summary>
        public static bool CheckIDExists(int id)
        {
            return Instance.cardInfoMap.ContainsKey(id);
        }

        public static int FindResourceID(string assetPath)
        {
            return Instance.FindResID(assetPath);
        }

        public override GameObject GetPrefab(int prefabID)
        {
            // Color IDs share the ID space with cards, so they are rejected before the base
            // lookup.
            if (ColorsMap.Instance.ColorExists(prefabID))
            {
                throw new ArgumentException(prefabID + " is a color!");
            }

            return base.GetPrefab(prefabID);
        }

        public override void GetPrefabAsync(int prefabID, GetPrefabAsyncCallback callback)
        {
            if (ColorsMap.Instance.ColorExists(prefabID))
            {
                throw new ArgumentException(prefabID + " is a color!");
            }

            base.GetPrefabAsync(prefabID, callback);
        }

        /// <summary>
        /// Unlike the CardInfo overload, this one makes no ID or color-unlock check. When the
        /// prefab lacks a Card it logs an error and returns null instead of throwing.
        /// </summary>
        public Card GetCard(int prefabID)
        {
            GameObject prefab = this.GetPrefab(prefabID);
            Card card = prefab.GetComponent<Card>();
            if (card == null)
            {
                Debug.LogError("Card prefab does not contain Card script, ID " + prefabID);
            }
            return card;
        }

        public CardInfo GetCardInfo(int prefabID)
        {
            // Unknown IDs yield CardInfo.defaultCard, whose prefabID 0 the GetCard overloads
            // reject. The warning is skipped for IDs dropped on purpose.
            if (!cardInfoMap.ContainsKey(prefabID))
            {
                if (!filteredPrefabs.Contains(prefabID) && !IsCardObsolete(prefabID))
                {
                    Debug.LogWarning("Card " + prefabID + " not mapped");
                }
                return CardInfo.defaultCard;
            }
            return cardInfoMap[prefabID];
        }

        public CardInfo FindCardInfoByName(string cardName)
        {
            // Names match case-insensitively. With duplicate names, the result is whichever entry
            // the dictionary enumerates first.
            foreach (CardInfo ci in cardInfoMap.Values)
            {
                if (ci.name.Equals(cardName, StringComparison.OrdinalIgnoreCase))
                {
                    return ci;
                }
            }
            return CardInfo.defaultCard;
        }

        public void GetFilteredCardInfoList(ref List<CardInfo> list)
        {
            // A null list is replaced by a new one. Otherwise entries are appended and duplicates
            // already in the list are kept.
            if (list == null) list = new List<CardInfo>(cardInfoMap.Values);
            else list.AddRange(cardInfoMap.Values);
        }

        public Card GetCard(CardInfo cardInfo)
        {
            if (cardInfo.prefabID == 0)
            {
                throw new ArgumentException(String.Format("CardInfo prefab ID is 0 (name {0})", cardInfo.name));
            }
            // Color unlock infos come from ColorsMap, not from a card prefab, so they are refused
            // here.
            if ((cardInfo.features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock)
            {
                throw new ArgumentException("Can't fetch Card objects for color unlocks");
            }

            GameObject prefab = GetPrefab(cardInfo.prefabID);
            if (prefab == null)
            {
                throw new System.InvalidOperationException(String.Format("Could not find prefab by ID {0}, name {1}",
                    cardInfo.prefabID, cardInfo.name));
            }
            return prefab.GetComponent<Card>();
        }

        public delegate void GetCardAsyncCallback(Card result);

        public WaitWhileLoading GetCardAsync(CardInfo cardInfo, GetCardAsyncCallback callback)
        {
            if (cardInfo.prefabID == 0)
            {
                throw new ArgumentException(String.Format("CardInfo prefab ID is 0 (name {0})", cardInfo.name));
            }
            if ((cardInfo.features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock)
            {
                throw new ArgumentException("Can't fetch Card objects for color unlocks");
            }

            var wait = new WaitWhileLoading();
            // The callback runs inside the base loader's callback. Ready is set only after the
            // callback returns, so a waiting coroutine resumes with the Card already delivered.
            GetPrefabAsync(cardInfo.prefabID, prefab =>
                {
                    if (prefab == null)
                    {
                        throw new System.InvalidOperationException(String.Format("Could not find prefab by ID {0}, name {1}",
                            cardInfo.prefabID, cardInfo.name));
                    }
                    callback(prefab.GetComponent<Card>());
                    wait.ready = true;
                });
            return wait;
        }

        public static bool IsCardObsolete(int cardID) {
            for (int i = 0; i < OBSOLETE_CARDS.Length; ++i) {
                if (OBSOLETE_CARDS[i] == cardID) {
                    return true;
                }
            }
            return false;
        }
    }

    public struct ColorCardInfo
    {
        public static ColorCardInfo defaultCard;

        public int prefabID;
        public uint colorARGB;
        public ColorUnlockType colorType; // Color locking type
        public int price;
        public bool rewardColor;

        /// <summary>
        /// Writes the id, the color type as an integer, the ARGB value as uppercase hex without
        /// leading zeros, the price, and 1 or 0 for rewardColor. For example, ID 5, type 1,
        /// 0x00FF0000, price 20 and reward true give "5|1|FF0000|20|1".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}|{1}|{2}|{3}|{4}",
                this.prefabID,
                (int)this.colorType,
                this.colorARGB.ToString("X"),
                this.price,
                this.rewardColor ? "1" : "0");
        }
    }

    public class ColorCardInfoComparer : IComparer<ColorCardInfo>
    {
        public int Compare(ColorCardInfo c1, ColorCardInfo c2)
        {
            // Orders by the colors themselves, converting each packed ARGB value to a Color first;
            // ID and price play no part.
            return QuateVia.avatar.CustomColorComparer.CompareMethod(c1.colorARGB.ARGBUIntToColor(), c2.colorARGB.ARGBUIntToColor());
        }
    }

}
