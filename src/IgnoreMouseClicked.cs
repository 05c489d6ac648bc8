/*
 * Subscribes a handler that does nothing to mouse clicks on its game object at Start, and removes
 * those listeners on destroy.
 */
using QuateVia.game;
using UnityEngine;

public class IgnoreMouseClicked : MonoBehaviour
{
    private void Start()
    {
        gameObject.AddEventListener<MouseClickedEvent>(MouseClicked);
    }

    private void OnDestroy()
    {
        gameObject.RemoveEventListeners<MouseClickedEvent>();
    }

    private void MouseClicked(MouseEvent e)
    {

    }
}
