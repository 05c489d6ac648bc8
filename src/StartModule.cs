/*
 * A button handler that asks the Game singleton to activate the chosen scene.
 */
using QuateVia;
using UnityEngine;


public class StartModule : MonoBehaviour {

	public SceneName sceneToStart;



	public void OnClick()
	{
		Game.Instance.ActivateModule(sceneToStart);
	}
}
