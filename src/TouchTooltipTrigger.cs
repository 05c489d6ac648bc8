using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Hover shows and hides the tooltip on desktop; on mobile only a tap shows it, and hiding is left
/// to whatever else calls MenuManager.HideTooltip.
/// </summary>
public class TouchTooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
{
    /// <summary>
    /// The text to be displayed when the tooltip is shown.  If this is unspecified,
    /// no tooltip is shown.
    /// </summary>
    [Multiline]
    public string tooltipText;

    /// <summary>
    /// A rect transform used to determine where the trigger object is on the screen.
    /// If unspecified, the transform attached to this object will be used.
    /// </summary>
    [SerializeField]
    RectTransform targetTransform;

    /// <summary>
    /// Used to specify how the tooltip is positioned on the screen relative to the target.
    /// </summary>
    [SerializeField]
    Tooltip.TooltipAnchor anchor = Tooltip.TooltipAnchor.AboveTargetCenter;

    /// <summary>
    /// An additional offset added to the computed position of the tooltip.
    /// </summary>
    [SerializeField]
    Vector3 tooltipOffset = Vector3.zero;

    void Awake()
    {
        if (targetTransform == null)
        {
            // The cast yields null if this object has no RectTransform, so the tooltip would get a
            // null target.
            targetTransform = transform as RectTransform;
        }
    }

    void OnDisable()
    {
        // Guarding on IsInitialized keeps teardown order from touching MenuManager.Instance after
        // it is gone.
        if (MenuManager.IsInitialized())
        {
            MenuManager.Instance.HideTooltip();
        }
    }

    public void ShowTooltip()
    {
        if (!string.IsNullOrEmpty(this.tooltipText))
        {
            MenuManager.Instance.ShowTooltip(this.tooltipText, targetTransform, anchor, tooltipOffset, true);
        }
    }

    #region Management
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Application.isMobilePlatform)
            ShowTooltip();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Application.isMobilePlatform)
        {
            // A tap while any tooltip is showing does nothing, so a second tap never replaces the
            // current tooltip.
            if (!Tooltip.TooltipActive)
                ShowTooltip();
        }
    }

    /// <summary>
    /// Implementing the down handler makes this object receive the press itself.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        //do nothing, used to trigger panel de-select
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(!Application.isMobilePlatform)
            MenuManager.Instance.HideTooltip();
    }

    #endregion
}
