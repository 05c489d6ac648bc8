/*
 * A player creation form that adds an optional research code field and can check that code with
 * the game server before creating the player. Awake shows and binds the field only when settings
 * ask for a player code; otherwise the field stays null and every code-related step is skipped.
 * The create button requires an accepted name and, when the field exists, a non-empty code.
 * Clicking it either validates the code through a queued server call or creates the player
 * directly, and UpdatePlayerData copies the form values, including the code, into the player data.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ui.menus;
using QuateVia.connection;
using UnityEngine.Serialization;
using QuateVia.game;
using QuateVia.user;
using Localization;

namespace QuateVia.playercreation
{
    /// <summary>
    /// New player creation form with additional research code field.
    /// </summary>
    public class NewPlayerFormResearch : BasePlayerCreationForm
    {
        [Header("NewPlayerFormResearch")]
        /// <summary>
        /// Object that holds the additional info field and possible text
        /// </summary>
        public GameObject additionalInfoObject;
        /// <summary>
        /// Null unless Awake finds an InputField under additionalInfoObject, and every use checks
        /// for null first.
        /// </summary>
        [FormerlySerializedAs("additionalInfoField")]
        private InputField researchCodeField;
        protected override SceneName ModuleScene { get { return SceneName.NewPlayer; } }

        public NewPlayerFormResearch()
        {}

        protected override void InitializeForm(QuateVia.player.Player player)
        {
            base.InitializeForm(player);
            if (researchCodeField != null)
            {
                // Pre-fills the field with the player's existing research code whenever the field
                // is present.
                researchCodeField.text = player.ResearchCode;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            playerName = playerNameField.textComponent;
            
            // Get the research code input field for this script.
            if (GameSettings.playerCreation.askPlayerCode)
            {
                additionalInfoObject.gameObject.SetActive(true);
                // Takes the first InputField found under the info object; if there is none, the
                // field stays null and the code is treated as not asked for.
                researchCodeField = additionalInfoObject.GetComponentInChildren<InputField>();
            }
            else
            {
                additionalInfoObject.SetActive(false);
            }
        }

        public override void UpdateCreateButton()
        {
            // Example: with an accepted name and an empty code field the button stays disabled,
            // and with no field at all it depends on the name alone.
            createButton.interactable = nameOK && ((researchCodeField == null) || (researchCodeField.text.Length > 0));
        }

        /// <summary>
        /// Call validation logic and create the player afterwards with this method.
        /// Will display the error dialog with explanation if player not created.
        /// Shows uploading info overlay.
        /// </summary>
        public override void CreatePlayerButtonClicked()
        {
            ValidateAndCreate();
        }

        private void ValidateAndCreate()
        {
            // Server validation runs only when a code is asked for, validation is enabled, the
            // field exists, servers are in use and the current user is not local; otherwise the
            // player is created immediately.
            bool shouldValidate = GameSettings.playerCreation.askPlayerCode && GameSettings.playerCreation.validatePlayerCode && researchCodeField != null && GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal;
            
            if(shouldValidate)
            {
                // Disable input
                GInput.inputEnabled = false;

                // Show the uploading progress dialog
                ProgressDialogUI.ShowProgressDialog("Validating player code...", true, false);

                // Call for server to validate the code
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    // The code text is read when the queued call runs, not at the moment the
                    // button was clicked.
                    QuateVia.connection.GameServer.Instance.ValidatePlayerCode(UserHandler.Instance.CurrentUser,
                        researchCodeField.text, (GraphoStatusCode result) =>
                        {
                            // Close the uploading info dialog.
                            ProgressDialogUI.CloseProgressDialog();
                            // Code validated
                            if (result == GraphoStatusCode.OK)
                            {
                                CreatePlayer();
                            }
                            // Request failed
                            else
                            {
                                // On any status other than OK, the error dialog is shown and input
                                // is re-enabled so the user can correct the code.
                                Debug.LogWarning("Failed to validate research code " + result);
                                MenuManager.Instance.ShowErrorDialog("Error", Language.Get("invalidResearchCode", "Servers"));
                                GInput.inputEnabled = true;
                                return;
                            }
                        }
                    );
                }, 10);
            }
            else
            {
                CreatePlayer();
            }
        }

        protected override void UpdatePlayerData()
        {
            playerData.playerName = playerNameField.text;
            playerData.gender = (boyToggle.isOn ? QuateVia.player.Gender.boy : QuateVia.player.Gender.girl);
            playerData.avatarSettings.Gender = playerData.gender;
            // Players created through this form are always marked read-only. Gender comes from the
            // boy toggle, otherwise girl, and is copied to the avatar settings so that both stay
            // the same.
            playerData.readOnly = true;
            playerData.excludedFromAnalysis = excludeFromAnalysisToggle.isOn;

            if (pinForm != null)
            {
                playerData.passCode = pinForm.playerPIN;
            }
            if (researchCodeField != null)
            {
                playerData.ResearchCode = researchCodeField.text;
            }
        }
    }
}
