/*
 * Hides a chosen object when this object is clicked. It registers a MouseClickedEvent listener on
 * its own GameObject in Start and removes it again in OnDestroy.
 */
using UnityEngine;
using QuateVia.game;

[RequireComponent( typeof(Collider2D) )]
public class DeactivateObjectWhenClicked : MonoBehaviour
{
    public GameObject objectToDeactivate;

    // Use this for initialization
    void Start()
    {
        gameObject.AddEventListener<MouseClickedEvent>(HandleMouseClicked);
    }

    void OnDestroy() {
        gameObject.RemoveEventListener<MouseClickedEvent>(HandleMouseClicked);
    }

    void HandleMouseClicked(MouseEvent e) {
        // An unset or destroyed target is skipped by Unity's object null check.
        if (objectToDeactivate) {
            objectToDeactivate.SetActive(false);
        }
    }
}
