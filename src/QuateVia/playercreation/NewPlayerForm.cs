/*
 * Runs a player creation screen with three panels: name and gender, content language choice, and
 * player settings. At startup it builds one toggle per language in a "ContentLanguages" resource.
 * Finding that resource switches the form into its immigrant flow, which puts the language step
 * between name and settings. The create button moves forward through the steps and creates the
 * player once no step remains, while Escape walks back. SwitchFormState shows the panels and
 * refreshes the create button, and UpdatePlayerData copies the entered values into playerData, or
 * only the language when an existing player is being adjusted.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.ui.menus;

namespace QuateVia.playercreation
{
	/// <summary>
	/// Form used for creating new players. The values entered here populate the new player's playerData.
	/// </summary>
	public class NewPlayerForm : BasePlayerCreationForm
	{
		#region HEADER_NAME_GENDER_GROUP
		[Header("New Player Form")]
		[SerializeField] private GameObject nameAndGenderGroup;

		[SerializeField] private GameObject backButton;
		#endregion

		#region HEADER_PLAYER_SETTINGS
		[Header("Player Settings")]
		[SerializeField] private GameObject playerSettingsGroup;
		[SerializeField] private PlayerSettingsMenu playerSettingsMenu;
		#endregion

		#region HEADER_CONTENT_LANGUAGES
		[Header("Content Languages")]
		[SerializeField] private GameObject contentLanguageGroup;
		[SerializeField] private RectTransform languageGroupContents;
		[SerializeField] private GameObject languageButtonPrefab;
		#endregion

		/// <summary>
		/// Set to true only when LoadImmigrantContentLanguages finds the language asset, and it
		/// decides which step order CreatePlayerButtonClicked and OnEscPressed follow.
		/// </summary>
		private bool immigrantVersion = false;
		/// <summary>
		/// Holds the languageCode of the chosen toggle, taken from the button's name; while null,
		/// the create button stays disabled in the language step.
		/// </summary>
		private string selectedContentLanguage = null;

		private ToggleGroup languageToggleGroup;

		private FormState currentFormState;

		private enum FormState
		{
			NameAndGender,
			PlayerSettings,
			SelectContentLanguage
		};

		protected override SceneName ModuleScene { get { return SceneName.NewPlayerForm; } }

		protected override void Awake()
		{
			base.Awake();

			// Cache player name text component
			playerName = playerNameField.GetComponentInChildren<Text>();

			// Set the focus on the player name field during robot runs, unless we're on mobile, when the keyboard will fill the entire screen
			if (!Game.IsMobile && RobotRunner.RobotBatchRunner.isRunning)
			{
				// Selecting the field and simulating a click on it puts the caret there, so a
				// robot run can type at once.
				EventSystem.current.SetSelectedGameObject(playerNameField.gameObject);
				playerNameField.OnPointerClick(new PointerEventData(EventSystem.current));
			}

			// Removed again in OnDestroy, so a destroyed form no longer receives Escape presses.
			GInput.OnEscapePressedEvent += OnEscPressed;
			SwitchFormState(FormState.NameAndGender);

			LoadImmigrantContentLanguages();
		}

		private void OnDestroy()
		{
			GInput.OnEscapePressedEvent -= OnEscPressed;
		}

		public override void UpdateCreateButton()
		{
			switch (currentFormState)
			{
				case FormState.NameAndGender:
				case FormState.PlayerSettings:
					createButton.interactable = nameOK;
					break;
				case FormState.SelectContentLanguage:
					// In the language step a language must be picked, and a valid name is not
					// needed when only an existing player's language is being adjusted.
					createButton.interactable = (nameOK || AdjustImmigrantContentLanguage) && !string.IsNullOrEmpty(selectedContentLanguage);
					break;
			}
		}

		protected override void InitializeForm(Player player)
		{
			base.InitializeForm(player);

			selectedContentLanguage = player.ImmigrantContentLanguage;

			if (immigrantVersion && !string.IsNullOrEmpty(selectedContentLanguage))
			{
				// Switching the matching toggle on raises its onValueChanged listener, which
				// records the language and refreshes the create button.
				languageToggleGroup.SetAllTogglesOff();
				for (int i = languageGroupContents.childCount - 1; i >= 0; --i)
				{
					var toggleObj = languageGroupContents.GetChild(i).gameObject;
					// Buttons are named after their language code, so a case-insensitive name
					// match finds the stored language.
					if (toggleObj.name.EqualsIgnoreCase(selectedContentLanguage))
					{
						var toggle = toggleObj.GetComponent<Toggle>();
						toggle.isOn = true;
						break;
					}
				}
				SwitchFormState(FormState.SelectContentLanguage);
			}
			else if (AdjustImmigrantContentLanguage)
			{
				SwitchFormState(FormState.SelectContentLanguage);
			}
		}

		protected override void UpdatePlayerData()
		{
			if (AdjustImmigrantContentLanguage && PlayerHandler.CurrentPlayer != null)
			{
				PlayerHandler.CurrentPlayer.ImmigrantContentLanguage = selectedContentLanguage;
				// Adjusting writes the language straight to the current player and leaves
				// playerData untouched.
				return;                                    // no other player data is needed
			}

			playerData.playerName = playerNameField.text;
			playerData.gender = boyToggle.isOn ? Gender.boy : Gender.girl;
			playerData.excludedFromAnalysis = excludeFromAnalysisToggle.isOn;
			playerData.avatarSettings.Gender = playerData.gender;
			// Without a PIN form, passCode keeps whatever value playerData already had.
			if (pinForm != null)
			{
				playerData.passCode = pinForm.playerPIN;
			}
			if (immigrantVersion)
			{
				playerData.ImmigrantContentLanguage = selectedContentLanguage;
			}
		}

		private void LoadImmigrantContentLanguages()
		{
			// Removes any existing buttons before rebuilding. Looping backwards keeps the
			// remaining indices valid as children are destroyed.
			if (languageGroupContents != null)
				for (int i = languageGroupContents.childCount - 1; i >= 0; --i)
				{
					DestroyImmediate(languageGroupContents.GetChild(i).gameObject);
				}

			var assets = Resources.Load<ContentLanguageAsset>($"ContentLanguages");
			if (assets == null)
			{
				// Without the asset, immigrantVersion stays false, and the create button never
				// leads to the language step.
				return;
			}
			else
			{
				languageToggleGroup = contentLanguageGroup.GetComponentInChildren<ToggleGroup>();

				Debug.Log($" - Found {assets.languages.Length} content languages.");
				foreach (var lang in assets.languages)
				{
					var button = Instantiate(languageButtonPrefab);
					// Passing false keeps the prefab's local layout instead of its world position
					// under the new parent.
					button.transform.SetParent(languageGroupContents, false);
					button.name = lang.languageCode;
					var buttonSettings = button.GetComponent<ContentLanguageButton>();
					buttonSettings.icon.sprite = lang.languageIcon;
					buttonSettings.nameText.text = lang.languageName;
					buttonSettings.descriptionText.text = lang.languageDescription;

					var toggle = button.GetComponent<Toggle>();
					toggle.group = languageToggleGroup;
					toggle.onValueChanged.AddListener((bool selected) =>
					{
						// The toggle group also raises the event with false on the toggle it turns
						// off, so only the newly selected one updates the choice.
						if (selected)
						{
							LanguageSelectionChanged(button.name);
						}
					});
				}
				immigrantVersion = true;
			}
		}

		public override void CreatePlayerButtonClicked()
		{
			// Standard order is name, then settings, then create. Immigrant order is name, then
			// language, then settings, then create; when adjusting, the language step creates
			// directly.
			if (!immigrantVersion)
			{
				if (currentFormState == FormState.NameAndGender)
				{
					SwitchFormState(FormState.PlayerSettings);
				}
				else
				{
					CreatePlayer();
				}
			}
			else
			{
				if (currentFormState == FormState.NameAndGender)
				{
					SwitchFormState(FormState.SelectContentLanguage);
				}
				else if (currentFormState == FormState.SelectContentLanguage && !AdjustImmigrantContentLanguage)
				{
					SwitchFormState(FormState.PlayerSettings);
				}
				else
				{
					CreatePlayer();
				}
			}
		}

		private bool OnEscPressed()
		{
			if (currentFormState == FormState.SelectContentLanguage)
			{
				BackToNameAndGender();
				return true;
			}
			else if (currentFormState == FormState.PlayerSettings)
			{
				// The settings menu gets the first chance to handle Escape; if it does, the form
				// stays in settings.
				if (playerSettingsMenu.CheckESCPress())
				{
					return true;
				}
				else
				{
					if (!immigrantVersion)
					{
						BackToNameAndGender();
					}
					else
					{
						SwitchFormState(FormState.SelectContentLanguage);
					}
					return true;
				}
			}

			// In the name step the press is left unhandled by this form.
			return false;
		}

		private void LanguageSelectionChanged(string lang)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log($"Selected content language: {lang}");
			}
			selectedContentLanguage = lang;
			UpdateCreateButton();
		}

		private void SwitchFormState(FormState newState)
		{
			currentFormState = newState;

			switch (currentFormState)
			{
				case FormState.NameAndGender:
					nameAndGenderGroup.SetActive(true);
					contentLanguageGroup.SetActive(false);
					playerSettingsGroup.SetActive(false);

					exitButton.SetActive(true);
					backButton.SetActive(false);
					break;
				case FormState.PlayerSettings:
					nameAndGenderGroup.SetActive(false);
					contentLanguageGroup.SetActive(false);
					playerSettingsGroup.SetActive(true);

					exitButton.SetActive(false);
					backButton.SetActive(true);

					// The menu is re-initialized from playerData each time this step is entered.
					playerSettingsMenu.Initialize(playerData);
					break;
				case FormState.SelectContentLanguage:
					nameAndGenderGroup.SetActive(false);
					contentLanguageGroup.SetActive(true);
					playerSettingsGroup.SetActive(false);

					// When adjusting, language is the only step, so exit is shown instead of back.
					exitButton.SetActive(AdjustImmigrantContentLanguage);
					backButton.SetActive(!AdjustImmigrantContentLanguage);
					break;
			}

			UpdateCreateButton();
		}

		public void BackToNameAndGender()
		{
			// When adjusting, there is no name step to return to, so the call does nothing.
			if (!AdjustImmigrantContentLanguage)
			{
				SwitchFormState(FormState.NameAndGender);
			}
		}
	}
}
