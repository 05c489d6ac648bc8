using UnityEngine;
using QuateVia;
using QuateVia.game;

/// <summary>
/// This component will toggle between a base sprite for a given object and a highlight sprite
/// </summary>
[DisallowMultipleComponent]
public class SpriteItemHighlighter : ItemHighlighter
{

    /// <summary>
    /// Indicates if the object must change to the "disabled" sprite when disabled even if it is not in the "base" mode.
    /// By default, an item button is keeping a reference to the last sprite it had and will only change to the "disabled"
    /// sprite is it is in the "base" or "up" state. Not applicable if disabledSprite is null.
    /// </summary>
    public bool alwaysChangeToDisabled;

    /// <summary>
    /// The base sprite for the object
    /// </summary>
    public Sprite baseSprite;

    /// <summary>
    /// The sprite to use when the mouse cursor is over the object
    /// </summary>
    public Sprite highlightSprite;

    public Sprite pressedSprite;

    public Sprite disabledSprite;

    /// <summary>
    /// Taken from the same GameObject in Awake; the code assumes a SpriteRenderer is present.
    /// </summary>
    private SpriteRenderer _spriteRenderer;

    private bool _monitorMouseEvents = true;

    public bool MonitorMouseEvents
    {
        get { return _monitorMouseEvents; }
        set
        {
            _monitorMouseEvents = value;
            if (!value)
            {
                // When mouse monitoring is turned off, the sprite goes back to base, or to
                // disabled if the component is disabled and a disabled sprite is assigned.
                _spriteRenderer.sprite = (enabled || disabledSprite == null) ? baseSprite : disabledSprite;
            }
        }
    }

    void Awake()
    {
        // Base and highlight sprites are required. Pressed and disabled sprites are optional.
        if (baseSprite == null)
        {
            throw new System.Exception("No base sprite for SpriteItemHighlighter of GameObject " + gameObject.name);
        }

        if (highlightSprite == null)
        {
            throw new System.Exception("No highlight sprite for SpriteItemHighlighter of GameObject " + gameObject.name);
        }

        _spriteRenderer = gameObject.GetComponent<SpriteRenderer>();

        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);

        // Down and up handlers are only registered when a pressed sprite exists.
        if (pressedSprite != null)
        {
            gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
            gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        }

        EventDispatcher.RegisterClickableItemComponent(gameObject, this);
    }

    void OnEnable()
    {
        _spriteRenderer.sprite = baseSprite;
    }

    void OnDisable()
    {
        if (disabledSprite != null)
        {
            // Unless alwaysChangeToDisabled is set, the disabled sprite only replaces the base
            // sprite, so a highlighted or pressed look is left as it is.
            if (alwaysChangeToDisabled || _spriteRenderer.sprite == baseSprite)
            {
                _spriteRenderer.sprite = disabledSprite;
            }
        }
    }

    void HandleMouseEnter(MouseEvent e)
    {
        if (enabled && MonitorMouseEvents)
        {
            // Entering with the button held shows the pressed sprite immediately.
            if (pressedSprite != null && e.isPressed)
            {
                _spriteRenderer.sprite = pressedSprite;
            }
            else
            {
                _spriteRenderer.sprite = highlightSprite;
            }
        }
    }

    void HandleMouseExit(MouseEvent e)
    {
        if (enabled && MonitorMouseEvents)
        {
            _spriteRenderer.sprite = baseSprite;
        }
    }

    void HandleMouseDown(MouseEvent e)
    {
        if (enabled && MonitorMouseEvents && pressedSprite != null)
        {
            _spriteRenderer.sprite = pressedSprite;
        }
    }

    void HandleMouseUp(MouseEvent e)
    {
        // Only a pressed look turns back into highlight, so a release after leaving the object
        // keeps the base sprite.
        if (enabled && MonitorMouseEvents && _spriteRenderer.sprite == pressedSprite)
        {
            _spriteRenderer.sprite = highlightSprite;
        }
    }
}
