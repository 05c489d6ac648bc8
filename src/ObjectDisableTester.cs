/*
 * Debug overlay drawn with immediate-mode GUI: a frame-rate readout and a scrollable list of the
 * active scene's root objects and their direct children, each with buttons that toggle it active.
 * Roots are read again on enable and once a second while the list is shown.
 */
using UnityEngine;

public class ObjectDisableTester : MonoBehaviour
{
	private bool ShowTree = true;
	private float scale = 3.0f;

	Vector2 scrollPosition;
	GameObject[] toplevel;

	void OnEnable()
	{
		FindRoots();
	}

	void FindRoots()
	{
		toplevel = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
	}

	void Update()
	{

	}

	float p;
	float fps, timer;
	void OnGUI()
	{
		GUI.Label(new Rect(Screen.width - 70, 0, 70, 50), fps + "");
		timer -= Time.deltaTime;
		if (timer < 0)
		{
			timer = 1;
			// Refreshed once a second from the smoothed frame time; 0.02 s shows 50.
			fps = 1.0f / Time.smoothDeltaTime;
			if (ShowTree)
				FindRoots();
		}

		if (GUI.Button(new Rect(0, 0, 50 * scale, 20 * scale), "Show"))
			ShowTree = !ShowTree;

		if (ShowTree)
		{
			GUI.skin.verticalScrollbarThumb.fixedWidth = Screen.width / 20;
			GUI.skin.verticalScrollbar.fixedWidth = Screen.width / 20;

			// The content height uses p from the previous frame, because p is reset and summed
			// again only after the scroll view begins.
			scrollPosition = GUI.BeginScrollView(new Rect(0, 20 * scale, 300 * scale, Screen.height - 20 * scale), scrollPosition, new Rect(0, 0, 500 * scale, p * scale));



			p = 0;
			foreach (GameObject go in toplevel)
			{
				render(go.transform, 0);
			}
			GUI.EndScrollView();
		}


	}

	private void render(Transform t, int depth)
	{
		if (GUI.Button(new Rect(depth * 15 * scale, p * scale, 15 * scale, 15 * scale), (t.gameObject.activeInHierarchy) ? "X" : " ") ||
			GUI.Button(new Rect((depth * 15 + 15) * scale, p * scale, 200 * scale, 15 * scale), t.name))
		{
			// Flips based on activeInHierarchy, so a child under an inactive parent gets set
			// active yet stays hidden.
			t.gameObject.SetActive(!t.gameObject.activeInHierarchy);
		}
		p += 15;
		// Only depth 0 and depth 1 are drawn.
		if (depth < 1)
		{
			foreach (Transform child in t)
			{
				render(child, depth + 1);
			}
		}

	}
}
