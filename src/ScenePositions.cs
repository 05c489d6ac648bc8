/*
 * Holds inspector references for avatar and camera placement, props, background and camera, and
 * has no behaviour of its own.
 */
using UnityEngine;

public class ScenePositions : MonoBehaviour {

	[SerializeField]
	public Transform avatarPos;
	public Transform cameraPos;
	public Camera sceneCamera;

	public bool reparentAvatar = false;
	public GameObject extraProps;
	public GameObject backgroundObject;
}
