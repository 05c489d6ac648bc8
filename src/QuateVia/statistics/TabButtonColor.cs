/*
 * Sets a tab button's image to the active or inactive colour from the inspector; both default to
 * white.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class TabButtonColor : MonoBehaviour
    {
        public Color activeColor = Color.white;
        public Color inactiveColor = Color.white;

        public void SetActive(Image button)
        {
            button.color = activeColor;
        }
        public void SetInactive(Image button)
        {
            button.color = inactiveColor;
        }
    }
}
