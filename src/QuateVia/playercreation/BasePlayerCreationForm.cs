/*
 * Base for the player creation forms, which fill playerData and then hand it on through the static
 * newPlayer. Awake reuses newPlayer when the form is reopened, or else creates a cached temporary
 * read-only player. Start then either refills the fields from newPlayer or clears the group
 * selection shared with NewPlayerAssignGroupsButton. CreatePlayer asks the subclass to update
 * playerData and goes either to avatar customization or to the immigrant level selector.
 * ExitModule drops newPlayer and returns to the player selector.
 */
using QuateVia.avatar.customization;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui;
using QuateVia.user;
using QuateVia.utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playercreation
{
    public abstract class BasePlayerCreationForm : GameModule
    {
        #region Static Variables

        /// <summary>
        /// Static so the player being created survives the move to avatar customization and back;
        /// ExitModule clears it.
        /// </summary>
        public static Player newPlayer { get; set; }
        /// <summary>
        /// A single list shared by all forms and passed to the group dialog; Start clears it when
        /// no creation is in progress.
        /// </summary>
        private static List<long> selectedGroupsForNewPlayer = new List<long>();
        public static List<long> SelectedGroupsForNewPlayer
        {
            get { return selectedGroupsForNewPlayer; }
        }

        /// <summary>
        /// If this is true, we start the level selector procedure after we finish "creating" the player
        /// This is used in the "add immigrant flow" as this only uses the CreatePlayer function of this
        /// instead of its own way of doing things
        /// </summary>
        public static bool AdjustImmigrantContentLanguage { get; set; }

        #endregion

        [Header("BasePlayerCreationForm")]
        public InputField playerNameField;

        [SerializeField] protected PlayerPINForm pinForm;

        protected Text playerName;

        /// <summary>
        /// The seed is the ticks of the player's creation timestamp, so it stays the same for the
        /// same player data.
        /// </summary>
        public long playerPINSeed
        {
            get
            {
                return playerData.createdTimeStamp.Ticks;
            }
        }

        private const string dateFormat = "dd.MM.yyyy";

        public Button createButton;
        public Toggle boyToggle;
        public Toggle girlToggle;
        public Toggle excludeFromAnalysisToggle;

        protected bool nameOK = false;

        protected string playerPIN;

        protected Player playerData;

        protected abstract SceneName ModuleScene { get; }

        /// <summary>
        /// The form hides itself before anything else; the subclass's UpdatePlayerData must fill
        /// playerData before it is published as newPlayer.
        /// </summary>
        public void CreatePlayer()
        {
            if(gameObject)
            {
                gameObject.SetActive(false);
            }

            UpdatePlayerData();

            newPlayer = playerData;

            // The immigrant flag is one-shot: it is reset after the level selector starts, so the
            // next CreatePlayer takes the avatar branch.
            if(AdjustImmigrantContentLanguage) {
                BaseLevelSelector.PrepareImmigrantContent(PlayerHandler.CurrentPlayer);
                BaseLevelSelector.StartLevelSelector();
                AdjustImmigrantContentLanguage = false;
            }
            else {
                // Records this form's scene so avatar customization knows which module it came
                // from.
                PlayerAvatarCustomization.SetPreviousModule(ModuleScene);
                Game.Instance.ActivateModule(SceneName.PlayerAvatarCustomization);
            }
        }

        public abstract void CreatePlayerButtonClicked();

        protected abstract void UpdatePlayerData();

        public abstract void UpdateCreateButton();

        /// <summary>
        /// The fields start null on each new instance, so a fresh player is made only when no
        /// newPlayer exists; it gets a unique temporary ID and is cached in PlayerHandler.
        /// </summary>
        protected virtual void Awake()
        {
            if(newPlayer != null)
            {
                playerData = newPlayer;
            }

            if(playerData == null)
            {
                playerData = new Player(PlayerHandler.GetUniqueTempPlayerID());
                playerData.readOnly = true;
                PlayerHandler.CachePlayer(playerData);
            }
        }

        private void Start()
        {
            if(newPlayer != null)
            {
                InitializeForm(newPlayer);
            }
            else
            {
                // With no player in progress, previous group choices are cleared and the dialog is
                // told to preselect the current group.
                SelectedGroupsForNewPlayer.Clear();
                NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup = true;
            }
        }

        protected virtual void InitializeForm(Player player)
        {
            // Gender toggles are set by equality, so a gender that is neither boy nor girl leaves
            // both off.
            playerNameField.text = newPlayer.playerName;
            Debug.Log("Gender was " + newPlayer.gender);
            boyToggle.isOn = newPlayer.gender == Gender.boy;
            girlToggle.isOn = newPlayer.gender == Gender.girl;
            excludeFromAnalysisToggle.isOn = newPlayer.excludedFromAnalysis;
            if(pinForm != null && newPlayer != null) {
                pinForm.playerPIN = newPlayer.passCode;
            }
        }

        /// <summary>
        /// Clearing newPlayer makes the next form instance start with a new temporary player.
        /// </summary>
        public override bool ExitModule()
        {
            newPlayer = null;

            this.gameObject.SetActive(false);

            PlayerSelector.StartPlayerSelector();
            return true;
        }

        protected bool NameOK(string name) {
            // A name passes only if it has at least MIN_NAME_LENGTH characters and no player in
            // the current user's current group already uses it.
            return name.Length >= Player.MIN_NAME_LENGTH && !UserHandler.Instance.CurrentUser.CurrentGroup.ContainsPlayerName(name);
        }

        public void CleanAndValidate() {
            string newPlayerName = Player.CleanPlayerName(playerNameField.text);
            nameOK = NameOK(newPlayerName);
            // An empty field stays black even though nameOK is false, so only a typed invalid name
            // turns red.
            if(!nameOK && newPlayerName.Length > 0) {
                playerName.color = Color.red;
            } else {
                playerName.color = Color.black;
            }
            // The cleaned name is written back into the field, so the user sees the normalized
            // text.
            playerNameField.text = newPlayerName;

            UpdateCreateButton();
        }

    }
}
