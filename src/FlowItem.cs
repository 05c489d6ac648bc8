/*
 * Shows one floating, slowly spinning item whose sprite comes from a selected type and one of that
 * type's sprite variants. The factory sets selectedFlowItemIndex and randomizes the type's sprite.
 * Start then applies the normal sprite and gives each item its own random angle, size and spin.
 * Each frame the label colour follows the EventDispatcher's clickable flag. Mouse enter and exit
 * swap between the normal and highlighted sprite while the object reports itself clickable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuateVia.game;
using TMPro;

public class FlowItem : MonoBehaviour
{
    public SpriteRenderer graphicObject;

    [SerializeField]
    private TMP_Text text;

    private EventDispatcher eventDispatcher;

    public FlowItemType[] flowItemTypes;
    public float rotationSpeed;
    public int selectedFlowItemIndex;

    private bool clickable;
    private Color clickableColor;
    [SerializeField]
    private Color disabledTextColor = Color.gray;

    /// <summary>
    /// Returns null when the index is outside flowItemTypes, for example -1 before an index has
    /// been assigned.
    /// </summary>
    public FlowItemType SelectedFlowItemType
    {
        get
        {
            if (selectedFlowItemIndex >= 0 && selectedFlowItemIndex < flowItemTypes.Length)
            {
                return flowItemTypes[selectedFlowItemIndex];
            }
            return null;
        }
    }

    [Serializable]
    public class FlowItemType
    {
        [Serializable]
        public class FlowItemSprite
        {
            public Sprite normal;
            public Sprite highlighted;
        }

        public int selectedSpriteIndex;
        public FlowItemSprite[] sprites;

        public FlowItemSprite SelectedSprite
        {
            get
            {
                if (selectedSpriteIndex >= 0 && selectedSpriteIndex < sprites.Length)
                {
                    return sprites[selectedSpriteIndex];
                }
                return null;
            }
        }

        /// <summary>
        /// Picks a new variant index from RandRange over the sprites array and returns the matching
        /// entry, which is null if that index falls outside the array.
        /// </summary>
        public FlowItemSprite RandomizeSprite()
        {
            selectedSpriteIndex = RandRange.RandInt(0, sprites.Length);
            return SelectedSprite;
        }
    }

    /// <summary>
    /// Reads both selection indices without null checks, so a type and a sprite variant must
    /// already be selected before any call; Start and the factory both call it.
    /// </summary>
    protected internal void UpdateSprite(bool isHighlighted = false)
    {
        FlowItemType.FlowItemSprite sprite = SelectedFlowItemType.SelectedSprite;
        graphicObject.sprite = isHighlighted ? sprite.highlighted : sprite.normal;
    }

    void Update()
    {
        // The colour is rewritten only when the flag changes, not every frame. eventDispatcher is
        // assigned in Start, which Unity runs before the first Update.
        if (eventDispatcher.IsClickable() != clickable)
        {
            clickable = eventDispatcher.IsClickable();
            text.color = clickable ? clickableColor : disabledTextColor;
        }

        if (rotationSpeed != 0)
        {
            // rotationSpeed is in degrees per second; multiplying by Time.deltaTime keeps the spin
            // independent of frame rate.
            graphicObject.transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
        }

    }

    void Start()
    {
        UpdateSprite(false);
        graphicObject.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.value * 360);
        // Scales uniformly to 0.9 to 1.1 times the current x scale, so a scale of 1.0 ends up
        // somewhere between 0.9 and 1.1.
        graphicObject.gameObject.SetScale(graphicObject.transform.localScale.x * RandRange.RandFloat(0.9f, 1.1f));
        // Overwrites any inspector value with a random spin of up to 10 degrees per second in
        // either direction.
        rotationSpeed = RandRange.RandFloat(-10, 10);

        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);

        // The label colour at start-up is kept as the enabled colour, so Update can restore it
        // after showing disabledTextColor.
        clickableColor = text.color;

        eventDispatcher = GetComponent<EventDispatcher>();
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        if (gameObject.IsClickable())
        {
            UpdateSprite(true);
        }
    }

    private void HandleMouseExit(MouseEvent e)
    {
        if (gameObject.IsClickable())
        {
            UpdateSprite(false);
        }
    }

}
