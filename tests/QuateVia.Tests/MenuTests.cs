// The jobs of the menus (MenuManager's dialogs, the parental gate, settings, share players, player
// code and house pass code, level picker, progress dialog, file browser) and of the language
// (Language, ComponentTranslator). The menu prefabs and the language sheets are the ones in
// QuateVia/Resources (GUI/MenuPrefabs, Localization).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Localization;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.user;
using QuateVia.ui.menus;
using QuateVia.ZalnenorTools.Localization;
using STA.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Every test begins with StartEngine, which calls Engine.Reset and gives the engine a data
    /// folder named by a fresh GUID, so files saved by one test are not found by another. The
    /// singletons a test needs (settings, users, players, sound) are then created by that test
    /// itself.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Sets the engine's paths after Reset. Each call gets a new folder under the temp path,
        /// named by Guid.ToString("N"), which is 32 hex digits with no hyphens.
        /// </summary>
        private static void StartEngine()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-menu-" + Guid.NewGuid().ToString("N"));
            Engine.ResourcesRoot = FindResources();
        }

        /// <summary>
        /// Climbs from the test binary's folder to the nearest ancestor that holds
        /// QuateVia/Resources. For example, from a build folder under tests/QuateVia.Tests, it
        /// stops at the folder that holds both tests and QuateVia. If no ancestor has it, Parent
        /// becomes null past the root and the next loop check throws a NullReferenceException.
        /// </summary>
        private static string FindResources()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "QuateVia", "Resources")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "QuateVia", "Resources");
        }

        /// <summary>Clicks the button at the path under the menu, as the player does.</summary>
        private static void Click(GameObject menu, string button)
        {
            // A PointerEventData built with no EventSystem has the left button by default, so
            // Button.OnPointerClick presses the button. Unity's Button ignores the press when it
            // is inactive or not interactable, so clicking a disabled button does nothing. A wrong
            // path makes Find return null and throws here.
            menu.transform.Find(button).GetComponent<Button>().OnPointerClick(new PointerEventData(null));
        }

        /// <summary>
        /// Read again on every use, so it follows each menu switch rather than keeping an old menu.
        /// </summary>
        private static GameObject Top
        {
            get { return MenuManager.Instance.GetTopmostMenu(); }
        }

        /// <summary>
        /// Runs once pressing Accept and once pressing Cancel, and expects the callback to receive
        /// true or false to match.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheConfirmDialogAnswersWithTheButtonPressedAndCloses(bool accept)
        {
            StartEngine();
            // Nullable, so a callback that never runs leaves null and fails the Equal below,
            // rather than passing as false.
            bool? answer = null;

            MenuManager.Instance.ShowConfirmDialog("Delete", "Delete the player?", result => answer = result);
            GameObject menu = MenuManager.Instance.GetTopmostMenu();
            Assert.Equal("Delete the player?", menu.GetComponent<ConfirmDialog>().question.text);
            Click(menu, accept ? "AcceptButton" : "CancelButton");

            Assert.Equal(accept, answer);
            // The dialog is deactivated, not just hidden behind another menu, and the menu stack
            // is empty afterwards.
            Assert.False(menu.activeSelf);
            Assert.False(MenuManager.Instance.InMenus());
        }

        [Fact]
        public void AnErrorDialogOverAMessageDialogGoesBackToItAndCallsOnlyItsOwnListener()
        {
            StartEngine();
            int messageClosed = 0, errorClosed = 0;

            // Both dialogs are stacked and each has its own close counter. The assertions check
            // that closing the top one reaches only its own listener.
            MenuManager.Instance.ShowMessageDialog("Saved", "The player was saved", () => messageClosed++);
            GameObject message = MenuManager.Instance.GetTopmostMenu();
            MenuManager.Instance.ShowErrorDialog("Error", "No connection", () => errorClosed++);
            GameObject error = MenuManager.Instance.GetTopmostMenu();
            Assert.NotSame(message, error);
            // Opening the error dialog deactivates the message dialog under it.
            Assert.False(message.activeSelf);
            Assert.Equal("No connection", error.GetComponent<MessageDialogUI>().message.text);

            Click(error, "CloseButton");

            // Tuples compare item by item, so this checks that the error listener ran once and the
            // message listener did not run.
            Assert.Equal((0, 1), (messageClosed, errorClosed));
            // Closing the top dialog brings back the same message dialog object and reactivates
            // it, instead of building a new one.
            Assert.Same(message, MenuManager.Instance.GetTopmostMenu());
            Assert.True(message.activeSelf);
            Click(message, "CloseButton");
            Assert.Equal((1, 1), (messageClosed, errorClosed));
            Assert.False(MenuManager.Instance.InMenus());
        }

        /// <summary>Types an answer into the parental gate's field and presses Return.</summary>
        private static void AnswerGate(ParentalGate gate, int answer)
        {
            // One frame passes between typing and Return so the field holds the text before the
            // key arrives. The two frames after Return let the gate handle the submit before the
            // caller asserts.
            InputDriver.TypeText(answer.ToString());
            Engine.Step();
            InputDriver.TapKey(KeyCode.Return);
            Engine.Step(2);
        }

        [Fact]
        public void TheParentalGateLetsThroughOnlyTheNextNumberOfItsQuestion()
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            // Turned on so that Clicked opens the gate for this game's settings.
            GameSettings.uiSettings.askForParentalGate = true;
            int passed = 0;
            ParentalGateButton button = new GameObject("ParentsButton").AddComponent<ParentalGateButton>();
            // The test supplies the event itself and counts its invocations in passed.
            button.gatePassed = new UnityEvent();
            button.gatePassed.AddListener(() => passed++);

            button.Clicked();
            ParentalGate gate = MenuManager.Instance.GetTopmostMenu().GetComponent<ParentalGate>();
            // The question is expected to split on '-' into four parts, of which the third is the
            // last number shown. For example, if the first three parts are 2, 4 and 6, the first
            // answer is 6 and is refused, and the second is 8 and is let through.
            string[] numbers = gate.question.text.Split('-');
            Assert.Equal(4, numbers.Length);
            int last = int.Parse(numbers[2]);
            AnswerGate(gate, last);
            // A wrong answer still closes the gate, but gatePassed is not raised.
            Assert.Equal(0, passed);
            Assert.False(MenuManager.Instance.InMenus());

            button.Clicked();
            // The gate component fetched before is read again. The test relies on the second
            // Clicked showing that same object with its current question.
            last = int.Parse(gate.question.text.Split('-')[2]);
            AnswerGate(gate, last + 2);
            Assert.Equal(1, passed);
            Assert.False(MenuManager.Instance.InMenus());
        }

        [Fact]
        public void TheSettingsMenuOffersPlayerSettingsOnlyWithAPlayerAndTheyChangeItsReadingLevel()
        {
            // The order follows the game start: settings, users, the Loom dispatcher and the
            // player saver. ExitPlayer then leaves no current player.
            StartEngine();
            GameSettings.LoadSettings(GameID.SPELLO_EKAPELI);
            UserHandler.CreateInstance();
            Loom.Initialize();
            PlayerDataSaver.CreateInstance();
            PlayerHandler.ExitPlayer();

            SettingsMenu settings = MenuManager.Instance.SwitchMenu(MenuManager.SETTINGS_MENU).GetComponent<SettingsMenu>();
            GameObject playerSettingsButton = settings.transform.Find("PlayerSettingsButton").gameObject;
            // With no current player, the player settings button is hidden.
            Assert.False(playerSettingsButton.activeSelf);
            MenuManager.Instance.CloseAllMenus();

            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            PlayerHandler.CurrentPlayer = player;
            // Reopening the menu reuses the object found earlier, so the button captured above
            // shows the new state.
            MenuManager.Instance.SwitchMenu(MenuManager.SETTINGS_MENU);
            Assert.True(playerSettingsButton.activeSelf);
            Click(settings.gameObject, "PlayerSettingsButton");
            PlayerSettingsMenu playerSettings = MenuManager.Instance.GetTopmostMenu().GetComponent<PlayerSettingsMenu>();
            // The player settings menu works on the current player object itself.
            Assert.Same(player, playerSettings.CurrentPlayer);
            TMP_Dropdown readingLevel = playerSettings.transform.Find("ReadingLevel").GetComponent<TMP_Dropdown>();
            Assert.Equal((0, "Automatic"), (readingLevel.value, readingLevel.options[0].text));

            // Setting value on a TMP_Dropdown raises onValueChanged. That is how the choice
            // reaches the player's progress, where option 2 is expected to mean Words.
            readingLevel.value = 2;

            Assert.Equal(ReadingLevelSetting.Words, player.progress.GetReadingLevelSetting());
        }

        /// <summary>
        /// The menus that the game's code opens by name, opened from their code paths (OpenMenu, the
        /// settings' and other menus' buttons, MenuManager's dialogs), and their buttons clicked.
        /// </summary>
        [Fact]
        public void TheMenusOpenFromTheirCodePathsAndTheirButtonsDoWhatTheirNamesSay()
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.SPELLO_EKAPELI);
            UserHandler.CreateInstance();
            Ekapeli.CreateInstance();
            // As the start does: with a player selected, resuming from the pause reads its length there.
            ModuleTime.CreateInstance();
            // OpenMenu is the entry point that the game's own buttons call to open these menus.
            OpenMenu opener = new GameObject("Menu").AddComponent<OpenMenu>();

            // Outside a level the pause menu is the level selector's: it offers a change of player.
            opener.PauseMenu();
            // One frame lets the pause menu open before it is inspected.
            Engine.Step();
            GameObject pause = Top;
            // Quit is hidden and Change player is shown, because no level is running. Opening the
            // menu also pauses the game.
            Assert.False(pause.transform.Find("Buttons/QuitButton").gameObject.activeSelf);
            Assert.True(pause.transform.Find("Buttons/ChangePlayerButton").gameObject.activeSelf);
            Assert.True(Game.Paused);
            Click(pause, "Buttons/SettingsButton");
            // Opens the settings menu from the pause menu, then the resolution menu from the
            // settings menu.
            Click(Top, "ResolutionButton");
            GameObject resolution = Top;
            Click(resolution, "ApplyButton");
            // Apply does not close the resolution menu; it shows a confirmation part inside it,
            // and accepting that returns to the settings menu.
            Assert.True(resolution.transform.Find("Confirm").gameObject.activeSelf);
            Click(resolution, "Confirm/AcceptButton");
            Assert.NotNull(Top.GetComponent<SettingsMenu>());
            // BackToPreviousMenu returns to the pause menu. Its Continue button empties the stack
            // and unpauses the game.
            MenuManager.Instance.BackToPreviousMenu();
            Click(pause, "Buttons/ContinueButton");
            Assert.False(MenuManager.Instance.InMenus());
            Assert.False(Game.Paused);

            opener.PlayerSelectorExitMenu();
            GameObject exit = Top;
            Click(exit, "QuitButton");
            // Quit opens a second PauseMenu whose type is the exit confirmation. No closes it, and
            // Continue on the first menu closes the rest.
            Assert.Equal(PauseMenu.MenuType.ExitConfirmationMenu, Top.GetComponent<PauseMenu>().menuType);
            Click(Top, "NoButton");
            Click(exit, "ContinueButton");
            Assert.False(MenuManager.Instance.InMenus());

            opener.PlayerManagerExitMenu();
            // The player manager's exit menu hides its password prompt here, and its Back button
            // closes it.
            Assert.False(Top.transform.Find("AskPassword").gameObject.activeSelf);
            Click(Top, "BackButton");
            opener.LoginMenu();
            GameObject login = Top;
            login.transform.Find("Email").GetComponent<InputField>().text = "reader@school.example";
            login.transform.Find("Password").GetComponent<InputField>().text = "kissa123";
            // One frame is stepped so the login button's interactable state is updated from the
            // two filled fields.
            Engine.Step();
            Assert.True(login.transform.Find("LoginButton").GetComponent<Button>().interactable);
            Click(login, "CancelButton");
            Assert.False(MenuManager.Instance.InMenus());

            // The login dialog of a local user has no logout; its user menu goes back by the global back button.
            MenuManager.Instance.SwitchMenu(MenuManager.LOGIN_DIALOG);
            GameObject loginDialog = Top;
            Assert.False(loginDialog.transform.Find("LogoutButton").gameObject.activeSelf);
            Click(loginDialog, "UserMenuButton");
            Assert.NotNull(Top.GetComponent<ChangePassword>());
            // The global back button is a separate object, found by the name Unity gives an
            // instantiated clone. Pressing it leaves the user menu and shows the login dialog
            // again.
            GameObject.Find("MenuBackButton(Clone)").GetComponent<Button>().OnPointerClick(new PointerEventData(null));
            Assert.Same(loginDialog, Top);
            Click(loginDialog, "CloseButton");

            (bool, string) named = (true, null);
            MenuManager.Instance.ShowTextFieldDialog("Group", "name", (canceled, text) => named = (canceled, text));
            // OK stays disabled while the input is empty.
            Assert.False(Top.transform.Find("OkButton").GetComponent<Button>().interactable);
            Top.transform.Find("Input").GetComponent<TMP_InputField>().text = "Class 1B";
            Click(Top, "OkButton");
            Assert.Equal((false, "Class 1B"), named);

            new GameObject("Groups").AddComponent<NewPlayerAssignGroupsButton>().ChooseNewPlayerGroups();
            GameObject groups = Top;
            // The group chooser shows two entries under Groups. Its New group button opens a text
            // field dialog, and Cancel there returns to the chooser.
            Assert.Equal(2, groups.transform.Find("Groups").childCount);
            Click(groups, "NewGroupButton");
            Assert.NotNull(Top.GetComponent<TextFieldDialog>());
            Click(Top, "CancelButton");
            Click(groups, "AssignButton");
            Assert.False(MenuManager.Instance.InMenus());

            ErrorLogView.Open();
            Click(Top, "CloseButton");
            int finished = 0;
            // The instruction menu is opened by name, and the listener is set after
            // ShowInstructions. Play calls it once and closes the menu.
            LevelInstructions instructions = MenuManager.Instance.SwitchMenu(MenuManager.LEVEL_INSTRUCTION).GetComponent<LevelInstructions>();
            instructions.ShowInstructions("Pop the balloons", null);
            instructions.finishedListener = () => finished++;
            Click(Top, "PlayButton");
            Assert.Equal(1, finished);
            Assert.False(MenuManager.Instance.InMenus());

            MenuManager.Instance.ShowTooltip("Tap here", new GameObject("Target", typeof(RectTransform)).GetComponent<RectTransform>(), Tooltip.TooltipAnchor.BelowTargetCenter, Vector3.zero, false);
            // Three frames pass before the tooltip reports itself active and its text is checked.
            // HideTooltip clears the flag at once.
            Engine.Step(3);
            Assert.True(Tooltip.TooltipActive);
            Assert.Equal("Tap here", UnityEngine.Object.FindObjectOfType<Tooltip>().GetComponentInChildren<TMP_Text>().text);
            MenuManager.Instance.HideTooltip();
            Assert.False(Tooltip.TooltipActive);
        }

        /// <summary>
        /// The settings menu's sound button opens the sound menu; a music volume set there and saved
        /// is kept in the game's settings.ini.
        /// </summary>
        [Fact]
        public void AVolumeSetInTheSoundMenuIsKeptInSettingsIni()
        {
            StartEngine();
            // The old value is kept so that the finally block can restore it. Passing null to
            // SetEnvironmentVariable deletes the variable, so an unset value is restored as unset.
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The variable points at a config folder under this run's own data folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Engine.DataRoot, "config")).FullName);
            try
            {
                GameSettings.LoadSettings(GameID.SPELLO_EKAPELI);
                // The settings are read once a run; this test's own file is read afresh.
                typeof(LocalSettingsManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                SoundEngine.CreateInstance();
                MusicEngine.CreateInstance();
                // One frame lets the new sound and music engines start before the menu uses them.
                Engine.Step();

                GameObject settings = MenuManager.Instance.SwitchMenu(MenuManager.SETTINGS_MENU);
                Click(settings, "SoundButton");
                GameObject sound = Top;
                sound.transform.Find("Music").GetComponent<Slider>().value = 0.3f;
                Click(sound, "SaveButton");

                INIFile file = new INIFile(DataStorage.Instance.GetCommonFile("settings.ini"));
                // The last argument gives three decimal places. The float 0.3f widens to about
                // 0.30000001, which rounds to 0.3. The default of 1.0 makes a missing key fail.
                Assert.Equal(0.3, file.GetValue("VolumeSettings", "musicVolume", 1.0), 3);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }
        }

        /// <summary>Types into a share dialog's field; the prefab's value-changed events validate it.</summary>
        private static void Enter(SharePlayersDialog dialog, string field, string text)
        {
            // The validator and the share button's status are called directly, so the result is in
            // place without stepping a frame.
            Transform fieldObject = dialog.transform.Find(field + "/Field");
            fieldObject.GetComponent<TMP_InputField>().text = text;
            fieldObject.GetComponent<TMPInputFieldValidator>().Validate();
            dialog.UpdateShareButtonStatus();
        }

        /// <summary>
        /// Cases: no address is allowed, and so is another address; the user's own address and text
        /// without '@' are refused; so are a two-letter name and a name with angle brackets.
        /// </summary>
        [Theory]
        [InlineData("", "Anna", true)]
        [InlineData("friend@school.example", "Anna", true)]
        [InlineData("teacher@school.example", "Anna", false)]
        [InlineData("friend at school", "Anna", false)]
        [InlineData("friend@school.example", "Jo", false)]
        [InlineData("friend@school.example", "<Anna>", false)]
        public void TheShareDialogSharesOnlyToAnotherAddressOrACodeAndUnderAValidName(string email, string sharer, bool allowed)
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            UserHandler.CreateInstance();
            // The signed-in user's name is also the address that the dialog must refuse as a
            // target.
            UserHandler.Instance.CurrentUser.UserName = "teacher@school.example";

            // The callback runs on the shown menu, giving it two players to share before the
            // dialog is inspected.
            GameObject menu = MenuManager.Instance.SwitchMenu(MenuManager.SHARE_PLAYERS_DIALOG, shown => {
                shown.GetComponent<SharePlayersDialog>().SelectedIDs = new List<long> { 5, 6 };
            });
            SharePlayersDialog dialog = menu.GetComponent<SharePlayersDialog>();
            Engine.Step();
            // The sharer name field starts filled with the user's name. Enter overwrites it with
            // each case's name.
            Assert.Equal("teacher@school.example", menu.transform.Find("UserName/Field").GetComponent<TMP_InputField>().text);
            Assert.True(menu.transform.Find("Share").gameObject.activeSelf);

            Enter(dialog, "Email", email);
            Enter(dialog, "UserName", sharer);

            Assert.Equal(allowed, menu.transform.Find("Share").GetComponent<Button>().interactable);
        }

        /// <summary>Clicks a picture of the house dialog's side bar, then a room of the house.</summary>
        private static void PutInRoom(GameObject dialog, int picture, int room)
        {
            // onClick.Invoke calls the listeners directly, with no active or interactable check,
            // unlike Click.
            dialog.transform.Find("SideBar").GetChild(picture).GetComponent<Button>().onClick.Invoke();
            dialog.transform.Find("House").GetChild(room).GetComponent<HouseRoomRegion>().OnPointerClick(new PointerEventData(null));
        }

        [Fact]
        public void TheHousePassCodeOpensOnlyWithThePicturesInTheirRooms()
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            // ResourceList is forced to load so that the dialog can build its side bar of seven
            // pictures.
            ResourceList.ForceInit();
            string given = null;
            int answers = 0;
            GameObject dialog = MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_HOUSE_PASSCODE, shown => {
                PINBaseMenu pin = shown.GetComponent<PINBaseMenu>();
                pin.Init(new DateTime(2020, 5, 4).Ticks, "PIN");
                pin.dialogPurpose = PINBaseMenu.DialogPurpose.VerifyPassCode;
                // The house code reads one digit per room after the prefix, as the next test
                // shows: picture 2 in room 0 and picture 3 in room 4 give "1_200030". Here room 0
                // must hold picture 3 and room 3 picture 2.
                pin.PassCodeToVerify = "1_300200";
                pin.codeAppliedListener = code => { given = code; answers++; };
            });
            Engine.Step();
            Assert.Equal(7, dialog.transform.Find("SideBar").childCount);

            // Picture 3 is put into room 0 after picture 2, which leaves room 0 holding 3. Two
            // seconds later the code still does not match, and the dialog stays open with no
            // answer.
            PutInRoom(dialog, 2, 0);
            PutInRoom(dialog, 3, 0);
            Engine.RunFor(2f);
            Assert.Equal(0, answers);
            Assert.True(dialog.activeSelf);

            // Picture 2 is moved to room 3. The rooms now read 3,0,0,2,0,0, the code matches, and
            // no further object fits.
            PutInRoom(dialog, 2, 3);
            Assert.False(dialog.GetComponent<HousePassCodeDialog>().IsRoomForMoreObjects());
            // The matching code reaches the listener only after time has run, and the dialog then
            // closes.
            Engine.RunFor(2f);

            Assert.Equal((1, "1_300200"), (answers, given));
            Assert.False(MenuManager.Instance.InMenus());
        }

        /// <summary>
        /// The code dialogs give the code chosen when Done is clicked: the player code dialog its
        /// pictures in the order clicked (Done waits for all four), the house its pictures by room.
        /// </summary>
        [Fact]
        public void TheCodeDialogsGiveTheCodeChosenWhenDoneIsClicked()
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            ResourceList.ForceInit();
            string given = null;
            // Shared by both dialogs; each one reports its code through the same listener.
            Action<GameObject> init = shown => {
                PINBaseMenu pin = shown.GetComponent<PINBaseMenu>();
                pin.Init(new DateTime(2020, 5, 4).Ticks, "PIN");
                pin.codeAppliedListener = code => given = code;
            };

            GameObject dialog = MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_PIN, init);
            Engine.Step();
            foreach (int picture in new[] { 3, 1, 7 })
            {
                Click(dialog, "Images/Image" + picture);
            }
            // Done stays disabled after three pictures and is enabled by the fourth.
            Assert.False(dialog.transform.Find("Done").GetComponent<Button>().interactable);
            Click(dialog, "Images/Image9");
            Click(dialog, "Done");
            // The player code dialog gives the prefix 0 and its pictures in the order clicked, 3,
            // 1, 7, 9.
            Assert.Equal("0_3179", given);
            Assert.False(MenuManager.Instance.InMenus());

            dialog = MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_HOUSE_PASSCODE, init);
            Engine.Step();
            PutInRoom(dialog, 2, 0);
            PutInRoom(dialog, 3, 4);
            Click(dialog, "Done");
            // Picture 2 in room 0 and picture 3 in room 4 give 2 and 3 at those digits, with 0 in
            // the empty rooms.
            Assert.Equal("1_200030", given);
            Assert.False(MenuManager.Instance.InMenus());
        }

        [Fact]
        public void TheLevelPickerGivesTheTickedLevelAndItsFilterListsOnlyAssessmentLevels()
        {
            StartEngine();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            GameLevels levels = new GameLevels();
            // Two levels, each headed by '#' and its name and separated by a blank line. Only the
            // second is marked as an assessment level.
            levels.Load("#Letters:1\ntemplate: BubbleGame\ncontent:\na\n\n#Letters:2\ntemplate: BubbleGame\nanalysisSettings.levelIntention: ASSESSMENT_LEVEL\ncontent:\ns\n", "test");
            GameLevels.SetInstance(levels);
            GameLevel chosen = null;

            MenuManager.Instance.SwitchMenu("LevelPickerMenu", menu => menu.GetComponent<LevelPickerMenu>().OnLevelSelected = level => chosen = level);
            Engine.Step();
            GameObject picker = MenuManager.Instance.GetTopmostMenu();
            Transform levelButtons = picker.transform.Find("Levels");
            Button apply = picker.transform.Find("Apply").GetComponent<Button>();
            Assert.True(levelButtons.GetChild(2).gameObject.activeSelf);
            // Apply stays disabled until a level's toggle is on.
            Assert.False(apply.interactable);

            // Filter option 1 keeps only assessment levels: the button at index 1 stays shown and
            // the one at index 2 is hidden.
            picker.transform.Find("Filter").GetComponent<TMP_Dropdown>().value = 1;
            Assert.True(levelButtons.GetChild(1).gameObject.activeSelf);
            Assert.False(levelButtons.GetChild(2).gameObject.activeSelf);
            levelButtons.GetChild(1).GetComponent<Toggle>().isOn = true;
            Assert.True(apply.interactable);
            Click(picker, "Apply");

            // Apply passes the ticked level to OnLevelSelected and closes the picker.
            Assert.Equal("Letters:2", chosen.FullName);
            Assert.False(MenuManager.Instance.InMenus());
        }

        /// <summary>
        /// A cancellable progress dialog's Stop button hides it and tells its listener; the file
        /// browser's OK button gives the folder shown and closes the browser.
        /// </summary>
        [Fact]
        public void TheProgressDialogStopsAndTheFileBrowserGivesItsFolder()
        {
            StartEngine();
            Loom.Initialize();
            int canceled = 0;
            // The returned dialog takes a cancel listener after it is shown. One frame passes
            // before Stop is clicked, and another before the visibility flag is read.
            ProgressDialogUI progress = ProgressDialogUI.ShowProgressDialog("Loading", true, true);
            progress.cancelListener = () => canceled++;
            Engine.Step();
            Click(progress.gameObject, "Stop");
            Engine.Step();
            Assert.False(ProgressDialogUI.progressDialogVisible);
            Assert.Equal(1, canceled);

            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Engine.DataRoot, "Saves"));
            DirectoryInfo chosen = null;
            // The browser opens on the given folder and lists folders only. OK passes the folder
            // shown to the callback.
            FileBrowser.ShowFileBrowser("Save to", folder, FileBrowser.FileListType.DirectoriesOnly, selected => chosen = selected, null);
            FileBrowser browser = UnityEngine.Object.FindObjectOfType<FileBrowser>();
            Click(browser.gameObject, "OkButton");
            // Unity destroys objects at the end of the frame, so a step is needed before
            // FindObjectOfType can return null.
            Engine.Step();
            Assert.Equal(folder.FullName, chosen.FullName);
            Assert.Null(UnityEngine.Object.FindObjectOfType<FileBrowser>());
        }

        [Fact]
        public void TheLanguageIsSwitchedAndTextsAreLookedUpInIt()
        {
            StartEngine();
            GameObject label = new GameObject("Label");
            Text text = label.AddComponent<Text>();
            ComponentTranslator translator = label.AddComponent<ComponentTranslator>();
            // The translator writes the text for this key into the Text on the same object
            // whenever DoTranslation runs.
            translator.SetTranslationKey("levelPicker_filterAllLevels");

            Language.SwitchLanguage(LanguageCode.SHORT_CODE_FI);
            translator.DoTranslation();
            Assert.Equal("Kaikki tasot", text.text);
            // A translator given no sheet reports the default sheet.
            Assert.Equal(Language.DEFAULT_SHEET, translator.GetTranslationSheet());

            Language.SwitchLanguage(LanguageCode.SHORT_CODE_EN);
            // DoTranslation must run again after a switch; the text does not change by itself.
            translator.DoTranslation();
            Assert.Equal("All levels", text.text);
            Assert.Equal("assessment levels", Language.Get("levelPicker_filterAssessmentLevels"));
            // A null sheet, as the relogin prompt passes, is the default sheet.
            Assert.Equal("assessment levels", Language.Get("levelPicker_filterAssessmentLevels", null));
        }

        [Fact]
        public void AKeyThatTheSheetLacksGivesTheKeyAndAnEmptyKeyGivesNoText()
        {
            StartEngine();
            Language.SwitchLanguage(LanguageCode.SHORT_CODE_EN);
            // A missing key gives the key itself back, as does an unknown sheet, so a missing text
            // shows up as its key.
            Assert.False(Language.Has("no_such_key"));
            Assert.Equal("no_such_key", Language.Get("no_such_key"));
            Assert.Equal("levelPicker_filterAllLevels", Language.Get("levelPicker_filterAllLevels", "NoSuchSheet"));

            GameObject label = new GameObject("Label");
            Text text = label.AddComponent<Text>();
            text.text = "old";
            // A translator with no key set writes an empty string over the old text.
            label.AddComponent<ComponentTranslator>().DoTranslation();
            Assert.Equal(string.Empty, text.text);
        }
    }
}
