/*
 * Loads the sticker catalogue from a text resource with one sticker per line and keeps it as a
 * list of StickerInfo entries. Instance creates the catalogue and loads it on first access, so
 * later reads share one parsed list. Lookups scan that list linearly, either by sticker ID or by
 * sprite name.
 */
using System;
using System.Collections.Generic;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.game
{
    public class StickersMap
    {
        /// <summary>
        /// This is an asset path inside a Resources folder, while STICKERS_MAP_RES_FILE is the key
        /// that Resources.Load expects: the same file, relative to Resources and without its
        /// extension.
        /// </summary>
        public const string STICKERS_MAP_FILE_PATH = @"Assets/shared/StickerBook/Resources/StickersMap.txt";
        public const string STICKERS_MAP_RES_FILE = @"StickersMap";

        public List<StickerInfo> stickers { get; private set; }
        
        private static StickersMap _instance;
        public static StickersMap Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StickersMap();
                    // Load runs before the instance is returned, so callers never see a null
                    // stickers list.
                    _instance.Load();
                }
                return _instance;
            }
        }

        public void Load()
        {
            // When the resource is missing, the list is left empty instead of throwing, and every
            // later GetStickerInfo call then throws.
            TextAsset stickersListFile = (TextAsset)Resources.Load(STICKERS_MAP_RES_FILE);
            if (stickersListFile != null)
            {
                List<string> lines = FileOperations.ReadTextLinesList(stickersListFile.bytes);
                stickers = new List<StickerInfo>(lines.Count);
                for (int i = 0; i < lines.Count; i++)
                {
                    var line = lines[i].Trim();
                    // Lines that are empty or whitespace-only after trimming produce no entry, so
                    // list positions do not match file line numbers.
                    if (line.Length <= 0)
                        continue;
                    
                    var sticker = StickerInfo.Parse(lines[i]);
                    stickers.Add(sticker);
                }
            }
            else
            {
                stickers = new List<StickerInfo>();
            }
            Resources.UnloadAsset(stickersListFile);
        }

        public StickerInfo GetStickerInfo(int prefabID)
        {
            for (var i = 0; i < stickers.Count; i++)
            {
                var sticker = stickers[i];
                // When IDs repeat, the first matching entry in file order wins.
                if (sticker.stickerID == prefabID)
                    return sticker;
            }
            // A missing ID throws instead of returning null, so price lookups in the shop fail
            // loudly for unmapped stickers.
            throw new ArgumentException("Sticker ID " + prefabID + " not found");
        }

        public bool ContainsSprite(string spriteName)
        {
            for (int i = 0, length = stickers.Count; i < length; i++)
            {
                if(stickers[i].spriteName == spriteName)
                    return true;
            }
            return false;
        }
    }
}
