/*
 * Holds adventure map options as fields and properties with internal setters, so other assemblies
 * can read them but only this assembly can change them. Defaults live in the backing fields:
 * quests on, a quest spawn interval of 2, hyphenation on and a gem multiplier of 0.25.
 */
using QuateVia;
using System.Collections.Generic;

namespace QuateVia.game
{
    public class AdventureMapSettings
    {
        /// <summary>
        /// Stays null until PrefabOverride is assigned, so readers must handle a missing map.
        /// </summary>
        private Dictionary<string, string> _prefabOverride;
        private bool _enableQuests = true;
        private int _questSpawnInterval = 2;
        private bool _hyphenate = true;
        private float _collectibleGemsMultiplier = 0.25f;
        
        public bool collectPoints;
        public bool collectProgress;

        /// <summary>
        /// Each settings instance gets its own chooser, and replacing this public field affects
        /// only that instance.
        /// </summary>
        public QuestChooser questChooser = new QuestChooser();

        public AdventureMapSettings() { }

        public bool EnableQuests
        {
            get
            {
                return _enableQuests;
            }
            internal set
            {
                _enableQuests = value;
            }
        }

        public bool RestrictPlayerFreeRoaming { get; internal set; }

        public int RequireLevelsPlayedBeforeQuests { get; internal set; }

        public int QuestSpawnInterval
        {
            get
            {
                return _questSpawnInterval;
            }
            internal set
            {
                _questSpawnInterval = value;
            }
        }

        /// <summary>
        /// Starts empty, and callers add entries directly because the set is a public field.
        /// </summary>
        public HashSet<string> allowedRandomSpawns = new HashSet<string>();

        public bool HyphenateConversationTexts
        {
            get
            {
                return _hyphenate;
            }
            internal set
            {
                _hyphenate = value;
            }
        }
        
        public float CollectibleGemsMultiplier
        {
            get
            {
                return _collectibleGemsMultiplier;
            }
            internal set
            {
                _collectibleGemsMultiplier = value;
            }
        }

        public Dictionary<string, string> PrefabOverride
        {
            get
            {
                return _prefabOverride;
            }
            internal set
            {
                _prefabOverride = value;
            }
        }
    }
}
