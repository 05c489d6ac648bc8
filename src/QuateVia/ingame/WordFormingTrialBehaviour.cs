/*
 * Plays the closing animation of a word-forming trial. The end routine hides the choice icons and
 * hides the answer slots. If the answer was judged, it also freezes the placed letters, restyles
 * them and slides them into a centred row at the slots' height. It then waits for trial sound and,
 * only for a first-try correct answer with an instruction, builds a row of letter copies that
 * alternately highlights with spoken instruction and item sound. MoveLetters serves both rows, and
 * the shared running flag stops its movement loop once the end routine finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using QuateVia.adaptation;
using QuateVia.sound;
using System.Linq;
using QuateVia.game;

namespace QuateVia.ingame
{
	public class WordFormingTrialBehaviour : BaseTrialBehaviour
	{
		public Sprite whiteBackSprite;

		/// <summary>
		/// Static, so one instance is shared by every behaviour; it gives a 1.5 s pause only when
		/// the game has no correct instruction.
		/// </summary>
		private static WaitForSeconds waitFor = new WaitForSeconds(1.5f);
		
		/// <summary>
		/// Set for the length of PlayTrialEndAnimationRoutine; MoveLetters keeps moving only while
		/// it is true, so clearing it at the end cuts any movement still running.
		/// </summary>
		private bool running = false;

		protected override IEnumerator PlayTrialEndAnimationRoutine()
		{
			BaseWritingGame game = (BaseWritingGame)baseModule;

			running = true;

			//hide icons
			for (int i = 0; i < game.choiceObjects.Count; i++)
			{
				BaseTrialObject obj = game.choiceObjects[i];
				obj.gameObject.SetActive(false);
			}

			//wait a bit, then move the letters to the right positions
			List<GameObject> answerObjects = new List<GameObject>();

			//for scaling the bottom copies
			float answerY = 0f;

			// Only letters from a judged answer are frozen, restyled and lined up. Otherwise
			// answerObjects stays empty and no move or instruction follows.
			if (feedback.correct != default(TrialCorrectFeedback))
			{
				for (int i = 0; i < game.answer.Count; i++)
				{
					WordFormingItem key = game.answer[i ];
					// Empty answer positions are skipped, so the row can hold fewer letters than
					// game.answer.
					if (key == null)
					{
						continue;
					}

					// Disabling the collider stops further interaction, and the high drag damps
					// any leftover physics motion while the letters are moved by hand.
					key.GetComponent<Collider2D>().enabled = false;
					key.GetComponent<Rigidbody2D>().drag = 100;

					key.BackSprite = whiteBackSprite;

					answerObjects.Add(key.gameObject);

				}
			}

			for (int i = 0; i < game.answerSlots.Count; i++)
			{
				var slot = game.answerSlots[i];
				// Each pass overwrites answerY, so the last slot's y becomes the row's target
				// height.
				answerY = slot.transform.position.y;
				slot.SetActive(false);
			}

			if (answerObjects.Count > 0)
				StartCoroutine(MoveLetters(answerObjects, answerY));

			if (game.correctInstruction == null)
				yield return waitFor;

			// Polled every frame until the trial sound engine is idle, so the instruction never
			// overlaps earlier feedback audio.
			while (game.trialSoundEngine.IsPlaying())
			{
				yield return null;
			}

			if (answerObjects.Count > 0 && game.Instruction != null && game.trialResult == TrialResult.CorrectOnFirst)
			{
				yield return StartCoroutine(CreateInstruction(game.Instruction, game, answerObjects));
			}

			(baseModule.trialItemFactory as ItemFactory).ResetActiveTrialItems();

			// Runs after the item reset so the icon holder and the slot list are discarded only
			// once all sequences are over.
			Destroy(game.iconHolder);
			game.answerSlots.Clear();
			running = false;
		}

		private IEnumerator MoveLetters(IList<GameObject> answer, float targetY)
		{
			// The row is centred on x = 0. For three letters each 0.1 wide, every width plus 0.02
			// spacing is 0.12, giving a total of 0.36. The anchors then become -0.12, 0 and 0.12.
			float middleX = 0;
			float totalWidth = 0f;
			float space = 0.02f;

			for (int i = 0; i < answer.Count; i++)
			{
				var k = answer[i ];
				TextMeshPro t = k.GetComponentInChildren<TextMeshPro>(true);
				var w = (t.bounds.size.x * t.transform.lossyScale.x) + space;
				totalWidth += w;
			}

			float x = 0;
			for (int i = 0; i < answer.Count; i++)
			{
				var k = answer[i ];
				TextMeshPro t = k.GetComponentInChildren<TextMeshPro>(true);
				var w = (t.bounds.size.x * t.transform.lossyScale.x) + space;

				SpringJoint2D joint = k.GetComponent<SpringJoint2D>();
				joint.frequency = 20;
				// The joint is used only to store the target position and is disabled right after;
				// the loop below reads connectedAnchor back and moves the transform itself.
				joint.connectedAnchor = new Vector2(middleX - (totalWidth * 0.5f) + x + (w * 0.5f), targetY);
				joint.enabled = false;
				x += w;
			}

			float time = Time.time;

			//I really am too lazy to play with unity's physics to stabilize the movement on the joint.
			while (Time.time - time < 3f && running)
			{
				// For up to 3 seconds, each frame first steps a tiny fixed distance and then
				// covers 10 × deltaTime of the remaining gap, so each letter eases in and also
				// keeps creeping when it is close.
				for (int i = 0; i < answer.Count; i++)
				{
					var k = answer[i ];
					SpringJoint2D joint = k.GetComponent<SpringJoint2D>();
					Vector3 pos = new Vector3(joint.connectedAnchor.x, joint.connectedAnchor.y, k.transform.localPosition.z);

					var t = Time.deltaTime;

					k.transform.localPosition = Vector3.MoveTowards(k.transform.localPosition, pos, t * 0.025f);

					k.transform.localPosition = Vector3.Lerp(k.transform.localPosition, pos, t * 10f);
				}

				yield return null;
			}
		}

		public override BaseTrialObject GetTargetAnswerObject(bool target = true)
		{
			return ((BaseWritingGame)baseModule).GetTargetAnswerObject(target);
		}

		public override WispTarget GetWispTarget()
		{
			// Returns null when the game has no target answer object.
			BaseTrialObject answerObj = GetTargetAnswerObject();
			if (answerObj != null)
			{
				return answerObj.GetComponentInChildren<WispTarget>();
			}
			return null;
		}

		IEnumerator CreateInstruction(TrialItem trialItem, BaseWritingGame game, List<GameObject> answerObjects)
		{
			string text = trialItem.PlainText;
			int slotCount = text.Length;

			int slotCountWithIcon = slotCount;
			Sprite trialIcon = null;
			if (!string.IsNullOrEmpty(trialItem.Image))
			{
				trialIcon = ResourceList.Instance.GetSprite(trialItem.Image);
			}
			if (trialIcon != null)
			{
				slotCountWithIcon++;
			}
			
			// The usable width is 1.6 minus 0.02 gaps, and the slot width is capped at 0.25. With
			// four letters plus an icon, totalSpace is 1.52, 1.52 / 5 = 0.304 caps to 0.25, and
			// startX = -(1.25 + 0.08) / 2 + 0.125 = -0.54.
			float totalSpace = 1.6f - ((slotCountWithIcon - 1) * 0.02f);
			float slotWidth = Math.Min(totalSpace / slotCountWithIcon, 0.25f);
			float startX = (((slotWidth * slotCountWithIcon) + 0.02f * (slotCountWithIcon - 1)) * -0.5f) + (slotWidth * 0.5f);

			float x = startX;
			Vector3? scaleVec = null;

			GameObject instructionsHolder = new GameObject("instruction");
			instructionsHolder.SetLogicalPosition(0, 0f);

			int letterIndex = 0;
			List<GameObject> objects = new List<GameObject>();
			var y = 0.1f;
			var realY = 0f;

			for (int i = 0; i < slotCountWithIcon; i++)
			{
				bool first = i == 0;
				bool icon = first && trialIcon != null;
				
				// Each slot is a clone of the first answer item, so that item must exist and must
				// carry a child at index 0 and a SpriteRenderer.
				GameObject slot = game.answer[0].gameObject;
				slot = GameObject.Instantiate(slot);
				slot.transform.parent = instructionsHolder.transform;
				slot.transform.localScale = Vector3.one;

				float newScale = slotWidth / slot.GetLogicalWidth();

				// The scale from the first clone is reused for all slots, keeping every copy the
				// same size.
				if (scaleVec == null)
				{
					scaleVec = new Vector3(newScale, newScale, newScale);
				}

				slot.transform.localScale = scaleVec.Value;
				slot.SetLogicalPosition(x, y);
				realY = slot.transform.position.y;

				GameObject letter = slot.transform.GetChild(0).gameObject;

				// The icon slot swaps its letter for a sprite and is left out of objects, so it is
				// neither moved nor highlighted.
				if (icon)
				{
					Destroy(letter);

					GameObject obj = new GameObject("icon");
					SpriteRenderer rend = obj.AddComponent<SpriteRenderer>();

					rend.sprite = trialIcon;
					obj.transform.SetParent(slot.transform);
					obj.transform.localScale = new Vector3(newScale, newScale, newScale);
					obj.transform.localPosition = new Vector3(0, 0f, 0);

					obj.layer = slot.layer;
					rend.sortingLayerID = slot.GetComponent<SpriteRenderer>().sortingLayerID;
					rend.sortingOrder = 4;
				}
				else
				{
					TextMeshPro text_field = letter.GetComponent<TextMeshPro>();
					// letterIndex runs apart from i because the icon, when present, takes slot 0
					// without using a character.
					text_field.text = text[letterIndex].ToString();
					objects.Add(slot);

					letterIndex++;
				}
				x += slotWidth + 0.02f;
			}

			yield return null;

			StartCoroutine(MoveLetters(objects, realY));
			float extraWait = 0;
			// When the item has sound, it is played once before the sequence starts, and every
			// later pause grows by 0.75 s.
			if (trialItem.HasItemSound)
			{
				extraWait = 0.75f;
				bool wait = true;
				game.trialSoundEngine.LoadAndQueueSounds(trialItem.ItemSounds, delegate (QueuedSound sound)
					{
						wait = false;
					}, null);

				while (wait)
				{
					yield return null;
				}
			}

			// Each round then starts a sound, highlights the group that matches it, and clears the
			// highlight when that sound's callback fires. The order is instruction with the placed
			// letters, item sound with the copies, and then both again.
			yield return new WaitForSeconds(1f);

			{
				bool wait = true;
				HighlightObjects(answerObjects, true);
				game.PlayTrialInstruction(0, delegate (QueuedSound sound)
					{
						wait = false;
						HighlightObjects(answerObjects, false);
					});

				while (wait)
				{
					yield return null;
				}
			}


			yield return new WaitForSeconds(0.5f + extraWait);

			{
				bool wait = true;
				HighlightObjects(objects, true);
				trialItem.InitItemSound(true);
				game.trialSoundEngine.LoadAndQueueSounds(trialItem.ItemSounds, delegate (QueuedSound sound)
					{
						wait = false;
						HighlightObjects(objects, false);
					});
				while (wait)
				{
					yield return null;
				}
			}

			yield return new WaitForSeconds(0.5f + extraWait);

			{
				bool wait = true;
				HighlightObjects(answerObjects, true);
				game.PlayTrialInstruction(0, delegate (QueuedSound sound)
					{
						wait = false;
						HighlightObjects(answerObjects, false);
					});

				while (wait)
				{
					yield return null;
				}
			}

			yield return new WaitForSeconds(0.5f + extraWait);

			{
				bool wait = true;
				HighlightObjects(objects, true);
				game.trialSoundEngine.LoadAndQueueSounds(trialItem.ItemSounds, delegate (QueuedSound sound)
					{
						wait = false;
						HighlightObjects(objects, false);
					});

				while (wait)
				{
					yield return null;
				}
			}

			// The copies stay on screen for a final pause before the whole holder is destroyed.
			yield return new WaitForSeconds(2f + extraWait);

			Destroy(instructionsHolder);
		}

		/// <summary>
		/// Switches between a pale yellow tint and plain white; each object must have a
		/// SpriteRenderer.
		/// </summary>
		void HighlightObjects(List<GameObject> objects, bool highlight)
		{
			foreach (GameObject item in objects)
			{
				SpriteRenderer rend = item.GetComponent<SpriteRenderer>();
				if (highlight) rend.color = new Color32(255, 252, 143, 255);
				else rend.color = new Color32(255, 255, 255, 255);
			}
		}
	}
}
