/*
 * Scrolls the main texture offset of a renderer's material by speed each frame and keeps each axis
 * within −1 to 1.
 */
using UnityEngine;

public class ScrollingOffset : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer meshRenderer;

	[SerializeField]
	private Vector2 speed = new Vector2(-0.025f, 0f);

	/// <summary>
	/// Unity calls Reset in the editor when the component is added, filling in the renderer from
	/// the same object.
	/// </summary>
	private void Reset()
	{
		if (meshRenderer == null)
		{
			meshRenderer = GetComponent<MeshRenderer>();
		}
	}
	
	
	private void Update()
	{
		if (meshRenderer != null)
		{
			Vector2 offset = meshRenderer.material.mainTextureOffset;
			offset += speed * Time.deltaTime;
			
			// Wrapping by one whole unit keeps the visible tiling the same, because the texture
			// repeats every unit.
			if (offset.x < -1f)
			{
				offset.x += 1f;
			}
			else if (offset.x > 1f)
			{
				offset.x -= 1f;
			}
			
			if (offset.y < -1f)
			{
				offset.y += 1f;
			}
			else if (offset.y > 1f)
			{
				offset.y -= 1f;
			}
			
			meshRenderer.material.mainTextureOffset = offset;
		}
	}
}
