/*
 * Returns a pooled flow-game item to a neutral state before reuse. Alpha goes to full with fading
 * off, the pulse stops and scale returns to one. Click listeners, the item and the legacy TextMesh
 * label are cleared, and then the base reset runs.
 */
using QuateVia.game;
using UnityEngine;

public class FlowTrialObject : TrialObject {
    public override void ResetTrialObject() {
        ItemFadeOut fadeOut = GetComponent<ItemFadeOut>();
        if (fadeOut != null) {
            fadeOut.SetAlpha(1);
            fadeOut.enabled = false;
        }

        gameObject.StopPulseAnimation();

        transform.localScale = Vector3.one;

        gameObject.RemoveEventListeners<MouseClickedEvent>();

        Item = null;
        TextMesh texts = GetComponentInChildren<TextMesh>();
        if (texts != null) {
            texts.GetComponent<Renderer>().enabled = true;
            texts.text = string.Empty;
        }
        base.ResetTrialObject();
    }
}
