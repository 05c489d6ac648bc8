/*
 * Lets the player pick a screen resolution, full-screen mode and quality level, applying them with
 * a timed confirmation that reverts on timeout. OnShowMenu records the current screen and quality
 * as the revert target, rebuilds one toggle row per entry in Screen.resolutions sorted largest
 * first, and turns on the row matching the current size. Row toggles write selectedWidth and
 * selectedHeight, which ApplySettings applies before opening the confirmation dialog and starting
 * a ten-second countdown that LateUpdate runs down. AcceptResolution, RevertResolution or hiding
 * the menu ends the countdown. On mobile the resolution panel is hidden, so only quality is
 * applied.
 */
using System;
using System.Collections.Generic;
using QuateVia.files;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;

namespace QuateVia.ui.menus
{
    public class ResolutionMenu : BaseMenu
    {
        public GameObject resolutionPanel;
        public RectTransform resolutionContents;
        public GameObject resolutionLinePrefab;

        public Slider qualitySlider;
        public Toggle fullScreenToggle;
        public Toggle optimalResolutionToggle;

        public Scrollbar resolutionScrollbar;
        public TextMeshProUGUI helpText;

        public GameObject confirmDialog;

        public Color selectedResolutionColor = Color.white;

        /// <summary>
        /// Sorted resolutions; index i matches child i of resolutionContents, which
        /// SelectResolution relies on.
        /// </summary>
        private List<Resolution> resolutionList = new List<Resolution>();

        private ToggleGroup toggleGroup;

        /// <summary>
        /// Size of the last row toggled on; ApplySettings passes it to Screen.SetResolution.
        /// </summary>
        private int selectedWidth;
        private int selectedHeight;

        /// <summary>
        /// Screen state captured in OnShowMenu and restored by RevertResolution.
        /// </summary>
        private int previousWidth;
        private int previousHeight;
        private bool previousFullScreen;

        private int previousQualityLevel;

        /// <summary>
        /// Seconds left before an unconfirmed resolution is reverted; -1 when no confirmation is
        /// pending, and any value not above zero counts as idle.
        /// </summary>
        private float revertTimer;

        /// <summary>
        /// Set once the rows are built, so that LateUpdate moves the scrollbar a single time and
        /// then clears it.
        /// </summary>
        private bool focusSelected;

        private void Awake()
        {
            // Hiding the resolution panel makes OnShowMenu return before building rows and lets
            // ApplySettings skip the resolution change and the dialog; the menu shrinks to 80%
            // width and 70% height.
            if (Game.IsMobile)
            {
                resolutionPanel.SetActive(false);
                Vector2 currentSizeDelta = GetComponent<RectTransform>().sizeDelta;
                GetComponent<RectTransform>().sizeDelta = new Vector2(currentSizeDelta.x * .8f, currentSizeDelta.y * .7f);
                helpText.SetText(Language.Get("graphicsSettings_HelpTextQuality"));
            }
            else
            {
                helpText.SetText(Language.Get("graphicsSettings_HelpTextResolution") + "\n\n" + Language.Get("graphicsSettings_HelpTextQuality"));
            }

            // Hidden here, but its value is still loaded in OnShowMenu and saved in ApplySettings.
            optimalResolutionToggle.gameObject.SetActive(false);
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            // DestroyImmediate removes old rows at once; a deferred Destroy would leave them as
            // children until the end of the frame and shift the indices SelectResolution uses.
            for (int i = resolutionContents.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(resolutionContents.GetChild(i).gameObject);
            }

            resolutionList.Clear();

            // Clears any countdown left over from an earlier showing.
            revertTimer = -1;

            selectedWidth = Screen.width;
            selectedHeight = Screen.height;

            previousWidth = selectedWidth;
            previousHeight = selectedHeight;
            previousFullScreen = Screen.fullScreen;


            optimalResolutionToggle.isOn = LocalSettingsManager.Instance.UseOptimalResolution;

            qualitySlider.minValue = 0;
            // The slider spans the quality level indices, e.g. six named levels give 0 to 5.
            qualitySlider.maxValue = QualitySettings.names.Length - 1;
            qualitySlider.value = QualitySettings.GetQualityLevel();
            previousQualityLevel = (int) qualitySlider.value;

            // Mobile stops here: quality is set up but no rows are built.
            if (!resolutionPanel.activeSelf)
                return;

            fullScreenToggle.isOn = Screen.fullScreen;

            toggleGroup = resolutionContents.GetComponent<ToggleGroup>();

            foreach (var resolution in Screen.resolutions)
            {
                resolutionList.Add(resolution);
            }

            // Sorts by width, then height, both descending: 1280x720, 1920x1080, 1920x1200 becomes
            // 1920x1200, 1920x1080, 1280x720. A size listed at several refresh rates gives several
            // rows with the same text.
            resolutionList.Sort(delegate(Resolution r1, Resolution r2)
            {
                if (r1.width == r2.width)
                {
                    return r2.height - r1.height;
                }

                return r2.width - r1.width;
            });

            PopulateResolutions();
        }

