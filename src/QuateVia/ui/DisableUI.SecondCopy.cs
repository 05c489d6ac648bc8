/*
 * Locks a set of canvas groups and selectables by making them non-interactable, and saves each
 * one's previous state so that unlocking restores it. When disableOnPause is set, it follows the
 * game's pause event and stays locked while the game is paused. Saved states are keyed by each
 * object's hash code.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using QuateVia;

namespace QuateVia.ui
{
	public class DisableUI : MonoBehaviour 
	{
		[SerializeField] CanvasGroup[] canvasGroups;
		[SerializeField] Selectable[] selectables;

		public bool disableOnPause;
		Dictionary<int, bool> interactableValues = new Dictionary<int, bool>();

		void Start()
		{
			if(disableOnPause && Game.Instance != null)
				Game.Instance.PauseEvent += PauseListener;
		}

		void OnDestroy()
		{
			if(disableOnPause && !Game.Exited)
				Game.Instance.PauseEvent -= PauseListener;
		}

		void PauseListener(bool value, PauseCause cause)
		{
			SetUIEnabled(!value);
		}

		public bool processing{ get; private set; }

		public void SetUIEnabled(bool value)
		{

			bool wasLocked = processing;
			// processing is true while locked; wasLocked stops a second lock from overwriting the
			// saved states with values that are already false.
			processing = !value;

			if(value)
			{
				foreach(CanvasGroup i in canvasGroups)
				{
					int hash = i.GetHashCode();
					
					// Only objects saved at lock time are restored; any other object keeps its
					// current state.
					if(interactableValues.ContainsKey(hash))
					{
						i.interactable = interactableValues[hash];
					}
				}

				foreach(Selectable i in selectables)
				{
					int hash = i.GetHashCode();

					if(interactableValues.ContainsKey(hash))
					{
						i.interactable = interactableValues[hash];
					}
				}

				interactableValues.Clear();
			}else{
				// Already locked: keep the states saved by the first lock.
				if(wasLocked)
					return;

				interactableValues.Clear();

				foreach(CanvasGroup i in canvasGroups)
				{

					interactableValues[i.GetHashCode()] = i.interactable;
					i.interactable = false;
				}

				foreach(Selectable i in selectables)
				{

					interactableValues[i.GetHashCode()] = i.interactable;
					i.interactable = false;
				}
			}
		}


	}
}
