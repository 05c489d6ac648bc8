/*
 * Builds a set of color buttons from a list that a subclass supplies, and keeps a highlight on the
 * selected button. Start fills in the player, falling back to PlayerHandler.CurrentPlayer, and
 * builds the buttons. OnEnable rebuilds only after Start has run, and CreateColors rebuilds only
 * when the list count or the player differs from the last build. Each rebuild destroys the old
 * buttons, highlights the one whose prefabID matches the default color, and passes its ColorUnlock
 * to SetColor.
 */
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.customization {
public abstract class BaseColorChooser : MonoBehaviour {
    [HideInInspector]
    public PlayerAvatar avatar;
    public Transform selectionHighlight;
    public GameObject colorChooseButtonPrefab;
    public RectTransform colorsHolder;

    /// <summary>
    /// Number of buttons built last time. Buttons are rebuilt when this count or the player changes.
    /// </summary>
    protected int lastUnlockedColors = 0;

    private Player lastPlayer;

    private bool started = false;

    public abstract List<ColorUnlock> GetColors(Player player);

    public abstract void SetColor(ColorUnlock colorUnlock);

    protected abstract ColorUnlock GetDefaultColor();
    
    public Player playerData { get; set; }
    
    private void Start() {
        if (avatar == null) {
            Debug.LogWarning("No avatar set");
        }

        if (playerData == null) {
            playerData = PlayerHandler.CurrentPlayer;
        }
        started = true;
        CreateColors(GetColors(playerData));
    }
    
    private void OnEnable() {
        if (started) {
            CreateColors(GetColors(playerData));
        }
    }
    
    /// <summary>
    /// Only counts are compared, so a new list of different colors with the same length keeps the
    /// old buttons unless a subclass overrides this.
    /// </summary>
    protected virtual bool NeedToCreateColors(List<ColorUnlock> unlockedColors) {
        return lastUnlockedColors != unlockedColors.Count || lastPlayer != playerData;
    }
    
    private void CreateColors(List<ColorUnlock> unlockedColors) {
        if (!NeedToCreateColors(unlockedColors))
            return;
        
        // Remove old color childs, ex. if player was changed
        SetSelected(null);
        if (colorsHolder.transform.childCount > 0) {
            for (int i = colorsHolder.transform.childCount - 1; i >= 0; i--) {
                Destroy(colorsHolder.transform.GetChild(i).gameObject);
            }
        }

        lastUnlockedColors = unlockedColors.Count;
        lastPlayer = playerData;

        // The list must not be empty, because index 0 throws otherwise. Without an avatar, the
        // first color is the default.
        ColorUnlock defaultColor = unlockedColors[0];
        if (avatar != null) {
            defaultColor = GetDefaultColor();
        }

        Transform current = null;

        for (int i = 0; i < unlockedColors.Count; i++) {
            GameObject obj = GameObject.Instantiate(colorChooseButtonPrefab);
            obj.name = "Color_" + i;
            obj.transform.SetParent(colorsHolder, false);

            Image image = obj.GetComponent<Image>();
            ColorUnlock color = unlockedColors[i];
            ColorSelectionButton selectionButton = obj.GetComponent<ColorSelectionButton>();
            selectionButton.colorUnlock = color;
            image.color = color.color;

            if (defaultColor.prefabID == color.prefabID) {
                current = obj.transform;
            }
            
            var robotClickable = obj.AddOrGetComponent<TestRobotClickable>();
            // For example, with 4 colors each button gets a probability of 0.25.
            robotClickable.ClickProbability = 1.0f / unlockedColors.Count;
        }

        if (current == null) {
            Debug.LogWarning("Could not find current color " + defaultColor.prefabID);
            // Destroy takes effect only at the end of the frame, so the old children still count
            // here. Subtracting the new count from childCount gives the first new button: with 5
            // old and 3 new children, that is index 5.
            current = colorsHolder.GetChild(colorsHolder.childCount - unlockedColors.Count);
        }

        SetSelected(current);
        
        ColorSelectionButton colorButton = current.GetComponent<ColorSelectionButton>();
        if (colorButton != null) {
            SetColor(colorButton.colorUnlock);
        }
    }

    public void SetSelected(Transform t) {
        if (t == null) {
            selectionHighlight.SetParent(transform, false);
            selectionHighlight.gameObject.SetActive(false);
            return;
        }
        
        selectionHighlight.gameObject.SetActive(true);
        selectionHighlight.SetParent(t, false);

        // Toggle components off and on to force visual update
        Graphic g = selectionHighlight.GetComponent<Graphic>();
        g.enabled = false;
        g.enabled = true;
    }
}
}