        internal override void OnHideMenu()
        {
            base.OnHideMenu();
            
            // An open dialog means the new resolution was never confirmed, so leaving the menu
            // restores the previous one.
            if (confirmDialog.activeSelf)
            {
                RevertResolution();
            }
        }

        public void ApplySettings()
        {
            int qualityLevel = (int) qualitySlider.value;
            
            Debug.Log("Switching resolution to " + selectedWidth + " x " + selectedHeight +
                       (fullScreenToggle.isOn ? " fullscreen." : " windowed.") +
                       "\nSetting quality level to " + qualityLevel + ": " + QualitySettings.names[qualityLevel]);

            if (resolutionPanel.activeSelf)
            {
                // The change takes effect at once; the dialog and a 10-second revertTimer let the
                // player keep it, while the CanvasGroup blocks the rest of the menu.
                Screen.SetResolution(selectedWidth, selectedHeight, fullScreenToggle.isOn);

                GetComponent<CanvasGroup>().interactable = false;
                confirmDialog.SetActive(true);
                revertTimer = 10;
            }
            
            // Quality is applied without waiting for confirmation, but RevertResolution restores
            // previousQualityLevel as well.
            QualitySettings.SetQualityLevel(qualityLevel, true);

            LocalSettingsManager.Instance.UseOptimalResolution = optimalResolutionToggle.isOn;
            bool vSyncEnabled = LocalSettingsManager.Instance.VSyncEnabled;
            // vSyncCount 1 waits for every vertical blank; 0 turns it off.
            QualitySettings.vSyncCount = (vSyncEnabled ? 1 : 0);
            
            // The menu closes here only when no confirmation is pending, which is always the case
            // on mobile; otherwise AcceptResolution closes it.
            if (!confirmDialog.activeSelf)
            {
                MenuManager.Instance.BackToPreviousMenu();
            }
        }

        public void RevertResolution()
        {
            Debug.Log("Reverting resolution to " + previousWidth + " x " + previousHeight +
                       (previousFullScreen ? " fullscreen.." : " windowed.."));

            confirmDialog.SetActive(false);
            GetComponent<CanvasGroup>().interactable = true;

            Screen.SetResolution(previousWidth, previousHeight, previousFullScreen);
            QualitySettings.SetQualityLevel(previousQualityLevel, true);
            // Turns the old row back on so selectedWidth and selectedHeight match the restored
            // size; does nothing if no row has that size.
            SelectResolution(previousWidth, previousHeight);

            qualitySlider.value = (float) previousQualityLevel;
            fullScreenToggle.isOn = previousFullScreen;

            CancelRevert();
        }

        public void AcceptResolution()
        {
            confirmDialog.SetActive(false);
            GetComponent<CanvasGroup>().interactable = true;

            MenuManager.Instance.BackToPreviousMenu();

            CancelRevert();
        }

        /// <summary>
        /// Enter, keypad Enter or Space accepts while a countdown runs, and otherwise applies the
        /// settings.
        /// </summary>
        void LateUpdate()
        {
            if (focusSelected)
            {
                resolutionScrollbar.value = 1;
                focusSelected = false;
            }

            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return) ||
                Input.GetKeyDown(KeyCode.Space))
            {
                if (revertTimer > 0)
                {
                    AcceptResolution();
                }
                else
                {
                    ApplySettings();
                }
            }

