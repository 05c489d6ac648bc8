/*
 * Lazily created shared PrefabsMap for wearable items. Path.GetFileNameWithoutExtension turns
 * MAP_FILE_PATH into "ItemsMap", which Resources.Load finds because the file sits directly in a
 * Resources folder. Instance and the static helpers build the map on first use, and ForceInit
 * builds it ahead of time.
 */
using QuateVia.files;
using UnityEngine;
using System.IO;

namespace QuateVia.game
{
    public class WearableItems : PrefabsMap
    {
        public const string ITEMS_FOLDER = "Avatar/Resources/WearableItems/";
        public const string WEARABLE_ITEMS_PATH = "Assets/shared/Avatar/Resources/WearableItems/";
        public const string MAP_FILE_PATH = "Assets/shared/Avatar/Resources/ItemsMap.txt";
        
        private static WearableItems _instance;
        
        /// <summary>
        /// Instances made here are separate from the shared one and start with no map.
        /// </summary>
        public WearableItems() { }

        public static void ForceInit()
        {
            if (_instance == null) {
                CreateInstance();
            }
        }
        
        private static void CreateInstance()
        {
            _instance = new WearableItems();
            _instance.Initialize(Path.GetFileNameWithoutExtension(MAP_FILE_PATH));
        }

        public static WearableItems Instance
        {
            get
            {
                if (_instance == null) {
                    CreateInstance();
                }
                return _instance;
            }
        }

        public static bool CheckIDExists(int id)
        {
            return Instance.IDExists(id);
        }

        public static int FindResourceID(string assetPath)
        {
            return Instance.FindResID(assetPath);
        }
    }
}
