using UnityEngine;

/// <summary>
/// Script that holds all information about the trial item in one game object.
/// Handles reseting itself for pooling.
/// </summary>
public class MeshTrialObject : TrialObject {

    public override void ResetTrialObject() {
        // Animation, scale and listeners are cleared first, so a reused object starts out neutral.
        this.gameObject.StopPulseAnimation();
        this.gameObject.transform.localScale = Vector3.one;
        this.gameObject.RemoveEventListeners();

        this.Item = null;

        Transform child = this.transform.Find("Text");
        if (child != null) {
            TextMesh comp = child.GetComponent<TextMesh>();
            Color color = comp.color;
            color.a = 1f;
            comp.color = color;
            comp.text = string.Empty;
        }
        
        // The following have to be lastly since it will hide this game object
        base.ResetTrialObject();
    }
}
