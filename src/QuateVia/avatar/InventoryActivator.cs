/*
 * Switches the screen between a module view and an inventory view. OpenInventory records the
 * active scene and makes this object's scene active. It copies the module avatar's settings onto
 * the inventory avatar, pauses avatar scaling transitions, toggles the listed objects and shows
 * the inventory before hiding the module. CloseInventory reverses this and restores the recorded
 * scene, so it relies on an earlier open. The exit button's notifier routes to CloseInventory, and
 * its test robot's click probability is 1 while the inventory is open and the configured value
 * otherwise.
 */
using QuateVia.avatar.items;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace QuateVia.avatar
{
    public class InventoryActivator : MonoBehaviour
    {
        public InventoryHandler inventory;
        public GameObject module;
        public GameObject exitButton;
        public GameObject revertAvatarScaleButton;
        public List<GameObject> enableOnActivation;
        public List<GameObject> enableOnDeactivation;
        public List<GameObject> disableOnActivation;
        public List<GameObject> disableOnDeactivation;
        public float robotExitButtonRestoreProbability;

        [SerializeField]
        PlayerAvatar inventoryAvatar;
        [SerializeField]
        PlayerAvatar moduleAvatar;

        public bool IsInventoryOpen
        {
            // The open state is this object's own active flag, whatever the state of its parents.
            get { return inventory.gameObject.activeSelf; }
        }

        public BaseInventory.InventoryTab CurrentTab
        {
            get { return inventory.CurrentTab; }
        }

        public delegate void InventoryActivationHandler();

        public event InventoryActivationHandler InventoryOpenedListeners;
        public event InventoryActivationHandler InventoryClosedListeners;

        TestRobotClickable exitButtonRobot;

        Scene activeScene;

        void Awake()
        {
            // The exit button must carry an ExitInventoryNotifier, or Awake fails here.
            exitButton.GetComponent<ExitInventoryNotifier>().ClickedListeners += HandleInventoryExitButtonClicked;
            GetExitButtonRobot().ClickProbability = robotExitButtonRestoreProbability;
        }

        TestRobotClickable GetExitButtonRobot()
        {
            // The component is cached, so Awake, OpenInventory and CloseInventory all adjust the
            // same instance.
            if (exitButtonRobot == null)
                exitButtonRobot = exitButton.AddOrGetComponent<TestRobotClickable>();

            return exitButtonRobot;
        }

        void Start()
        {
            if (inventoryAvatar == null)
            {
                Debug.LogWarning("No inventory avatar");
                return;
            }
        }

        void HandleInventoryExitButtonClicked()
        {
            CloseInventory();
        }

        public void CloseInventory()
        {
            // This undoes the probability of 1 that OpenInventory set.
            GetExitButtonRobot().ClickProbability = robotExitButtonRestoreProbability;

            inventory.gameObject.SetActive(false);
            inventory.infoPanelSwitcher.colorChooser.SetActive(false);

            SetObjectsActive(enableOnDeactivation, true);
            SetObjectsActive(disableOnDeactivation, false);

            // This returns to the scene recorded by OpenInventory before it made this object's
            // scene active.
            SceneManager.SetActiveScene(activeScene);

            TimedAvatarScaler scaler = FindObjectOfType<TimedAvatarScaler>();

            if (scaler)
            {
                // Scaling transitions resume here, reversing the pause made on open.
                scaler.DoTransitions = true;

                if (revertAvatarScaleButton != null)
                {
                    revertAvatarScaleButton.SetActive(true);
                }
            }

			// The module is shown before the closed listeners run, so they see the module view.
			module.SetActive(true);

			if (InventoryClosedListeners != null) {
				InventoryClosedListeners ();
			}

            if (moduleAvatar != null && inventoryAvatar != null)
            {
                // The inventory avatar's settings are handed back to the module avatar, the
                // reverse of the assignment made on open.
                moduleAvatar.playerAvatarSettings = inventoryAvatar.playerAvatarSettings;
            }

        }

        public void OpenInventory(string tabName)
        {
            // The parse ignores case and accepts numeric strings: "pets" gives Pets and "1" gives
            // Wearables. An unknown name throws ArgumentException before any state changes.
            OpenInventory( (BaseInventory.InventoryTab) System.Enum.Parse(typeof(BaseInventory.InventoryTab), tabName, true) );
        }

        static void SetObjectsActive(IList<GameObject> objects, bool active)
        {
            // A null list or null entries are skipped, so unassigned inspector lists are harmless.
            if (objects == null)
                return;

            foreach(var o in objects)
            {
                if (o != null)
                    o.SetActive(active);
            }
        }

        public void OpenInventory( BaseInventory.InventoryTab tab)
        {
            // When already open, only the tab changes. Going further would overwrite activeScene
            // with this object's own scene, and closing would then not return to the module's
            // scene.
            if (IsInventoryOpen)
            {
                inventory.CurrentTab = tab;
                return;
            }

            // When this returns true, opening is abandoned before anything is changed.
            if (RestrictedModule2.HandleRestriction())
            {
                return;
            }

            GetExitButtonRobot().ClickProbability = 1f;

            SetObjectsActive(enableOnActivation, true);
            SetObjectsActive(disableOnActivation, false);

            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.SetActive(false);
            }

            // The module avatar is looked up only when none is assigned or a previous lookup
            // failed.
            if (moduleAvatar == null)
            {
                FindModuleAvatar();
            }

            if (moduleAvatar != null && inventoryAvatar != null)
            {
                inventoryAvatar.playerAvatarSettings = moduleAvatar.playerAvatarSettings;
            }

            TimedAvatarScaler scaler = FindObjectOfType<TimedAvatarScaler>();

            if (scaler)
            {
                scaler.DoTransitions = false;
                // Any transition in progress is cancelled, so the avatar's scale does not change
                // while the inventory is shown.
                scaler.CancelTransitions(true);
            }

            // The scene is recorded before the switch so CloseInventory can restore it.
            activeScene = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(gameObject.scene);

            inventory.gameObject.SetActive(true);
            // The tab is set after activation, so the inventory is already active when it switches
            // tabs.
            inventory.CurrentTab = tab;

            if (InventoryOpenedListeners != null) {
                InventoryOpenedListeners();
            }

            module.SetActive(false);
        }

        public bool FindModuleAvatar()
        {
            // The lookup uses a fixed object name. It returns false with a warning when that
            // object or its PlayerAvatar is missing, and otherwise keeps the found avatar for
            // later opens.
            GameObject moduleObject = GameObject.Find("PlayerMapAvatar");

            if (moduleObject != null)
            {
                moduleAvatar = moduleObject.GetComponent<PlayerAvatar>();
            }

            if (moduleAvatar == null)
            {
                Debug.LogWarning("No module avatar");
                return false;
            }

            return true;
        }
    }
}
