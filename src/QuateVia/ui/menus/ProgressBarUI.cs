/*
 * Holds inspector-set references for a progress display: title, slider with progress text, and
 * indeterminate icon with text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.ui.menus
{
    public class ProgressBarUI : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public Slider slider;
        public TextMeshProUGUI sliderProgressText;
        public GameObject inderterminateProgressIcon;
        public TextMeshProUGUI inderterminateProgressText;
    }
}
