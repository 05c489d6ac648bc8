/*
 * Shows a SpriteRenderer sprite for each pointer state, listening for mouse events through the
 * QuateVia.game listener extension. Two sprite sets exist, and the toggled set is used only when
 * the button is checkable and toggled. Each shown sprite resizes an optional BoxCollider2D to the
 * sprite's bounds. A click flips toggled on checkable buttons and sends OnClick to the event's
 * sender; with ExecuteInEditMode, Update also runs in the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using QuateVia.game;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteButton : MonoBehaviour {

	private SpriteRenderer m_spriteRenderer;
    BoxCollider2D m_collider;

	public bool checkable;

	[System.Serializable]
	public class StateSprites {

		public Sprite normal;
		public Sprite highlighted;
		public Sprite selected;

		public enum State { NORMAL, HIGHLIGHTED, SELECTED };

		/// <summary>
		/// Returns null for any other state, and SetSprite ignores null, so a missing sprite leaves
		/// the current one shown.
		/// </summary>
		public Sprite GetSprite(State state) {

			switch (state) {
				case State.NORMAL: return normal;
				case State.HIGHLIGHTED: return highlighted;
				case State.SELECTED: return selected;
				default: return null;
			}
		}
	}

	public StateSprites normalSprites;
	public StateSprites toggledSprites;

	public bool toggled;
	bool old_toggled;

	void Awake() {

		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_collider = GetComponent<BoxCollider2D>();

		// Empty sets stand in for unassigned ones, so GetSprite calls never run on null.
		if (normalSprites == null) {
			normalSprites = new StateSprites();
		}

		if (toggledSprites == null) {
			toggledSprites = new StateSprites();
		}

        this.gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        this.gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
        this.gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
        this.gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        this.gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClicked);

		UpdateSprite(StateSprites.State.NORMAL);
	}

	void Update() {
		// Only reacts to a change of toggled, and swaps in the toggled set's NORMAL sprite only if
		// the normal set's NORMAL sprite is showing.
		if (old_toggled != toggled) {
			old_toggled = toggled;

			if (m_spriteRenderer.sprite == normalSprites.GetSprite(StateSprites.State.NORMAL)) {
				SetSprite(toggledSprites.GetSprite(StateSprites.State.NORMAL));
			}
		}
	}

	Sprite GetSprite() {
		return m_spriteRenderer.sprite;
	}

	void SetSprite(Sprite s) {
		if (s != null) {
			m_spriteRenderer.sprite = s;

			if(m_collider != null)
			{
				// Sprite bounds are in local units, so the collider matches the drawn sprite.
				m_collider.size = s.bounds.size;
			}
		}
	}

	void UpdateSprite(StateSprites.State state) {
		if (checkable && toggled) {
			SetSprite(toggledSprites.GetSprite(state));
		} else {
			SetSprite(normalSprites.GetSprite(state));
		}
	}

    private void HandleMouseClicked(MouseEvent e)
    {
		if (checkable) {
			// Flipped before OnClick is sent, so receivers see the new value.
			toggled = !toggled;
		}

        e.sender.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        // Entering while a press is in progress shows the pressed look, not the hover look.
        if (e.isStartingPress)
        {
            UpdateSprite(StateSprites.State.SELECTED);
        }
        else
        {
            UpdateSprite(StateSprites.State.HIGHLIGHTED);
        }
    }

    private void HandleMouseUp(MouseEvent e)
    {
        UpdateSprite(StateSprites.State.NORMAL);
    }

    private void HandleMouseDown(MouseEvent e)
    {
        UpdateSprite(StateSprites.State.SELECTED);
    }

    private void HandleMouseExit(MouseEvent e)
    {
        UpdateSprite(StateSprites.State.NORMAL);
    }
}
