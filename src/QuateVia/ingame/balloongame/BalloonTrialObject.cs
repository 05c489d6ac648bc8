/*
 * Gives trial objects a Balloon component and a balloon-specific reset that restores the name,
 * colour, state and text.
 */
using UnityEngine;

namespace QuateVia.ingame.balloongame
{
	public class BalloonTrialObject : TrialObject
	{
		[SerializeField] private Balloon m_balloon;

		/// <summary>
		/// Fetches the Balloon component lazily when the serialized field is unset, then caches it.
		/// </summary>
		public Balloon Balloon {
			get {
				if (m_balloon == null)
					m_balloon = GetComponent<Balloon>();
				return m_balloon;
			}
		}

		public override void ResetTrialObject()
		{
			Item = null;
			name = "Balloon";
			// baseColor is restored first so that later highlight resets return to the original
			// colour.
			Balloon.hilighter.baseColor = Balloon.OriginalColor;
			Balloon.hilighter.SetSpriteColors(Balloon.hilighter.baseColor);
			ItemState = TrialItemState.DISABLED;
			TextEnabled = false;
		}
	}
}
