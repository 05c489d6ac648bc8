using UnityEngine;
using QuateVia.Protobuf.User;
using QuateVia.sound;

namespace QuateVia.game
{
    public class GeneralSettings
    {
        /// <summary>
        /// A value of 0 is the default.
        /// </summary>
        public float maxSessionTime = 0;

        public QuateVia.levels.ReadingLevelSetting[] ReadingLevelSettingsAvailable;

        /// <summary>
        /// -1 is the default value; callers should treat it as "not set".
        /// </summary>
        long sessionLevelTimeSeconds = -1;

        private bool _isEkapeli = false;

        /// <summary>
        /// Starts with no stats provider; it stays null until a game assigns one.
        /// </summary>
        internal GeneralSettings()
        {
            PlayerDataProcessor = new player.stats.PlayerDataProcessor();
            PlayerStatsProvider = null;
            
        }

        public long SessionLevelTimeSeconds { get { return sessionLevelTimeSeconds; } internal set { sessionLevelTimeSeconds = value; } }

        public string defaultSoundFolder { get; internal set; }
        public string[] letterScreenLetters { get; internal set; }

        /// <summary>
        /// In days. When a player has not played it will expire after the set amount.
        /// </summary>
        public int expirationDays { get; internal set; }

        /// <summary>
        /// Default 1. 
        /// </summary>
        public float defaultWaitAfterWrong
        {
            get { return _defaultWaitAfterWrong; }
            internal set { _defaultWaitAfterWrong = value; }
        }
        private float _defaultWaitAfterWrong = 1f;

        public bool isGame = true;

        /// <summary>
        /// Whether the setting is Ekapeli or GraphoGame
        /// </summary>
        public bool isEkapeli
        {
            get { return _isEkapeli; }
            internal set { _isEkapeli = value; }
        }

        /// <summary>
        /// Always the opposite of isEkapeli; it has no setter of its own.
        /// </summary>
        public bool isGraphoGame
        {
            get { return !_isEkapeli;}
        }

        public player.stats.IPlayerStatsProvider PlayerStatsProvider { get; internal set; }
        public player.stats.PlayerDataProcessor PlayerDataProcessor { get; internal set; }
      
		/// <summary>
		/// Given in minutes, while autoPauseSeconds below is in seconds.
		/// </summary>
		public float gamePauseTimeoutMins = 30;
        public float autoPauseSeconds = 60;

        /// <summary>
        /// How many seconds can a kid score for coins in one level (for example in defaultgame)
        /// </summary>
        public float limitExtraActivitySecondsPerLevel;

        /// <summary>
        /// If set, extra activities are blocked as soon as the time earned from levels runs out;
        /// otherwise only when too much of the play time is spent outside levels.
        /// </summary>
        public bool strictLimitExtraActivities;
    }
}
