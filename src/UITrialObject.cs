using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Trial object rendered with UI components
/// </summary>
public class UITrialObject : BaseTrialObject
{
    [Header("UITrialObject")]
    
    /// <summary>
    /// The actual item image to use (can be disabled if the item should be rendered without an image)
    /// (should be not null)
    /// </summary>
    public Image itemImage;

    /// <summary>
    /// The background image that is toggled when the object is selected
    /// May be null.
    /// </summary>
    public Image itemBackground;

    /// <summary>
    /// The original background color (transparent)
    /// </summary>
    private Color bgColor;

    /// <summary>
    /// Optional component indicating if the trial object is selectable (ie if it can be clicked by the user)
    /// When it is not set to selectable, the item trial object does nothing when clicked
    /// </summary>
    public Selectable selectable;

    /// <summary>
    /// The object stays active after deactivation; only its interactability is turned off.
    /// </summary>
    [SerializeField, Tooltip("If true, the trial object won't deactivate / hide.")]
    private bool keepGameObjectActive;


    [SerializeField]
    private bool clearImageOnReset = true;
    
    protected virtual void Awake()
    {
        if (text == null)
        {
            text = GetComponentInChildren<TextMeshProUGUI>();
        }
        if (selectable == null)
        {
            selectable = GetComponentInChildren<Selectable>();
        }

        if (itemBackground != null)
        {
            // The starting background color is captured so ResetTrialObject can put it back.
            bgColor = itemBackground.color;
        }
    }

    public override bool TextEnabled
    {
        get { return text != null ? text.gameObject.activeSelf : false; }
        set { if (text != null) text.gameObject.SetActive(value); }
    }

    protected override void Activate()
    {
        gameObject.SetActive(true);
        if (selectable != null)
        {
            selectable.interactable = true;
        }
    }

    protected override void Deactivate()
    {
        if (selectable != null)
        {
            selectable.interactable = false;
        }
        if (!keepGameObjectActive)
        {
            base.Deactivate();
        }
    }

    /// <summary>
    /// Unlike the sprite object, Disable leaves the GameObject's active state unchanged.
    /// </summary>
    protected override void Disable()
    {
        if (selectable != null)
        {
            selectable.interactable = false;
        }
    }

    public override void ResetTrialObject()
    {
        base.ResetTrialObject();

        if (itemBackground != null)
        {
            itemBackground.color = bgColor;
        }
        // Whether the sprite is cleared depends on clearImageOnReset; CreateItem assigns the
        // sprite again in any case.
        if (clearImageOnReset && itemImage != null)
        {
            itemImage.sprite = null;
        }
    }
}
