using UnityEngine;

/// <summary>
/// Base for components that fade a GameObject out.
/// </summary>
public abstract class ItemFadeOut : MonoBehaviour
{
	internal abstract void Fade(float time, bool destroy = false, float wait = 0.0f, bool includeChildren = true);
	internal abstract void SetAlpha(float alpha);
}
