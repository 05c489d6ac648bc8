/*
 * Asset that maps level names to icon sprites. Lookups reduce a path to its bare file name and
 * compare it case-insensitively with the entries, falling back to a default sprite.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuateVia.levelselector
{
    [CreateAssetMenu(menuName = "Adventure Map/Level Icon Collection")]
    public class LevelIconCollection : ScriptableObject
    {
        [SerializeField]
        Sprite defaultLevelIcon;

        [SerializeField]
        List<LevelIconMapping> icons;

        public Sprite GetLevelIcon(string iconPath)
        {
            var textureName = StripPath(iconPath);

            foreach(var item in icons)
            {
                // Entries without a sprite are skipped, and the first match in list order wins.
                if(item.levelIcon != null && item.levelName.EqualsIgnoreCase(textureName))
                {
                    return item.levelIcon;
                }
            }

            // Returned when no entry matches.
            return defaultLevelIcon;
        }

        public bool HasLevelIcon(string iconPath)
        {
            var textureName = StripPath(iconPath);

            foreach(var item in icons)
            {
                if(item.levelIcon != null && item.levelName.EqualsIgnoreCase(textureName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: levels/icons/Cat.png becomes Cat. A leading period is kept, because the check
        /// needs an index above zero, so .png stays .png.
        /// </summary>
        static string StripPath(string iconPath)
        {
            var slashIndex = iconPath.LastIndexOf('/');
            if(slashIndex >= 0)
            {
                iconPath = iconPath.Substring(slashIndex + 1);
            }

            var periodIndex = iconPath.LastIndexOf('.');
            if(periodIndex > 0)
            {
                iconPath = iconPath.Substring(0, periodIndex);
            }

            return iconPath;
        }

        [System.Serializable]
        public struct LevelIconMapping
        {
            public string levelName;
            public Sprite levelIcon;
        }
    }
}
