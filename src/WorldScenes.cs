/*
 * Asset holding a list of scene names that can be set in the editor.
 */
using UnityEngine;

[CreateAssetMenu]
public class WorldScenes : ScriptableObject {
	public string[] sceneAssets;
}
