/*
 * Deactivates its object on enable when the running game variant is one it is not marked to show
 * in.
 */
using QuateVia.game;
using UnityEngine;

public class ShowInGGOrEkapeli : MonoBehaviour {

    public bool ShowInEkapeli;
    public bool ShowInGraphoGame;

    void OnEnable() {
        if ((!ShowInEkapeli && GameSettings.isEkapeli)
            || (!ShowInGraphoGame && GameSettings.isGraphoGame)) {
            gameObject.SetActive(false);
        }
    }

}
