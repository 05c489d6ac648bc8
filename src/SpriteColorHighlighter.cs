/*
 * Tints one sprite, or a sprite and its child sprites, in response to mouse events. Awake collects
 * the renderers and subscribes enter and exit handlers, plus down and up handlers when
 * pressedColor is visible. Enabling applies baseColor to all renderers. Hovering applies
 * highlightColor, or pressedColor while the mouse is held, and leaving restores baseColor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuateVia.game;

public class SpriteColorHighlighter : ItemHighlighter {
	public bool useChildRenderers;
	/// <summary>
	/// Renderers to ignore while traversing this sprite's child sprite renderers
	/// </summary>
	public string ignoredRenderers;
	public Color baseColor = Color.white;
	public Color highlightColor = Color.white;
	public Color disabledColor = Color.gray;
	/// <summary>
	/// An alpha of zero keeps the press handlers from being subscribed in Awake, and keeps
	/// pressedColor from being used on enter.
	/// </summary>
	public Color pressedColor = new Color(0,0,0,0); // == transparent by default
	
	private List<SpriteRenderer> renderers = new List<SpriteRenderer>();

	private void Awake() {

		var mainRenderer = this.gameObject.GetComponent<SpriteRenderer>();

        if (useChildRenderers){
			
			this.gameObject.GetComponentsInChildren<SpriteRenderer>(renderers);
			if (!string.IsNullOrEmpty(ignoredRenderers)) {
				for (int i = 0; i < renderers.Count; ++i) {
					// Contains is a substring test on one string, so a child is dropped if its
					// name occurs anywhere in ignoredRenderers; i-- keeps the loop from skipping
					// the renderer that shifts into the removed slot.
					if (ignoredRenderers.Contains(renderers[i].gameObject.name)) {
						renderers.RemoveAt(i--);
					}
				}
			}
		} else {
			renderers.Add(mainRenderer);
		}
		

		this.gameObject.AddEventListener<MouseEnterEvent>(this.HandleMouseEnter);
		this.gameObject.AddEventListener<MouseExitEvent>(this.HandleMouseExit);
		if (this.pressedColor.a > 0)
		{
			this.gameObject.AddEventListener<MouseDownEvent>(this.HandleMouseDown);
			this.gameObject.AddEventListener<MouseUpEvent>(this.HandleMouseUp);
		}
		EventDispatcher.RegisterClickableItemComponent(this.gameObject, this);
	}

    private void OnEnable() {
        // A transparent baseColor means the first renderer's current colour becomes the base and
        // is copied to the others.
        if (this.baseColor.a <= 0) {
            this.baseColor = renderers[0].color;
            for (int i = 1; i < renderers.Count; ++i) {
                renderers[i].color = this.baseColor;
            }
        } else {
            for (int i = 0; i < renderers.Count; ++i) {
                renderers[i].color = this.baseColor;
            }
        }
    }
	
    private void OnDisable() {
        if (this.disabledColor.a <= 0) {
            if (renderers[0].color == this.baseColor) {
                for (int i = 0; i < renderers.Count; ++i) {
                    renderers[i].color = this.disabledColor;
                }
            }
        }
    }

    public void SetSpriteColors(Color color)
	{
		for(int i=0; i<renderers.Count; ++i)
			renderers[i].color = color;
	}
	
	private void HandleMouseEnter(MouseEvent e) {
		if(this.enabled) {
			if(pressedColor.a > 0 && e.isPressed)
				SetSpriteColors(pressedColor);
			else
				SetSpriteColors(highlightColor);
		}
	}
	
	private void HandleMouseExit(MouseEvent e) {
		if(this.enabled)
			SetSpriteColors(baseColor);
	}

	private void HandleMouseDown(MouseEvent e) {
		if(this.enabled)
			SetSpriteColors(pressedColor);
	}
	
	private void HandleMouseUp(MouseEvent e) {
		if(this.enabled)
			SetSpriteColors(highlightColor);
	}

}
