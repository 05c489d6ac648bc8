/*
 * Fills one row of player stats with a name, a value, an optional icon and an optional tooltip;
 * any unassigned reference is skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerManagerStatRow : MonoBehaviour
{
    public TMP_Text statName;
    public TMP_Text statValue;
    public Image icon;
    public TouchTooltipTrigger tooltip;

    /// <summary>
    /// The icon and tooltip start hidden and appear only when SetText gets a sprite or SetTooltip
    /// gets non-empty text.
    /// </summary>
    private void Awake()
    {
        if (icon != null)
            icon.gameObject.SetActive(false);

        if (tooltip != null)
            tooltip.gameObject.SetActive(false);
    }

    public void SetIconColor(Color col)
    {
        if (icon != null)
            icon.color = col;
    }

    public void SetTooltip(string tip)
    {
        if (tooltip != null)
        {
            if (string.IsNullOrEmpty(tip))
            {
                tooltip.gameObject.SetActive(false);
            }
            else
            {
                tooltip.gameObject.SetActive(true);
                tooltip.tooltipText = tip;
            }
        }
    }

    public void SetText(string stat, string value, Sprite icon = null)
    {
        if (statName != null)
            statName.text = stat;
        if (statValue != null)
            statValue.text = value;

        if (this.icon != null)
        {
            // The sprite parameter shadows the field, so this.icon is the Image and icon is the
            // new sprite; a null sprite hides the image.
            if (icon != null)
            {
                this.icon.gameObject.SetActive(true);
                this.icon.sprite = icon;
            }
            else
            {
                this.icon.gameObject.SetActive(false);
            }
        }
    }
}
