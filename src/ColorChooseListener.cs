/*
 * Callback signature invoked with the color the user has chosen.
 */
using UnityEngine;
public delegate void ColorChooseListener(Color color);
