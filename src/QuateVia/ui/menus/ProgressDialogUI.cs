/*
 * Shows a single progress dialog whose bars are driven from queued state. The static
 * ShowProgressDialog either creates the dialog from a resource prefab or reactivates the existing
 * instance. It then stores a params entry and a progress update in pending fields, and Update
 * applies these on the next frame. A static list of params entries, locked in Update, HideBar and
 * HideAll, decides how many bars exist. Emptying that list sets Disabled, and LateUpdate then
 * deactivates the object, which undoes the GUI and escape hooks set up in OnEnable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Implements the dialog to display progress of multiple threads performing concurrent tasks.
    /// Two types of progress bars are supported:
    ///   1. determinate (closed), has a fixed total number of steps; shows the percentage of steps completed, and
    ///   2. indeterminate (open), has an infinite number of steps; shows an animation that there is progress,
    ///      but without an indicator of what fraction has been completed.
    ///
    ///   The second type should only be used if the total number of steps is unknown, or can't be estimated.
    /// </summary>
    public class ProgressDialogUI : MonoBehaviour
    {
        /// <summary>
        /// Resource path loaded by ShowProgressDialog only when no dialog instance exists yet.
        /// </summary>
        private const string PREFAB_NAME = "ProgressDialogCanvas";

        /// <summary>
        /// Thad data that describes the progress of task.
        /// </summary>
        public class ProgressParams
        {
            public string name;
            public bool indeterminate;
            public float maxSteps;
            public float currentStep;
            public string progressText;
            public bool showPercentage;
            public bool allowCancel;
            /// <summary>
            /// When true, the next Update removes this entry through HideBar, and SetParams never
            /// appends such an entry as a new item.
            /// </summary>
            public bool hide;

            /// <summary>
            /// Creates a new ProgressParams instance
            /// </summary>
            /// <param name="name">display name of the progress bar, displayed to the left of the bar</param>
            /// <param name="currentProgress">current progress of the bar; a number between 0 and maxSteps</param>
            /// <param name="maxSteps">the total number of steps for the bar to complete; if set to 0, the bar will be considered indeterminate</param>
            /// <param name="showPercentage">true if the percentage of progress should be show within the bar</param>
            /// <param name="progressText">custom text that will be visible within the progress bar; overrides showPercentage</param>
            public ProgressParams(string name, float currentProgress = 0f, float maxSteps = 1f, bool showPercentage = true,
                string progressText = null)
            {
                this.name = name;
                currentStep = currentProgress;
                this.maxSteps = maxSteps;
                // Any non-positive step count makes the bar indeterminate, so both 0 and -1 give
                // true, while the default of 1 gives false.
                indeterminate = maxSteps <= 0;
                this.progressText = progressText;
                this.showPercentage = showPercentage;
            }
        }

        /// <summary>
        /// Set whenever the number of entries changes, so that Update calls UpdateSize to match
        /// bars to entries.
        /// </summary>
        private bool updateSize;
        /// <summary>
        /// Filled from child components in OnEnable when empty, and grown by UpdateSize; the title
        /// and progress updates always target element 0.
        /// </summary>
        [SerializeField] private List<ProgressBarUI> bars = new List<ProgressBarUI>();
        public GameObject progressBarPrefab;
        public Button stopButton;
        internal bool allowCancel;
        /// <summary>
        /// Invoked by Cancel on the main thread, after the dialog has been deactivated.
        /// </summary>
        public DefaultDelegate cancelListener;

        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// Setting this does not hide the dialog at once; LateUpdate deactivates the object at the
        /// end of the frame, and OnEnable resets it so a reactivated dialog stays visible.
        /// </summary>
        public bool Disabled { set; get; }

        /// <summary>
        /// Static, so entries outlive any one dialog instance, and HideAll and HideBar affect
        /// whatever instance is current.
        /// </summary>
        static volatile List<ProgressParams> progressItems = new List<ProgressParams>();
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy; every static method acts on this reference.
        /// </summary>
        private static ProgressDialogUI dialogInstance;

        public static bool progressDialogVisible
        {
            // True only while an instance exists and is active in the hierarchy, so a dialog
            // hidden through HideDialog still counts as visible.
            get { return dialogInstance != null && dialogInstance.gameObject.activeInHierarchy; }
        }

        private void Awake()
        {
            dialogInstance = this;
        }

        private void OnDestroy()
        {
            dialogInstance = null;
        }

        private void LateUpdate()
        {
            if (Disabled)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pending changes are written by the public setters and consumed, then nulled, by Update,
        /// so each is applied once; a second write before the next frame replaces the first.
        /// </summary>
        private string newTitle;
        private ProgressUpdate updatedProgress;
        private ProgressParams updatedParams;


        private void Update()
        {
            lock (progressItems)
            {
                // Walks backwards because HideBar removes from the same list, which keeps the
                // indices still to visit valid; HideBar's own lock re-enters because C# locks are
                // reentrant on one thread.
                for (int i = progressItems.Count - 1; i >= 0; i--)
                {
                    ProgressParams item = progressItems[i];
                    if (item.hide)
                    {
                        HideBar(item);
                        continue;
                    }
                }
            }

            if (updateSize)
            {
                UpdateSize();
            }

            if (newTitle != null)
            {
                // A new title is written only into the first bar.
                bars[0].title.text = newTitle;
                newTitle = null;
            }

            if (updatedProgress != null)
            {
                if (bars.Count > 0)
                {
                    ProgressBarUI progressBar = bars[0];
                    progressBar.title.text = updatedProgress.title;
                    progressBar.sliderProgressText.text = updatedProgress.sliderText;
                    progressBar.inderterminateProgressText.text = updatedProgress.sliderText;
                    progressBar.slider.value = updatedProgress.progress;
                    progressBar.slider.gameObject.SetActive(!updatedProgress.indeterminate);
                    progressBar.inderterminateProgressIcon.SetActive(updatedProgress.indeterminate);
                    // The indeterminate text follows the icon's active state, so it shows exactly
                    // when the slider is hidden.
                    progressBar.inderterminateProgressText.gameObject.SetActive(
                        progressBar.inderterminateProgressIcon.activeSelf);
                    stopButton.gameObject.SetActive(updatedProgress.allowCancel);
                }

                updatedProgress = null;
            }

            if (updatedParams != null)
            {
                lock (progressItems)
                {
                    // Entries are matched by name. Calling ShowProgressDialog twice finds the
                    // existing "ProgressDialog" entry and replaces it in place, and clearing
                    // updatedParams skips the append below.
                    for (int i = 0; i < progressItems.Count; i++)
                    {
                        ProgressParams pparams = progressItems[i];
                        if (pparams.name == updatedParams.name)
                        {
                            progressItems[i] = updatedParams;
                            updatedParams = null;
                            break;
                        }
                    }

                    // Reached only for a name not yet in the list, which is appended and triggers
                    // a resize.
                    if (updatedParams != null && !updatedParams.hide)
                    {
                        progressItems.Add(updatedParams);
                        updateSize = true;
                    }
                }

                updatedParams = null;
            }

            // Re-sends the escape handler to GInput on every frame while the dialog is active.
            GInput.SendEscapeHandlerToTop(OnEscPressed);
        }

        private void OnEnable()
        {
            Disabled = false;
            // Collects child bars only when the list is empty, so bars gathered or created earlier
            // are not added twice.
            if (bars.Count <= 0)
            {
                GetComponentsInChildren(bars);
            }

            // Paired with the reset in OnDisable, so the flag is true exactly while the dialog is
            // enabled.
            GUIHandler.DisabledUIObjects = true;

            // Subscribing here and unsubscribing in OnDisable keeps repeated show and hide cycles
            // from stacking handlers.
            GInput.OnEscapePressedEvent += OnEscPressed;
        }

        private void OnDisable()
        {
            GUIHandler.DisabledUIObjects = false;
            
            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        /// <summary>
        /// Deactivates bars beyond the entry count but adds at most one new bar per call. For
        /// example, 3 entries and 1 bar leave 2 bars after one call.
        /// </summary>
        private void UpdateSize()
        {
            if (bars.Count > progressItems.Count)
            {
                for (int i = progressItems.Count; i < bars.Count; i++)
                {
                    bars[i].gameObject.SetActive(false);
                }
            }

            if (progressItems.Count > bars.Count)
            {
                GameObject newBar = Instantiate(progressBarPrefab);
                newBar.transform.SetParent(transform, false);
                bars.Add(newBar.GetComponent<ProgressBarUI>());
            }
        }

        /// <summary>
        /// Removing the last entry sets Disabled, so the whole dialog closes in LateUpdate of the
        /// same frame.
        /// </summary>
        private void HideBar(ProgressParams progressParams)
        {
            lock (progressItems)
            {
                progressItems.Remove(progressParams);
                if (progressItems.Count <= 0)
                {
                    Disabled = true;
                }

                updateSize = true;
            }
        }

        public void HideAll()
        {
            lock (progressItems)
            {
                progressItems.Clear();
            }

            Disabled = true;
        }

        /// <summary>
        /// Only stores the entry; Update merges it into the list on the next frame.
        /// </summary>
        public void SetParams(ProgressParams progressParams)
        {
            updatedParams = progressParams;
        }

        public void UpdateProgress(ProgressUpdate update)
        {
            updatedProgress = update;
        }

        public void UpdateTitle(string newTitle)
        {
            this.newTitle = newTitle;
        }

        public void Cancel()
        {
            // Queued through Loom because deactivating a GameObject needs Unity's main thread; the
            // dialog is hidden before the listener runs.
            Loom.QueueOnMainThread(() =>
            {
                gameObject.SetActive(false);
                if (cancelListener != null)
                {
                    cancelListener.Invoke();
                }
            });
        }


        /// <summary>
        /// Shows the dialog with one entry named "ProgressDialog" at progress 0 and no slider text.
        /// Awake already assigns dialogInstance when the prefab is instantiated, and
        /// SetAsLastSibling draws the dialog above its siblings.
        /// </summary>
        public static ProgressDialogUI ShowProgressDialog(string title,
            bool indeterminate = true, bool allowCancel = false)
        {
            ProgressParams progressParams = new ProgressParams("ProgressDialog", 0f, 1f, true);
            ProgressUpdate progressUpdate = new ProgressUpdate(title, null, 0f, indeterminate, allowCancel);

            if (dialogInstance == null)
            {
                GameObject dialogGO = Instantiate(Resources.Load(PREFAB_NAME)) as GameObject;
                dialogInstance = dialogGO.GetComponent<ProgressDialogUI>();
            }
            else
            {
                dialogInstance.gameObject.SetActive(true);
            }

            dialogInstance.SetParams(progressParams);
            dialogInstance.UpdateProgress(progressUpdate);
            dialogInstance.allowCancel = allowCancel;
            dialogInstance.transform.SetAsLastSibling();

            return dialogInstance;
        }

        public static void CloseProgressDialog()
        {
            // The null check runs inside the queued action, so it also covers an instance
            // destroyed before the action executes.
            Loom.QueueOnMainThread(() =>
            {
                if (dialogInstance != null)
                {
                    dialogInstance.gameObject.SetActive(false);
                }
            });
        }

        private static bool OnEscPressed()
        {
            return true;
        }


        /// <summary>
        /// Hides the dialog through its CanvasGroup only, without deactivating it, so Update keeps
        /// applying state and RestoreDialog can bring it back unchanged.
        /// </summary>
        internal static void HideDialog()
        {
            if (dialogInstance != null)
            {
                dialogInstance.canvasGroup.alpha = 0f;
                dialogInstance.canvasGroup.blocksRaycasts = false;
                dialogInstance.canvasGroup.interactable = false;
            }
        }

        internal static void RestoreDialog()
        {
            if (dialogInstance != null)
            {
                dialogInstance.canvasGroup.alpha = 1f;
                dialogInstance.canvasGroup.blocksRaycasts = true;
                dialogInstance.canvasGroup.interactable = true;
            }
        }
    }
}
