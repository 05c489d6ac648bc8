/*
 * Keeps a stack of open menus, and only the topmost one is shown. Each menu is a GameObject
 * instantiated once from a Resources prefab found by name, then reused. SwitchMenu pushes a menu
 * and hides the previous top. BackToPreviousMenu and CloseMenu pop or remove entries and show the
 * new top. These paths also call the BaseMenu hooks, fire the entering and leaving listeners and
 * set GUIHandler.DisabledUIObjects. ShowMenu registers OnEscPressed with GInput, so Escape steps
 * back one level. A Single-mode scene load clears the stack, the instance cache, the back button
 * and all subscribers, but loaded prefabs stay cached.
 */
using QuateVia;
using QuateVia.camera;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.ui.menus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Callback signature for menu transitions; it receives the menu GameObject that was entered or
/// left.
/// </summary>
public delegate void MenuDelegate(GameObject menu);
/// <summary>
/// Singleton, which manages a stack of menus
/// </summary>

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Resource names of menu prefabs. GetMenuPrefab loads each one from "GUI/MenuPrefabs/" plus
    /// the name, so each must match its prefab name exactly, spaces included, as in "Pause Menu".
    /// </summary>
    public const string PAUSE_MENU = "Pause Menu";
    public const string PLAYER_SELECTOR_EXIT_MENU = "Exit Menu";
    public const string EXIT_CONFIRMATION_MENU = "Exit Confirmation Menu";
    public const string SETTINGS_MENU = "SettingsMenu";
    public const string FEEDBACK_FORM = "Feedback Form";
    public const string RESOLUTION_MENU = "Resolution Menu";
    public const string SOUND_MENU = "SoundMenu";
    public const string TEXT_FIELD_DIALOG = "TextFieldDialog";
    public const string PLAYER_ADOPTION = "PlayerAdoption";
    public const string LOGIN_MENU = "LoginMenu";
    public const string PLAYERMANAGER_EXIT_MENU = "PlayerManagerExitMenu";
    public const string NEW_PLAYERGROUP_DIALOG = "NewPlayerGroupDialog";
    public const string PLAYER_GROUP_ASSIGN_DIALOG = "PlayerGroupAssignDialog";
    public const string SHARE_PLAYERS_DIALOG = "ShareDialog";
    public const string MANAGE_LOGINS_DIALOG = "ManageLoginsDialog";
    public const string USER_MENU = "UserMenu";
    public const string PLAYER_PIN = "PlayerCodeDialog";
    public const string PLAYER_HOUSE_PASSCODE = "HousePassCode";
    public const string CONFIRM_SHARE = "ConfirmShareDialog";
    public const string ENTER_SHARED_CODE_DIALOG = "EnterSharedCodeDialog";
    public const string PENDING_SHARES_DIALOG = "PendingSharesDialog";
    public const string SHARING_MENU = "SharingSubmenu";
    public const string PLAYER_SETTINGS_MENU = "PlayerSettingsMenu";
    public const string LOGIN_DIALOG = "LoginDialog";
    public const string LOGIN_FAIL_DIALOG = "LoginErrorDialog";
    public const string FORCE_SYNC_DIALOG = "ForceSyncDialog";
    public const string ERROR_LOG_VIEW = "ErrorLogView";

    /// <summary>
    /// Loaded from the same folder as the menus, but ShowTooltip shows it directly instead of
    /// pushing it on the stack.
    /// </summary>
    private const string TOOLTIP_PREFAB = "TooltipContainer";

    public const string LEVEL_INSTRUCTION = "LevelInstructions";

    public const string MESSAGE_DIALOG = "MessageDialog";
    public const string ERROR_DIALOG = "ErrorDialog";
    public const string CONFIRM_DIALOG = "ConfirmDialog";

    private const string GLOBAL_BACK_BUTTON_PREFAB = "GUI/MenuBackButton";

    /// <summary>
    /// Open menus in push order; the last element is the topmost, shown menu.
    /// </summary>
    private List<GameObject> activeMenuStack;
    /// <summary>
    /// Menu instances keyed by resource name, so reopening a menu reuses the same object and its
    /// state.
    /// </summary>
    private Dictionary<string, GameObject> menuCache;
    /// <summary>
    /// Loaded prefabs keyed by name; unlike menuCache, this survives Single scene loads.
    /// </summary>
    private Dictionary<string, GameObject> menuPrefabCache;
    private GameObject backButtonPrefab;
    /// <summary>
    /// Shared back button, instantiated on first use and then shown or hidden per menu by
    /// BaseMenu.useGlobalBackButton.
    /// </summary>
    private GameObject globalBackButton;
    private Tooltip tooltip;

    private bool processInput = true;
    /// <summary>
    /// Time.frameCount of the latest PushMenu. OnEscPressed ignores Escape during that frame, so a
    /// menu pushed this frame is not popped by Escape in the same frame.
    /// </summary>
    private int lastMenuAddedOnFrame = 0;

    private static MenuManager instance;
    /// <summary>
    /// Set when the application quits, so Instance stops creating a new manager during teardown.
    /// </summary>
    private static bool exited = false;

    /// <summary>
    /// Lazily creates the singleton on a new GameObject added under Game.PersistentObject. Once
    /// Game.Exited or the quit flag is set and no instance exists, it returns null.
    /// </summary>
    public static MenuManager Instance
    {
        get
        {
            if (instance == null && !Game.Exited && !exited)
            {
                var go = new GameObject("Menu Manager");
                Game.PersistentObject.AddChild(go);
                instance = go.AddComponent<MenuManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Unlike Instance, this checks for the manager without creating it.
    /// </summary>
    public static bool IsInitialized()
    {
        return instance != null;
    }

    /// <summary>
    /// When false, OnEscPressed still reports Escape as handled while menus are open, but does not
    /// go back.
    /// </summary>
    public bool ProcessInput
    {
        get { return processInput; }
        set { processInput = value; }
    }

    public event MenuDelegate OnLeavingMenusListener;       // Called when all the menus have been exited from.
    public event MenuDelegate OnEnteringMenusListener;      // Called when entering more menus from no menus.
    public event BoolDelegate OnTakeFeedbackScreenshot;     // Called when taking screenshot for feedback.

    void OnApplicationQuit()
    {
        exited = true;
    }

    /// <summary>
    /// Instance adds this component, so Awake runs right then and the collections exist before any
    /// other call.
    /// </summary>
    void Awake()
    {
        activeMenuStack = new List<GameObject>();
        menuCache = new Dictionary<string, GameObject>();
        menuPrefabCache = new Dictionary<string, GameObject>();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Additive loads keep the current scene and its menus, so all state is kept.
        if (loadMode != LoadSceneMode.Single)
        {
            return; // No need to clear anything self-managed.
        }

        // Subscribers from the previous scene are dropped, so listeners must subscribe again after
        // each Single load.
        OnLeavingMenusListener = null;
        OnEnteringMenusListener = null;
        OnTakeFeedbackScreenshot = null;

        for (int menuDepth = 0; menuDepth < activeMenuStack.Count; menuDepth++)
        {
            // Weren't technically any tapping on the ui so this would normally be false.
            GUIHandler.DisabledUIObjects = false;
        }

        // Menu instances and the back button were created in the replaced scene, so they are
        // destroyed with it. Forgetting them makes GetMenu and SwitchMenu create fresh ones.
        activeMenuStack.Clear();
        menuCache.Clear();
        globalBackButton = null;
    }

    /// <summary>
    /// Returns null when no menu is open; BackToPreviousMenu relies on this to tell that the last
    /// menu closed.
    /// </summary>
    public GameObject GetTopmostMenu()
    {
        if (activeMenuStack.Count > 0)
        {
            return activeMenuStack[activeMenuStack.Count - 1];
        }
        else
        {
            return null;
        }
    }

    public bool InMenus()
    {
        return activeMenuStack.Count > 0;
    }

    /// <summary>
    /// Pushes the named menu and returns its instance. For example, with [Pause] open,
    /// SwitchMenu(SETTINGS_MENU) gives [Pause, SettingsMenu]: Pause gets OnHideMenu and is
    /// deactivated, then SettingsMenu is activated and gets OnShowMenu. It throws IOException when
    /// the prefab cannot load.
    /// </summary>
    public GameObject SwitchMenu(string menuResource, Action<GameObject> preShowAction = null)
    {
        GameObject menu = GetMenu(menuResource);

        // Each name maps to a single instance, so pushing it again would put one object at two
        // depths. Instead the menu is returned with the stack unchanged.
        if (activeMenuStack.Contains(menu))
        {
            Debug.LogError("Tried to switch to an already active menu: " + menu + " / " + menuResource + "! It would create a cycle, which is not supported.");
            return menu;
        }

        // True only when no menu is open yet and there is a subscriber, so OnEnteringMenusListener
        // fires for the first menu only.
        bool wasInMenus = !InMenus() && OnEnteringMenusListener != null;
        
        GameObject topMenu = GetTopmostMenu();
        PushMenu(menu);
        // Runs before ShowMenu, so values set here are in place when the menu is activated and
        // OnShowMenu runs.
        if (preShowAction != null)
            preShowAction(menu);
        // HideMenu ignores null, so when the stack was empty only the new menu is affected.
        if (topMenu != menu)
        {
            HideMenu(topMenu);
        }

        ShowMenu(menu);

        // Set on every switch; the back and close paths reset it to false.
        GUIHandler.DisabledUIObjects = true;

        if (wasInMenus)
        {
            OnEnteringMenusListener(menu);
        }
        var baseMenu = menu.GetComponent<BaseMenu>();
        if (baseMenu == null)
        {
            Debug.LogError("BaseMenu derived menu script was not found on menu prefab: "+menuResource);
        }
        // Menus without a BaseMenu, or with useGlobalBackButton off, hide the shared back button
        // instead.
        if (baseMenu != null && baseMenu.useGlobalBackButton)
        {
            try
            {
                if (globalBackButton == null)
                {
                    if (backButtonPrefab == null)
                        backButtonPrefab = Resources.Load<GameObject>(GLOBAL_BACK_BUTTON_PREFAB);

                    globalBackButton = Instantiate(backButtonPrefab);
                    globalBackButton.GetComponent<Button>().onClick.AddListener(delegate { Instance.BackToPreviousMenu(); });
                    var ugui = GUIHandler.FindUGUIHolder();
                    if (ugui != null)
                    {
                        // If ModalCanvas is missing, the method returns here before SetActive and
                        // SetAsLastSibling, leaving the new button unparented. The menu itself is
                        // already shown.
                        var modalCanvas = ugui.transform.Find("ModalCanvas");
                        if (modalCanvas == null)
                        {
                            Debug.LogWarning("Didn't find ModalCanvas under uGUI holder!");
                            return menu;
                        }
                        globalBackButton.transform.SetParent(modalCanvas, false);
                        modalCanvas.gameObject.SetActive(true);
                    }
                }
                globalBackButton.SetActive(true);
                // As the last sibling, the button draws above the canvas's other children.
                globalBackButton.transform.SetAsLastSibling();
            }
            catch(Exception ex)
            {
                // Back-button errors are only logged; the menu stays open and is still returned.
                Debug.LogException(ex);
            }
        }
        else if (globalBackButton != null)
        {
            globalBackButton.SetActive(false);
        }
        return menu;
    }

    /// <summary>
    /// Notifies the BaseMenu of a menu that was just closed; objects without a BaseMenu are
    /// ignored.
    /// </summary>
    private void CallListeners(GameObject topMenu)
    {
        var baseMenu = topMenu.GetComponent<BaseMenu>();
        if (baseMenu != null)
        {
            baseMenu.CallListeners();
        }
    }

    /// <summary>
    /// This also instantiates and caches the menu through GetMenu, so a missing prefab throws
    /// IOException here too.
    /// </summary>
    public bool CanSwitchToMenu(string menuResource)
    {
        GameObject menu = GetMenu(menuResource);

        if (activeMenuStack.Contains(menu))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Closes a given menu wherever it sits. It returns whether a menu is still on top, except for
    /// a non-top stack entry, which returns false. A null menu closes nothing.
    /// </summary>
    public bool CloseMenu(GameObject menu)
    {
        GameObject topMenu = GetTopmostMenu();
        if (menu == null)
        {
            return topMenu != null;
        }

        // SwitchMenu refuses duplicates, so there is at most one match.
        int index = activeMenuStack.LastIndexOf(menu);
        // menu not in stack
        if (index < 0)
        {
            // A cached instance that is active but not in the stack is hidden and its listeners
            // are called; the stack is left as is.
            if (menuCache.ContainsValue(menu))
            {
                if (menu.activeSelf) {
                    HideMenu(menu);
                    GUIHandler.DisabledUIObjects = false;
                    CallListeners(menu);
                }
            }
            else
            {
                Debug.LogError("Menu not in stack or cache", menu);
            }

            return topMenu != null;
        }

        // close topmost menu, so close surrounding menus
        if (index == activeMenuStack.Count - 1)
        {
            return BackToPreviousMenu();
        }

        // just hide this instance; change stack but don't affect topmost
        HideMenu(menu);
        // A middle entry is removed without touching the top, so nothing new is shown and no
        // leaving event fires. For example, closing Pause in [Pause, Settings] leaves [Settings].
        activeMenuStack.RemoveAt(index);
        
        GUIHandler.DisabledUIObjects = false;

        CallListeners(menu);
        return false;
    }

    /// <summary>
    /// Pops the top menu, hides it and shows the one below. With [Pause, Settings], the first call
    /// pops Settings, shows Pause and returns true. A second call pops Pause, fires the leaving
    /// hooks and returns false. An empty stack returns false.
    /// </summary>
    public bool BackToPreviousMenu()
    {
        GameObject topMenu = PopMenu();
        if (topMenu != null)
        {
            GameObject newTopMenu = GetTopmostMenu();

            // The leaving hooks and hiding the back button run only when the popped menu was the
            // last one.
            if (newTopMenu == null)
            {
                var baseMenu = topMenu.GetComponent<BaseMenu>();
                if (baseMenu)
                {
                    baseMenu.OnLeavingMenus();
                }

                if (OnLeavingMenusListener != null)
                {
                    OnLeavingMenusListener(topMenu);
                }

                if (globalBackButton != null)
                {
                    globalBackButton.SetActive(false);
                }
            }

            HideMenu(topMenu);

            // ShowMenu ignores null, so nothing is shown after the last menu closes.
            ShowMenu(newTopMenu);

            GUIHandler.DisabledUIObjects = false;
            
            // Called with the closed menu, not the newly shown one.
            CallListeners(topMenu);

            return newTopMenu != null;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Each pass pops one menu with the same hide and listener calls as pressing back. The leaving
    /// event fires once, on the final pop.
    /// </summary>
    public void CloseAllMenus()
    {
        while (InMenus())
        {
            BackToPreviousMenu();
        }
    }

    /// <summary>
    /// Escape handler registered by ShowMenu. Returns false when no menu is open, and true
    /// otherwise, even when the press is ignored.
    /// </summary>
    bool OnEscPressed()
    {
        if (!InMenus())
        {
            return false;
        }

        if (ProcessInput && Time.frameCount != lastMenuAddedOnFrame)
        {
            bool allowBackButton = true;
            GameObject topMenu = GetTopmostMenu();
            if (topMenu != null)
            {
                // A progress dialog on top blocks going back unless allowCancel is set; its
                // BaseMenu Escape override is not consulted.
                var progressDialog = topMenu.GetComponent<ProgressDialogUI>();
                if (progressDialog != null)
                {
                    if (!progressDialog.allowCancel)
                    {
                        allowBackButton = false;
                    }
                }
                else
                {
                    // A menu that overrides Escape handles it first; the manager goes back only
                    // when HandleESCPress returns false.
                    var baseMenu = topMenu.GetComponent<BaseMenu>();
                    if (baseMenu && baseMenu.overrideESCHandler)
                    {
                        if (baseMenu.HandleESCPress())
                            return true;
                    }
                }
            }

            if (allowBackButton)
            {
                BackToPreviousMenu();
            }
        }

        return true;
    }

    // Menu stack handling:

    private void PushMenu(GameObject menu)
    {
        activeMenuStack.Add(menu);
        lastMenuAddedOnFrame = Time.frameCount;
    }

    /// <summary>
    /// Removes the top entry only when it is a live object, because Unity's bool test fails for
    /// both null and destroyed objects.
    /// </summary>
    private GameObject PopMenu()
    {
        GameObject result = GetTopmostMenu();

        if (result)
        {
            activeMenuStack.RemoveAt(activeMenuStack.Count - 1);
        }

        return result;
    }

    /// <summary>
    /// Calls OnHideMenu while the object is still active, then deactivates it; null or destroyed
    /// menus are skipped.
    /// </summary>
    private void HideMenu(GameObject menu)
    {
        if (!menu) return;

        BaseMenu baseMenu = menu.GetComponent<BaseMenu>();
        if (baseMenu)
        {
            baseMenu.OnHideMenu();
        }

        menu.SetActive(false);
    }

    /// <summary>
    /// Activates before calling OnShowMenu, the reverse of HideMenu's order, so the hook runs on an
    /// active object.
    /// </summary>
    private void ShowMenu(GameObject menu)
    {
        if (menu == null)
        {
            return;
        }

        menu.SetActive(true);

        BaseMenu baseMenu = menu.GetComponent<BaseMenu>();
        if (baseMenu != null)
        {
            baseMenu.OnShowMenu();
        }

        // Each call adds OnEscPressed to GInput's escape event and also passes it to
        // SendEscapeHandlerToTop.
        GInput.OnEscapePressedEvent += OnEscPressed;
        GInput.SendEscapeHandlerToTop(OnEscPressed);
    }

    /// <summary>
    /// Returns the cached instance for a name, or instantiates and caches a new one.
    /// </summary>
    private GameObject GetMenu(string menu)
    {
        if (menuCache.ContainsKey(menu))
        {
            return menuCache[menu];
        }

        GameObject prefab = GetMenuPrefab(menu);
        if (prefab == null)
        {
            throw new IOException("Could not find menu prefab " + menu);
        }

        GameObject newMenu = Instantiate(prefab);
        if (prefab == null)
        {
            throw new InvalidOperationException("Could not instantiate menu prefab " + menu);
        }

        // Cached before the caller shows it, so later CanSwitchToMenu and SwitchMenu calls get
        // this same object.
        menuCache[menu] = newMenu;

        return newMenu;
    }

    /// <summary>
    /// Loads by resource path; for example, SOUND_MENU resolves to "GUI/MenuPrefabs/SoundMenu". A
    /// failed load is logged, returns null and is not cached, so it is retried next time.
    /// </summary>
    private GameObject GetMenuPrefab(string menu)
    {
        if (menuPrefabCache.ContainsKey(menu))
        {
            return menuPrefabCache[menu];
        }

        string path = "GUI/MenuPrefabs/" + menu;
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogError("Unable to load menu prefab: " + path);
            return null;
        }

        // Do not store PlayerHousePasscodeDialog prefab because it is a PIN widget
        if (menu != PLAYER_HOUSE_PASSCODE)
            menuPrefabCache[menu] = prefab;

        return prefab;
    }

    /// <summary>
    /// Must run as a coroutine because it waits a frame. It hides the top menu with a plain
    /// SetActive, leaving the stack and hooks untouched. It then unpauses and lets subscribers
    /// prepare, so the screenshot is taken without the menu. Afterwards it restores the pause
    /// state, the UI flag and the menu, and opens the feedback form on top.
    /// </summary>
    internal IEnumerator OpenFeedbackFormCoroutine()
    {
        GameObject topMenu = GetTopmostMenu();
        bool wasPaused = Game.Paused;

        if (topMenu)
        {
            topMenu.SetActive(false);
        }
        Game.SetPaused(false, PauseCause.Menu);

        GUIHandler.DisabledUIObjects = false;

        if (OnTakeFeedbackScreenshot != null)
        {
            OnTakeFeedbackScreenshot(true);
        }

        // Waiting for the end of the frame lets it render without the menu before the capture.
        yield return new WaitForEndOfFrame();
        ScreenShotTaker.TakeScreenShot();

        if (OnTakeFeedbackScreenshot != null)
        {
            OnTakeFeedbackScreenshot(false);
        }

        // Restores whatever pause state held before the capture, instead of forcing a pause.
        Game.SetPaused(wasPaused, PauseCause.Menu);
        GUIHandler.DisabledUIObjects = true;

        if (topMenu)
        {
            topMenu.SetActive(true);
        }

        SwitchMenu(FEEDBACK_FORM);
    }

    /// <summary>
    /// The tooltip is instantiated on the first call and reused after that; if its prefab fails to
    /// load, the call does nothing.
    /// </summary>
    public void ShowTooltip(string tooltipText, RectTransform target, Tooltip.TooltipAnchor anchor, Vector3 offset, bool blockInputOnMobiles)
    {
        if (tooltip == null)
        {
            GameObject prefab = GetMenuPrefab(TOOLTIP_PREFAB);

            if (prefab == null)
            {
                return;
            }

            GameObject go = Instantiate(prefab);
            tooltip = go.GetComponentInChildren<Tooltip>();
            // Starts inactive; Tooltip.ShowTooltip decides when to show it.
            tooltip.gameObject.SetActive(false);
        }

        tooltip.ShowTooltip(tooltipText, target, offset, anchor, blockInputOnMobiles);
    }

    public void HideTooltip()
    {
        if (tooltip != null)
        {
            tooltip.HideTooltip();
        }
    }

    /// <summary>
    /// The fields are filled after SwitchMenu returns, so OnShowMenu has already run, unlike the
    /// helpers below that use preShowAction. The dialog is returned so callers can adjust it
    /// further.
    /// </summary>
    internal TextFieldDialog ShowTextFieldDialog(string title, string textPlaceholder, TextFieldDialog.TextFieldDialogResult listener)
    {
        var dialog = SwitchMenu(TEXT_FIELD_DIALOG).GetComponent<TextFieldDialog>();

        dialog.title.text = title;
        dialog.placeholder.text = textPlaceholder;

        dialog.resultEvent = listener;

        return dialog;
    }

    /// <summary>
    /// The listener is stored on the dialog as closeEvent; null is allowed.
    /// </summary>
    public void ShowMessageDialog(string title, string message, DefaultDelegate listener = null)
    {
        SwitchMenu(MESSAGE_DIALOG, (go) => {
            var dialog = go.GetComponent<MessageDialogUI>();
            dialog.title.text = title;
            dialog.message.text = message;
            dialog.closeEvent = listener;
            });
    }

    /// <summary>
    /// Same MessageDialogUI setup as ShowMessageDialog, applied to the error dialog prefab.
    /// </summary>
    public void ShowErrorDialog(string title, string message, DefaultDelegate listener = null)
    {
        SwitchMenu(ERROR_DIALOG, (go) => {
            var dialog = go.GetComponent<MessageDialogUI>();
            dialog.title.text = title;
            dialog.message.text = message;
            dialog.closeEvent = listener;
        });
    }
    /// <summary>
    /// The BoolDelegate listener is stored as ConfirmDialog.resultListener.
    /// </summary>
    public void ShowConfirmDialog(string title, string question, BoolDelegate listener = null)
    {
        SwitchMenu(CONFIRM_DIALOG, (go) => {
            var dialog = go.GetComponent<ConfirmDialog>();
            dialog.title.text = title;
            dialog.question.text = question;
            dialog.resultListener = listener;
        });
    }
}
