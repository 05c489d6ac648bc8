/*
 * Loads avatar color entries from a pipe-separated text resource into a map keyed by prefab ID,
 * and offers lookups by ID or by ARGB value. The Instance getter creates and loads the shared map
 * on first access, and every lookup reads the dictionary that Read fills. Entries are turned into
 * shop CardInfo records, or into live Card objects cloned from one of two generic unlock prefabs
 * chosen by clothes or hair type. WriteToFile does the reverse, writing one text line per entry.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using QuateVia.files;
using UnityEngine.Assertions;
using System.IO;
using System.Text;

namespace QuateVia.game {
    /**
     * Class that handles mapping of avatar related colors...
     **/
    public class ColorsMap {

        public const string COLORS_MAP_FILE_PATH = "Assets/shared/Cards/Resources/ColorsMap.txt";
        public const string COLORS_MAP_RES_FILE = "ColorsMap";

        //mapping of prefab IDs vs colors
        private Dictionary<int, ColorCardInfo> colorMap;
        private static ColorsMap _instance;

        public ColorsMap() {
        }

        /**
        get or creates the singleton instance
        **/
        public static ColorsMap Instance {
            get {
                // The map is loaded only once, on the first Instance access, and later calls
                // return the same object.
                if (_instance == null) {

                    _instance = new ColorsMap();
                    _instance.Load();
                }
                return _instance;
            }
        }

        /**
         * Returns ColorID based on color, 0 if not found
         */
        public int FindColorID(uint rgb) {
            // This is a linear scan over all entries; if several entries share an ARGB value,
            // whichever one the dictionary yields first wins.
            foreach(ColorCardInfo info in colorMap.Values) {
                if (info.colorARGB == rgb) {
                    return info.prefabID;
                }
            }

            // The value is logged in hex, so 16711935 appears as FF00FF.
            Debug.Log("Color value " + rgb.ToString("X") + " not mapped");

            return 0;
        }

        /**
         * Returns true if color exists
         */
        public bool ColorExists(int id) {
            return colorMap.ContainsKey(id);
        }

        /**
         * Returns color card info by id
         */
        public ColorCardInfo GetColorCardInfo(int id) {
            // Unmapped IDs throw ArgumentException, so GetColorARGB, GetColor and the instance
            // CreateCardInstance throw for them too.
            if (!ColorExists(id)) {
                throw new System.ArgumentException("Color ID " + id + " is not mapped");
            }
            return colorMap[id];
        }

        /**
         * Returns the color
         */
        public uint GetColorARGB(int id) {
            var colorInfo = GetColorCardInfo(id);
            return colorInfo.colorARGB;
        }

        /// <summary>
        /// Returns the color
        /// </summary>
        public Color GetColor(int id) {
            return GetColorARGB(id).ARGBUIntToColor();
        }


        /**
         * Loads all game color data from a resource file
         **/
        public void Load() {
            TextAsset textAsset = (TextAsset)Resources.Load(COLORS_MAP_RES_FILE);

            if (textAsset != null) {
                // Each line of the resource becomes one entry in Read.
                List<string> lines = FileOperations.ReadTextLinesList(textAsset.bytes, true);
                Read(lines);
            }

            Resources.UnloadAsset(textAsset);
        }

        private void Read(List<string> lines) {

            colorMap = new Dictionary<int, ColorCardInfo>();

            for (var i = 0; i < lines.Count; i++) {
                ColorCardInfo colorInfo = ParseInfo(lines[i]);
                // Indexer assignment means a later line with a repeated ID replaces the earlier
                // one instead of throwing.
                colorMap[colorInfo.prefabID] = colorInfo;
            }
        }

        /**
         * Writes CSV list of all Colors
         **/
        public static void WriteToFile(FileInfo file, List<ColorCardInfo> colors) {

            // Write colors map to file
            StringBuilder sb = new StringBuilder();

            foreach (ColorCardInfo info in colors) {
                // Each entry's ToString text is written on its own line, ending with '\n'.
                sb.Append(info.ToString());
                sb.Append('\n');
            }

            FileOperations.WriteTextFile(file, sb.ToString());
        }

        private ColorCardInfo ParseInfo(string line) {
            //fields: id|type|color|price|reward

            string[] split = line.Split('|');
            var color = new ColorCardInfo();
            color.prefabID = int.Parse(split[0]);
            color.colorType = (ColorUnlockType)Enum.Parse(typeof(ColorUnlockType), split[1]);
            // The color is hex without a 0x prefix, and a failed parse leaves colorARGB at 0
            // instead of throwing, unlike the int and enum fields. For example,
            // 5|Clothes|FF00FF00|100|1 gives ID 5, type Clothes, color 0xFF00FF00, price 100 and
            // reward true.
            uint.TryParse(split[2], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out color.colorARGB);
            color.price = int.Parse(split[3]);
            // Only the exact text 1 marks a reward color; anything else gives false.
            color.rewardColor = split[4] == "1";

            return color;
        }

        public static CardInfo GetCardInfo(ColorCardInfo colorCardInfo) {
            CardFeature features;
            string commonComponent;
            // Every type other than Clothes is treated as hair.
            if (colorCardInfo.colorType == ColorUnlockType.Clothes) {
                features = CardFeature.AvatarColorUnlock | CardFeature.AvatarClothing;
                commonComponent = "ColorClothes";
            } else {
                features = CardFeature.AvatarColorUnlock | CardFeature.AvatarHair;
                commonComponent = "ColorHair";
            }
            if (colorCardInfo.rewardColor) {
                // Reward colors can be granted but are kept out of sale.
                features |= CardFeature.PossibleReward | CardFeature.NotForSale;
            }
            // The name uses uppercase hex without leading zeros, so 0x00FF00FF becomes
            // Color#FF00FF; the card is a hidden permanent use-on-acquire card.
            return new CardInfo(colorCardInfo.prefabID, "Color#" + colorCardInfo.colorARGB.ToString("X"), CardCategory.USE_ON_ACQUIRE, features, CardPermanentType.PERMANENT_HIDDEN, commonComponent, colorCardInfo.price, CardPriceCategory.TRASH);
        }

        public Card CreateCardInstance(CardInfo cardInfo) {
            ColorCardInfo info = GetColorCardInfo(cardInfo.prefabID);
            // The CardInfo name overrides the generated Color# name.
            return CreateCardInstance(info, cardInfo.name);
        }

        public static Card CreateCardInstance(ColorCardInfo colorInfo, string name = null) {
            GameObject colorCardObject;
            if (colorInfo.colorType == ColorUnlockType.Clothes) {
                colorCardObject = Resources.Load("GenericClothesColorUnlock") as GameObject;
            } else {
                colorCardObject = Resources.Load("GenericHairColorUnlock") as GameObject;
            }
            // The fields below are set on this clone, not on the loaded prefab asset, and the
            // clone is hidden from the hierarchy.
            colorCardObject = UnityEngine.Object.Instantiate(colorCardObject);
            colorCardObject.hideFlags = HideFlags.HideInHierarchy;
            Card card = colorCardObject.GetComponent<Card>();
            card.prefabID = colorInfo.prefabID;
            card.price = colorInfo.price;
            // The same name is put on both the GameObject and the Card component.
            colorCardObject.name = card.name = (name != null ? name : ("Color#" + colorInfo.colorARGB.ToString("X")));
            var icon = colorCardObject.GetComponent<CardIconColor>();
            // The icon shows the actual color, converted from the stored ARGB value.
            icon.iconColor = colorInfo.colorARGB.ARGBUIntToColor();
            return card;
        }

        internal List<CardInfo> GetNonDefaultColorCardInfos() {
            var cards = new List<CardInfo>();
            foreach(ColorCardInfo info in colorMap.Values) {
                // Colors the avatar has by default are skipped, so only unlockable colors become
                // cards.
                if (!avatar.AvatarColors.IsDefaultColor(info.prefabID)) {
                    var card = GetCardInfo(info);
                    cards.Add(card);
                }
            }
            return cards;
        }

        internal IEnumerable<ColorCardInfo> GetColors() {
            return colorMap.Values;
        }

        /// <summary>
        /// Gets filtered color cards
        /// </summary>
        /// <param name="colorType">Type of the color.</param>
        /// <param name="includeDefault">If true default colors will be included.</param>
        public IEnumerable<ColorCardInfo> GetColors(ColorUnlockType colorType, bool includeDefault = true) {
            var list = new List<ColorCardInfo>();
            foreach (ColorCardInfo info in colorMap.Values) {
                if (info.colorType == colorType) {
                    // With includeDefault false, default avatar colors are also filtered out after
                    // the type check.
                    if (includeDefault || !avatar.AvatarColors.IsDefaultColor(info.prefabID)) {
                        list.Add(info);
                    }
                }
            }
            return list;
        }

    }
}
