using UnityEngine;

/// <summary>
/// This scales to match a space given in relativeTo.size.y.
/// This is originally meant for keeping the screen layout same even
/// if NGUI margins are changed at runtime.
/// </summary>
[RequireComponent(typeof(SpacerBoundsReader))]
public class RelativeSpacer : RelativeScaler
{
	/// <summary>
	/// Scaling is disabled here; the bounds reader sets the spacer's size at runtime.
	/// </summary>
	protected override void OrderedUpdate()
	{
		// Don't do anything, as spacer bounds are set runtime
		// and we have no reason to update.
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		// The yellow box shows the spacer bounds in the editor.
		Bounds b = OwnBounds;
		Gizmos.DrawWireCube(b.center, b.size);
	}
}
