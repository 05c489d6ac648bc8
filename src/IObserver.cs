/*
 * Observer contract: receives a notification naming the sending Unity object.
 */
using UnityEngine;

public interface IObserver{
    void Notify(Object sender);
}
