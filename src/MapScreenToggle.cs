/*
 * On click, switches the game to the map module.
 */
using UnityEngine;

using QuateVia;

public class MapScreenToggle : MonoBehaviour {
    private void OnClick() {
		Game.Instance.ActivateModule (SceneName.NaughtyMap);
	}
}