            if (revertTimer > 0)
            {
                // Unscaled time keeps the countdown running even when Time.timeScale is zero.
                revertTimer -= Time.unscaledDeltaTime;
                // Ten seconds without input reach this point and restore the previous size, mode
                // and quality.
                if (revertTimer <= 0)
                {
                    RevertResolution();
                }
            }
        }

        private void CancelRevert()
        {
            revertTimer = -1f;
        }

        private void PopulateResolutions()
        {
            for (var i = 0; i < resolutionList.Count; i++)
            {
                Resolution resolution = resolutionList[i];
                CreateResolution(resolution.width, resolution.height);
            }

            // Rows are built with every toggle off, then the one matching the current screen size
            // is turned on.
            SelectResolution(Screen.width, Screen.height);
            focusSelected = true;
        }

        private void SelectResolution(int width, int height)
        {
            // Finds the first list entry with this size and turns on the child at the same index;
            // the toggle group switches the others off.
            for (var i = 0; i < resolutionList.Count; i++)
            {
                Resolution resolution = resolutionList[i];
                if (resolution.width == width && resolution.height == height)
                {
                    resolutionContents.GetChild(i).GetComponent<Toggle>().isOn = true;
                    break;
                }
            }
        }

        private void CreateResolution(int width, int height)
        {
            GameObject resObj = Instantiate(resolutionLinePrefab);

            string resText = String.Format("{0} x {1} <alpha=#66>({2})", width, height,
                GetNiceAspectRatioString(width, height));

            resObj.GetComponentInChildren<TextMeshProUGUI>().text = resText;

            Toggle toggle = resObj.GetComponent<Toggle>();
            // The listener captures this row's size: turning on tints the row and stores the size,
            // and turning off, e.g. by the group, makes it transparent.
            toggle.onValueChanged.AddListener(delegate(bool value)
            {
                if (value)
                {
                    resObj.GetComponent<Image>().color = selectedResolutionColor;
                    selectedWidth = width;
                    selectedHeight = height;
                }
                else
                {
                    resObj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                }
            });

            toggle.group = toggleGroup;
            toggle.isOn = false;

            // Passing false keeps the prefab's local layout values. Rows are appended in list
            // order, which keeps child index equal to list index.
            resObj.transform.SetParent(resolutionContents, false);
        }

        private static string GetNiceAspectRatioString(int width, int height)
        {
            // Rounds to two decimals because Mathf.Approximately allows only a tiny tolerance:
            // 1920/1080 = 1.777... becomes 1.78 and reads 16:9, and 1024/768 becomes 1.33 and
            // reads 4:3.
            float aspectRatio = (float) Math.Round((double) width / height, 2);

            if (Mathf.Approximately(aspectRatio, 1f))
            {
                return "1:1";
            }
            else if (Mathf.Approximately(aspectRatio, 1.2f))
            {
                return "6:5";
            }
            else if (Mathf.Approximately(aspectRatio, 1.25f))
            {
                return "5:4";
            }
            else if (Mathf.Approximately(aspectRatio, 1.33f))
            {
                return "4:3";
            }
            else if (Mathf.Approximately(aspectRatio, 1.5f))
            {
                return "3:2";
            }
            else if(Mathf.Approximately(aspectRatio, 1.6f))
            {
                return "16:10";
            }
            else if(Mathf.Approximately(aspectRatio, 1.67f) || Mathf.Approximately(aspectRatio, 1.66f))
            {
                return "5:3";
            }
            else if(Mathf.Approximately(aspectRatio, 1.77f) || Mathf.Approximately(aspectRatio, 1.78f))
            {
                return "16:9";
            }
            else if(Mathf.Approximately(aspectRatio, 2.33f))
            {
                return "21:9";
            }

            // Unlisted ratios print the rounded value, e.g. 2560x1080 gives 2.37.
            return aspectRatio.ToString("0.00");
        }
    }
}
