/*
 * Callback signature that receives the menu GameObject shown before the current one.
 */
using UnityEngine;
public delegate void MenuDelegate(GameObject lastMenu);
