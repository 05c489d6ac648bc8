/*
 * Callback signature invoked with the lightmap manager when lighting changes.
 */
using UnityEngine;
public delegate void LightingChangeListener(LightmapManager manager);
