using QuateVia.adaptation;
using QuateVia.user;

namespace QuateVia.game
{
    public class UISettings        
    {
				/// <summary>
				/// Off unless a game turns it on.
				/// </summary>
				private bool _showNaggingScreen = false; //set to false in default game!

        /// <summary>
        /// Determines whether the feedback screen is shown at the end of level or not.
        /// Default value: true
        /// </summary>
        public bool ShowFeedbackScreen { get { return showFeedbackScreen; } internal set { showFeedbackScreen = value; } }

        private bool showFeedbackScreen = true;

        public bool creditsButtonEnabled = true;

        private bool _allowCreditsWithoutPlayer = true;

        public bool showNaggingScreen
        {
            get { return _showNaggingScreen; }
            internal set { _showNaggingScreen = value; }
        }

        public bool allowCreditsWithoutPlayer
        {
            get { return _allowCreditsWithoutPlayer; }
            internal set { _allowCreditsWithoutPlayer = value; }
        }

        private ScoreMeterType scoreMeterType = ScoreMeterType.RADIAL;
        private ScoreMeterProgressType scoreMeterProgressType = ScoreMeterProgressType.ONLY_CORRECT;
        

        /// <summary>
        /// Player info menu open or not
        /// </summary>
        public bool showPlayerInfoMenu { get; internal set; }

        /// <summary>
        /// Parental gate question asked before parents' pages or not
        /// </summary>
        public bool askForParentalGate { get; internal set; }

        private bool _showAvatarInPlayerSelector = true;
        public bool showAvatarInPlayerSelector { get { return _showAvatarInPlayerSelector; } internal set { _showAvatarInPlayerSelector = value; } }

        public bool showIdInPlayerSelectorIfSameNames { get { return _showIdInPlayerSelectorIfSameNames; } internal set { _showIdInPlayerSelectorIfSameNames = value; } }
        /// <summary>
        /// Off by default, so players with the same name look identical unless this is turned on.
        /// </summary>
        private bool _showIdInPlayerSelectorIfSameNames = false;

        /// <summary>
        /// Determines whether the sticker book button is visible (at the top of the screen) or not. Does not matter which shop scene is currently used.
        /// </summary>
        public bool showStickerBook { get { return _showStickerBook; } internal set { _showStickerBook = value; } }

        private bool _showStickerBook = true;

        /// <summary>
        /// Shows the headphone reminder on the level screen or not.
        /// </summary>
        public bool showHeadPhoneReminder { get; internal set; }

        /// <summary>
        /// The default instructor type
        /// </summary>
        public InstructorType instructorType { get; internal set; }

        /// <summary>
        /// The minimum button size for buttons in centimeters (live and menu items)
        /// </summary>
		public float minButtonSizeCM = 1.35f;

        /// <summary>
        /// Shows the silhouette pets locked in the virtual pet
        /// </summary>
        public bool showPetSilhouettes { get; internal set; }
        /// <summary>
        /// The score meter type to be displayed during gameplay.
        /// </summary>
        public ScoreMeterType ScoreMeterType { get { return scoreMeterType; } internal set { scoreMeterType = value; } }

        /// <summary>
        /// The adaptation type of the score meters.
        /// </summary>
        public ScoreMeterProgressType ScoreMeterProgressType { get { return scoreMeterProgressType; } internal set { scoreMeterProgressType = value; } }

		/// <summary>
		/// Replacement markup for braces in item text; the replacements for the opening and closing
		/// brace must form a matching pair.
		/// </summary>
		public string itemTextBraceReplacement1 = "<color=#850000>";
		public string itemTextBraceReplacement2 = "</color>";
    }
}
