/*
 * Lets the player press on a collider to send an avatar to that spot. One highlight object,
 * created from the first instance's prefab, is shared by all targets. Pressing over a target
 * reparents the highlight there, places it where the pointer's ray hits, and sets it as the
 * avatar's target. Mouse down and up turn its highlighting on and off. The static map remembers
 * each avatar's last target so ApplyTarget can skip repeats.
 */
using System.Collections.Generic;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.avatar
{
	[RequireComponent(typeof(Collider))]
	public class ClickableAvatarTarget : MonoBehaviour
	{
		/// <summary>
		/// Shared by every instance. Only the first Start to find it null instantiates it, so
		/// highlightPrefab on later instances goes unused.
		/// </summary>
		static ClickHighlighter highlightObject = null;

		// A map of avatar -> targetObj for concurrent highlighting
		static Dictionary<AvatarAIPath, ClickableAvatarTarget> activeTargets = new Dictionary<AvatarAIPath, ClickableAvatarTarget>();

		private Camera renderingCamera;

		public AvatarAIPath avatar;

		public ClickHighlighter highlightPrefab;

		void Start()
		{
			List<Camera> renderingCameras = gameObject.RenderingCameras(false);
			renderingCamera = renderingCameras.Count > 0 ? renderingCameras[0] : null;

			gameObject.AddEventListener<MouseEvent>(HandleMouseOver);
			gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
			gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);

			if (highlightObject == null)
			{
				highlightObject = Instantiate(highlightPrefab);
				highlightObject.Highlighting = false;
			}
		}

		public static void ApplyTarget(ClickableAvatarTarget target)
		{
			AvatarAIPath avatar = target.avatar;
			// Returning early avoids reparenting the highlight when the same target is applied
			// again for the same avatar.
			if (activeTargets.ContainsKey(avatar) && activeTargets[avatar] == target)
				return;

			activeTargets[avatar] = target;
			highlightObject.Reparent(target.transform);
			avatar.target = highlightObject.transform;
		}

		void ApplyInputPositionToHighlight(Vector2 screenPosition)
		{
			Vector3 normal = Vector3.up;
			Vector3 localPosition = Vector3.zero;

			// Casts from the first rendering camera and ignores the avatar's own layer, so the
			// avatar's body can't take the hit. On a miss the highlight sits at this object's
			// origin facing down.
			Ray ray = renderingCamera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0));
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, Mathf.Infinity, ~(1 << avatar.gameObject.layer)))
			{
				normal = hit.normal;
				localPosition = transform.InverseTransformPoint(hit.point);
			}

			// Points the highlight into the surface that was hit.
			highlightObject.transform.forward = -normal;
			highlightObject.transform.localPosition = localPosition;
		}

		void HandleMouseOver(MouseEvent e)
		{
			// Acts only while the event reports isPressed, so a plain hover moves nothing.
			if (avatar != null &&
					e.isPressed)
			{
				ApplyTarget(this);
				ApplyInputPositionToHighlight(e.position);
			}
		}

		void HandleMouseDown(MouseDownEvent e) {
			if (avatar != null)
			{
				highlightObject.Highlighting = true;
			}
		}

		void HandleMouseUp(MouseUpEvent e) {
			if (avatar != null)
			{
				highlightObject.Highlighting = false;
			}
		}
	}
}
