/*
 * Forwards pointer clicks and pointer presses on this UI element to two UnityEvents, so other
 * objects can react without their own pointer handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ShopScrollPanel : UIBehaviour, IPointerClickHandler, IPointerDownHandler
{
    public UnityEvent pointerClickEvent;
    public UnityEvent pointerDownEvent;

    public void OnPointerClick(PointerEventData eventData)
    {
        pointerClickEvent.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDownEvent.Invoke();
    }
} // ShopScrollPanel
