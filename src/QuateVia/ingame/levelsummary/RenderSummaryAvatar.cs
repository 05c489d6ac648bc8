using UnityEngine;
using UnityEngine.Rendering;

namespace QuateVia.ingame.levelsummary {
	/// <summary>
	/// Ambient lighting is global, so it is swapped only for this camera's render and put back
	/// afterwards; other cameras keep the scene's own ambient.
	/// </summary>
	public class RenderSummaryAvatar : MonoBehaviour {
		[SerializeField] private Color avatarAmbient = Color.gray;
		private Color ambientLight;
		private AmbientMode ambientMode;

		void OnPreRender() {
			// Store ambient lighting values
			ambientLight = RenderSettings.ambientLight;
			ambientMode = RenderSettings.ambientMode;
			// Set new ambient lighting values
			RenderSettings.ambientLight = avatarAmbient;
			RenderSettings.ambientMode = AmbientMode.Flat;
		}

		/// <summary>
		/// Must restore both values saved in OnPreRender, or the flat avatar ambient leaks into
		/// every camera that renders later.
		/// </summary>
		void OnPostRender() {
			// Restore old ambient lighting values
			RenderSettings.ambientLight = ambientLight;
			RenderSettings.ambientMode = ambientMode;
		}
	}
}
