/*
 * Fades an object's meshes, plus a child TextMesh named Text, to zero alpha. Fade captures the
 * targets and enables the component; Update waits out the delay, then lerps alpha each frame until
 * it disables itself, and OnDisable sets alpha zero, unparents the object and optionally destroys
 * it.
 */
using System;
using System.Linq;
using UnityEngine;

[Obsolete("Use Unity Sprites with items. And if you don't, you probably shouldn't fade them anyway")]
public class MeshItemFadeOut : ItemFadeOut
{
	private static Color[] colors = new Color[4]
	{
		UnityEngine.Color.white,
		UnityEngine.Color.white,
		UnityEngine.Color.white,
		UnityEngine.Color.white
	};

	private float origAlpha;

	private Mesh[] _meshes;

	private float timer;

	private float fadeTime;

	private TextMesh _textMesh;

	private float waitTime;

	private bool destroy;

	internal override void Fade(float time, bool destroy = false, float wait = 0f, bool includeChildren = true)
	{
		// An enabled component means a fade is running, so repeat calls are ignored.
		if (enabled)
		{
			return;
		}
		this.destroy = destroy;
		if (includeChildren)
		{
			_meshes = (from x in GetComponentsInChildren<MeshFilter>()
				select x.mesh).ToArray();
		}
		else
		{
			_meshes = new Mesh[1] { GetComponent<MeshFilter>().mesh };
		}
		origAlpha = 1f;
		Transform transform = base.transform.FindChild("Text");
		if (transform != null)
		{
			_textMesh = transform.GetComponent<TextMesh>();
		}
		waitTime = wait;
		fadeTime = time;
		timer = 0f;
		enabled = true;
	}

	private void Update()
	{
		if (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			return;
		}
		timer += Time.deltaTime;
		if (timer >= fadeTime)
		{
			enabled = false;
			return;
		}
		// E.g. fadeTime 2 and timer 0.5 give Lerp(1, 0, 0.25) = 0.75.
		float alpha = Mathf.Lerp(origAlpha, 0f, timer / fadeTime);
		SetAlpha(alpha);
	}

	internal override void SetAlpha(float alpha)
	{
		byte byteAlpha = (byte)(alpha * 255f);
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i].a = alpha;
		}
		// Four-vertex meshes get the shared white array, which resets their RGB to white; other
		// meshes keep their colors and only have alpha changed, e.g. alpha 0.5 stores byte 127.
		for (int j = 0; j < _meshes.Length; j++)
		{
			if (_meshes[j].vertexCount == colors.Length)
			{
				_meshes[j].colors = colors;
			}
			else
			{
				SetMeshAlpha(_meshes[j], byteAlpha);
			}
		}
		if (_textMesh != null)
		{
			Color color = _textMesh.color;
			color.a = alpha;
			_textMesh.color = color;
		}
	}

	private void SetMeshAlpha(Mesh mesh, byte byteAlpha)
	{
		Color32[] colors = mesh.colors32;
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i].a = byteAlpha;
		}
		mesh.colors32 = colors;
	}

	private void OnDisable()
	{
		SetAlpha(0f);
		base.gameObject.transform.parent = null;
		if (destroy)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
