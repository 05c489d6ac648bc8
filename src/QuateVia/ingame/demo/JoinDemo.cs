/*
 * Runs a demo trial in which the active trial's non-model items are laid out in a row, shown and
 * sounded one at a time, then tweened into the central model item, which appears with an effect
 * and plays its sound. GenerateTrial builds the items and starts AppearRoutine, either at once or
 * after the trial instruction finishes. The coroutine handle is kept so EndLevel can stop the
 * sequence partway through. When the model's last sound ends, the buttons appear, and ReplayTrial
 * or NextTrial records a result and ends the trial.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using UnityEngine;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;

namespace QuateVia.ingame.demo
{
	public class JoinDemo : BaseTrialGame
	{
		private BaseTrialObject model;
		/// <summary>
		/// Non-model items in trial order; GenerateTrial fills this list and AppearRoutine reads
		/// it.
		/// </summary>
		private List<BaseTrialObject> joinItems;

		[Header("JoinDemo")]
		public GameObject appearEffect;

		public GameObject buttons;

		private Coroutine appearRoutine = null;

		protected override void Start()
		{
			base.Start();
			joinItems = new List<BaseTrialObject>();
			PlayLevelInstructionsAndStartTrial(0.2f);
		}

		protected internal override void EndLevel(float waitTime = 0.5f)
		{
			if (appearRoutine != null)
			{
				ErrorLog.LogInfo("stopping demo!");
				StopCoroutine(appearRoutine);
			}

			base.EndLevel(waitTime);
		}

		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = new GameLevel("JoinDemo");
			level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
			level.AddContentRawData("it ip ap");
			return level;
		}

		protected internal override List<TrialItem> GenerateTrial()
		{
			List<TrialItem> trials = activeTrial.Items;

			joinItems.Clear();
			for (int i = 0; i < trials.Count; i++)
			{
				TrialItem currentItem = trials[i];
				BaseTrialObject trialObject = trialItemFactory.CreateItem(currentItem);

				// Each MODEL item overwrites model, so if there are several, the last one is kept.
				if (currentItem.itemType == ItemType.MODEL)
				{
					model = trialObject;
				}
				else
				{
					joinItems.Add(trialObject);
				}
			}

			int itemCount = joinItems.Count;
			float range = 1.5f;
			// Items are spread evenly over 1.5 logical units centred on zero. With three items,
			// split is 0.75, giving positions -0.75, 0 and 0.75.
			float split = range / (itemCount - 1);
			float currentPos = -range / 2;
			for (int i = 0; i < itemCount; i++)
			{
				GameObject item = joinItems[i].gameObject;
				item.SetLogicalPosition(currentPos, -0.66f);
				currentPos += split;
				// Sprite order -1 and text order 1 keep these items under the model, which uses 3
				// and 4.
				item.GetComponent<SpriteRenderer>().sortingOrder = -1;
				item.GetComponentInChildren<TextMeshPro>().sortingOrder = 1;
			}

			// Text sizes are normalised before the items are hidden. They stay hidden until
			// AppearRoutine shows them.
			ItemTextResizer.NormalizeTextSize(joinItems);

			for (int i = 0; i < itemCount; i++)
			{
				joinItems[i].gameObject.SetActive(false);
			}

			model.GetComponent<SpriteRenderer>().sortingOrder = 3;
			model.transform.position = new Vector3(0, 0, -0.2f);
			model.GetComponentInChildren<TextMeshPro>().enableAutoSizing = true;
			model.GetComponentInChildren<TextMeshPro>().sortingOrder = 4;
			model.ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;

			if (activeTrial.HasInstructions())
			{
				// With instructions, the routine starts only from the instruction's finish
				// callback, so the item sounds don't overlap the instruction audio.
				PlayTrialInstruction(0.2f, delegate (QueuedSound sound) { appearRoutine = StartCoroutine(AppearRoutine()); }, false);
			}
			else
			{
				appearRoutine = StartCoroutine(AppearRoutine());
			}

			return trials;
		}

		private IEnumerator AppearRoutine()
		{
			int count = joinItems.Count;
			float moveTime = 0.6f;
			WaitForSeconds tinyWait = new WaitForSeconds(0.2f);
			WaitForSeconds smallWait = new WaitForSeconds(0.5f);
			WaitForSeconds moveWait = new WaitForSeconds(moveTime);

			yield return smallWait;

			// First pass: each item is shown and its sound played to the end, polling IsPlaying
			// every frame. An item with no sound waits 0.5 s instead. Either way the item is
			// disabled after another 0.5 s.
			for (int i = 0; i < count; i++)
			{
				BaseTrialObject trialObject = joinItems[i];
				trialObject.gameObject.SetActive(true);
				trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

				if (trialObject.Item.HasItemSound)
				{
					trialSoundEngine.QueueSound(trialObject.SoundClip);
					while (trialSoundEngine.IsPlaying()) yield return null;
				}
				else
				{
					yield return smallWait;
				}

				yield return smallWait;
				trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
			}

			yield return smallWait;

			// Second pass: each item tweens halfway toward the model over 0.6 s while its sound
			// plays. Soundless items wait 0.7 s.
			for (int i = 0; i < count; i++)
			{
				BaseTrialObject trialObject = joinItems[i];
				GoKitLite.instance.positionTo(trialObject.transform, moveTime, Vector3.Lerp(trialObject.transform.position, model.transform.position, 0.5f));
				trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

				if (trialObject.Item.HasItemSound)
				{
					trialSoundEngine.QueueSound(trialObject.SoundClip);
					while (trialSoundEngine.IsPlaying()) yield return null;
				}
				else
				{
					yield return smallWait;
					yield return tinyWait;
				}

				trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
			}

			yield return tinyWait;

			// Third pass: all items move together into the model, spin 720 degrees and shrink to a
			// tenth, linearly over moveTime.
			for (int i = 0; i < count; i++)
			{
				BaseTrialObject trialObject = joinItems[i];
				GoKitLite.instance.positionTo(trialObject.transform, moveTime, model.transform.position).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				GoKitLite.instance.rotationTo(trialObject.transform, moveTime, new Vector3(0, 0, 720)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				GoKitLite.instance.scaleTo(trialObject.transform, moveTime, new Vector3(0.1f, 0.1f, 0.1f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			}

			GameObject effect = Instantiate(appearEffect);
			Destroy(effect, 2.0f);
			model.gameObject.SetActive(true);
			// The model grows from 0.1 to full scale over the same 0.6 s in which the items
			// shrink.
			model.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			GoKitLite.instance.scaleTo(model.transform, moveTime, new Vector3(1.0f, 1.0f, 1.0f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			model.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
			trialSoundEngine.QueueSound(model.SoundClip);

			// Waiting moveTime lets the tweens finish before the items are deactivated.
			yield return moveWait;

			for (int i = 0; i < count; i++)
			{
				joinItems[i].ItemState = BaseTrialObject.TrialItemState.DEACTIVATED;
			}

			SoundListener finishedListener = delegate (QueuedSound sound)
			{
				model.ItemState = BaseTrialObject.TrialItemState.DISABLED;
				buttons.SetActive(true);
			};

			// The model sound is queued a second time. Its finish listener disables the model and
			// shows the replay and next buttons.
			trialSoundEngine.QueueSound(model.SoundClip, finishedListener, null, 0.75f);

			yield return null;
		}

		protected override void StartReward()
		{
			// Disabling the component comes before handing control back to the levels map.
			enabled = false;
			GameHandler.Instance.LevelFinished(SceneName.LEVELS_MAP);
		}

		public void ReplayTrial()
		{
			// Replay counts as Wrong, while NextTrial counts as CorrectOnFirst. Both hide the
			// buttons and end the trial.
			trialResult = TrialResult.Wrong;
			buttons.SetActive(false);
			trialBehaviour.EndTrial();
		}

		public void NextTrial()
		{
			trialResult = TrialResult.CorrectOnFirst;
			buttons.SetActive(false);
			trialBehaviour.EndTrial();
		}

		public override void ProcessModuleCheat()
		{
			SkipLevel(false);
		}
	}
}
