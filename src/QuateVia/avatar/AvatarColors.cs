/*
 * Keeps the player's unlocked hair and clothes color IDs and turns them into sorted lists of
 * colors. An AvatarColors instance seeds both lists with the built-in default IDs, then appends
 * the IDs saved in PlayerProgress. Saved IDs that game.ColorsMap does not know are dropped, and
 * the cleaned list is written back. Unlocking adds an ID both to the in-memory list and to the
 * saved progress list. Colors are looked up in ColorsMap and ordered by CustomColorComparer, which
 * ColorUnlock lists reach through CustomColorUnlockComparer.
 */
using QuateVia.player;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.avatar
{
    /// <summary>
    /// Contains color-related data and operations.
    /// </summary>
    [System.Serializable]
    public struct ColorUnlock : System.IEquatable<ColorUnlock>
    {
        public int prefabID;
        public Color color;

        /// <summary>
        /// Two unlocks are equal when their prefab IDs match, whatever their colors; the hash code
        /// agrees with this.
        /// </summary>
        public bool Equals(ColorUnlock other)
        {
            return other.prefabID == prefabID;
        }

        public override int GetHashCode()
        {
            return prefabID.GetHashCode();
        }
    }

    internal class CustomColorUnlockComparer : IComparer<ColorUnlock>
    {
        /// <summary>
        /// Orders unlocks by color alone and ignores the prefab ID.
        /// </summary>
        public int Compare(ColorUnlock u1, ColorUnlock u2)
        {
            return CustomColorComparer.CompareMethod(u1.color, u2.color);   
        }
    }


    public class CustomColorComparer : IComparer<Color>
    {
        public int Compare(Color x, Color y)
        {
            return CompareMethod(x, y);
        }

        /// <summary>
        /// Grey colors, whose second HSL component is zero or below, sort before all others, and
        /// among themselves lighter first. Other colors sort by ascending hue, then lighter first,
        /// then by the second component, highest first. Hue and lightness count as equal when their
        /// squared difference is within 0.001 and 0.00001, that is about 0.032 and 0.0032 apart.
        /// For example, hues 0.10 and 0.12 differ by 0.02, which squares to 0.0004, so lightness
        /// decides.
        /// </summary>
        public static int CompareMethod(Color x, Color y)
        {
            float hX, pX, lX, hY, pY, lY;
            x.ToHSL(out hX, out pX, out lX);
            y.ToHSL(out hY, out pY, out lY);

            if (pX <= 0 && pY <= 0)
                return lY.CompareTo(lX);

            // X is grey, comes first.
            if (pX <= 0 && pY > 0)
                return -1;

            if (pY <= 0 && pX > 0)
                return 1;

            float diff = hX - hY;
            if (diff * diff > 0.001f)
                return hX.CompareTo(hY);
            
            // Take lightness, give slight emphasis to lighter colors (looks better in UI)
            diff = lX - lY;
            if (diff * diff > 0.00001f)
                return lY.CompareTo(lX);
            
            return pY.CompareTo(pX);
        }
    }

    /// <summary>
    /// Wraps player customization color logic. Does not instantiate objects.
    /// </summary>
    public class AvatarColors
    {
        public static readonly int[] DEFAULT_HAIR_COLOR_IDS     = { -1502751873, 416910926, 386249759 }; // Brown, Blonde, Black
        public static readonly int[] DEFAULT_CLOTHES_COLOR_IDS = { -1140426064, -1449440961, 574837557 };

        private PlayerProgress playerProgress;

        private List<int> unlockedHairColors    = new List<int>();
        private List<int> unlockedClothesColors = new List<int>();

        private CustomColorUnlockComparer customColorComparer = new CustomColorUnlockComparer();

        /// <summary>
        /// Defaults go in first, so they lead both lists; saved IDs follow in the reverse of their
        /// saved order, because LoadUnlockedColors walks the saved list backwards.
        /// </summary>
        public AvatarColors(PlayerProgress playerProgress)
        {
            this.playerProgress = playerProgress;

            // Load the unlocked colors from player progress data

            foreach (int item in AvatarColors.DEFAULT_HAIR_COLOR_IDS)
            {
                unlockedHairColors.Add(item);
            }

            foreach (int item in AvatarColors.DEFAULT_CLOTHES_COLOR_IDS)
            {
                unlockedClothesColors.Add(item);
            }

            LoadUnlockedColors(unlockedHairColors, ProgressID.unlockedHairColors);
            LoadUnlockedColors(unlockedClothesColors, ProgressID.unlockedClothesColors);
        }

        /// <summary>
        /// Counts both lists together, defaults included.
        /// </summary>
        public int UnlockedColorsCount
        {
            get
            {
                return unlockedClothesColors.Count + unlockedHairColors.Count;
            }
        }

        public int UnlockedNonDefaultColorsCount
        {
            get
            {
                return Mathf.Max(0, UnlockedColorsCount - DEFAULT_CLOTHES_COLOR_IDS.Length - DEFAULT_CLOTHES_COLOR_IDS.Length);
            }            
        }

        /// <summary>
        /// Reads the saved ID list for progressID and appends to unlocks each ID that ColorsMap
        /// still knows. Unknown IDs are logged and collected, then removed from a copy of the saved
        /// list, and that copy replaces the saved setting. The fetched list itself is not modified
        /// here, and a missing setting (null) adds nothing.
        /// </summary>
        private void LoadUnlockedColors(List<int> unlocks, ProgressID progressID)
        {
            List<int> unlockedHairColorsFromProgress = playerProgress.GetSetting<List<int>>(progressID, null);     
            bool updateProgress = false;   
            List<int> removingColors = null;
            if (unlockedHairColorsFromProgress != null)
            {
                for (int i = unlockedHairColorsFromProgress.Count - 1; i >= 0; --i)
                {
                    int unlockedPrefabColorID = unlockedHairColorsFromProgress[i];
                    if (game.ColorsMap.Instance.ColorExists(unlockedPrefabColorID))
                    {
                        unlocks.Add(unlockedPrefabColorID);
                    }
                    else
                    {                        
                        Debug.LogError("Could not find color by ID " + unlockedPrefabColorID);
                        updateProgress = true;
                        if (removingColors == null)
                        {
                            removingColors = new List<int>();
                        }
                        removingColors.Add(unlockedPrefabColorID);
                    }
                }

                if (updateProgress)
                {
                    Debug.LogWarning("Updated " + progressID + " due to erroneous IDs");
                    List<int> updatedColors = new List<int>(unlockedHairColorsFromProgress);
                    for (int i = 0; i < removingColors.Count; ++i)
                    {
                        updatedColors.Remove(removingColors[i]);
                    }

                    playerProgress.SetSetting(progressID, updatedColors);
                    updateProgress = false;
                }
            }
        }

        /// <summary>
        /// Gets a list of all unlocked color IDs in no particular order.
        /// </summary>
        public List<int> GetUnlockedColorIDs()
        {
            // Hair IDs come first, then clothes IDs; the result is a new list, so changing it does
            // not touch the unlocks.
            List<int> list = new List<int>(unlockedHairColors.Count + unlockedClothesColors.Count);
            list.AddRange(unlockedHairColors);
            list.AddRange(unlockedClothesColors);
            return list;
        }

        /// <summary>
        /// Unlocks hair color in player progress list
        /// </summary>
        public void UnlockHairColor(int prefabID)
        {
            // An ID already in the in-memory list only draws a warning, so repeat calls change
            // nothing. Otherwise the FirstColorUnlock tutorial key is recorded along with the ID.
            if (IsHairColorUnlocked(prefabID))
            {
                Debug.LogWarning("Hair color ID " + prefabID + " already unlocked");
                return;
            }

            unlockedHairColors.Add(prefabID);

            playerProgress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstColorUnlock, true);
            playerProgress.AddToList(ProgressID.unlockedHairColors, prefabID, true);

            Debug.Log("Unlocked hair color ID " + prefabID);
        }

        public void UnlockClothesColor(int prefabID)
        {
            // Same flow as UnlockHairColor, applied to the clothes lists.
            if (IsClothesColorUnlocked(prefabID))
            {
                Debug.LogWarning("Clothes color  ID" + prefabID + " already unlocked");
                return;
            }

            unlockedClothesColors.Add(prefabID);

            playerProgress.AddToList(ProgressID.playerTutorial, TutorialKey.FirstColorUnlock, true);
            playerProgress.AddToList(ProgressID.unlockedClothesColors, prefabID, true);
            
            Debug.Log("Unlocked clothes color ID " + prefabID);
        }

        /// <summary>
        /// Determines whether this hair color color is unlocked.
        /// </summary>
        /// <returns><c>true</c> if this instance is hair color unlocked; otherwise, <c>false</c>.</returns>
        /// <param name="prefabID">color prefabID</param>
        public bool IsHairColorUnlocked(int prefabID)
        {
            return unlockedHairColors.Contains(prefabID);
        }

        /// <summary>
        /// Determines whether this clothes color is unlocked.
        /// </summary>
        /// <returns><c>true</c> if this instance is unlocked; otherwise, <c>false</c>.</returns>
        /// <param name="prefabID">color prefab ID</param>
        public bool IsClothesColorUnlocked(int prefabID)
        {
            return unlockedClothesColors.Contains(prefabID);
        }

        public static Color GetColor(int prefabID, int defaultPrefabID = 0)
        {
            // Falls back to defaultPrefabID, which is 0 unless given, when ColorsMap lacks
            // prefabID; the fallback ID itself is not checked.
            if (game.ColorsMap.Instance.ColorExists(prefabID))
            {
                return game.ColorsMap.Instance.GetColor(prefabID);
            }
            else
            {
                return game.ColorsMap.Instance.GetColor(defaultPrefabID);
            }
        }

        /// <summary>
        /// Gets a list of all hair colors that are unlocked.
        /// </summary>
        /// <returns>The hair colors.</returns>
        public List<ColorUnlock> GetHairColors()
        {
            return GetColors(unlockedHairColors);
        }

        /// <summary>
        ///  Gets a list of all clothes colors that are unlocked.
        /// </summary>
        /// <returns>The clothes colors.</returns>
        public List<ColorUnlock> GetClothesColors()
        {
            return GetColors(unlockedClothesColors);
        }

        private List<ColorUnlock> GetColors(List<int> colorsPrefabIDList)
        {
            // Builds one ColorUnlock per ID; an ID whose lookup throws is logged and left out, so
            // the result can be shorter than the input. The list is then sorted with the HSL
            // ordering above.
            List<ColorUnlock> colorsList = new List<ColorUnlock>(colorsPrefabIDList.Count);

            for (int i = 0; i < colorsPrefabIDList.Count; i++)
            {
                try
                {
                    ColorUnlock unlock = new ColorUnlock();
                    int prefabID = colorsPrefabIDList[i];
                    unlock.prefabID = prefabID;
                    unlock.color = GetColor(prefabID);
                    colorsList.Add(unlock);
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            colorsList.Sort(customColorComparer);
            return colorsList;
        }

        internal static ColorUnlock GetColorUnlock(int prefabID, int defaultPrefabID = 0)
        {
            // Builds a single unlock without sorting, using the same fallback rule as GetColor.
            ColorUnlock unlock = new ColorUnlock();
            unlock.prefabID = prefabID;
            unlock.color = AvatarColors.GetColor(prefabID, defaultPrefabID);
            return unlock;
        }

        internal static bool IsDefaultColor(int colorID)
        {
            // A linear scan of both default arrays, so an ID counts as default whether it is a
            // hair default or a clothes default.
            for (int i = 0; i < DEFAULT_HAIR_COLOR_IDS.Length; ++i)
            {
                if (DEFAULT_HAIR_COLOR_IDS[i] == colorID)
                    return true;
            }

            for (int i = 0; i < DEFAULT_CLOTHES_COLOR_IDS.Length; ++i)
            {
                if (DEFAULT_CLOTHES_COLOR_IDS[i] == colorID)
                    return true;
            }

            return false;
        }
    }
}
