/*
 * Callback signature invoked with a worm and its previous and new state.
 */
using UnityEngine;
public delegate void WormStateChangeHandler(Worm w, Worm.WormState oldState, Worm.WormState newState);
