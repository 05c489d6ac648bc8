/*
 * The bubble word game: trial items ride on bubbles that spawn in a random area and float upward
 * under a reversed Physics2D gravity, and the player clicks target bubbles before they pass the
 * top margin. Update spawns bubbles on a timer until the bubbling time runs out, drops bubbles
 * that leave the top (counting missed targets), and ends the trial once the bubbles list is empty.
 * Clicks come in through BubbleGameItemBehaviour to ItemClicked, which bursts or vacuums the
 * bubble and nudges gravity. Gravity, sleep time and one layer-collision flag are global settings
 * changed in Start and restored in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.user;
using QuateVia.sound;
using Reward = QuateVia.game.Reward;

namespace QuateVia.ingame.bubblegame {
	public class BubbleGame : BaseTrialGame {

		/// <summary>
		/// Also the minItems of the inline test level; spawns lean toward the target only while
		/// fewer targets than this are on screen.
		/// </summary>
		private const int MINIMUM_AVAILABLE_TARGETS = 3;

		[Header("BubbleGame")]
		[SerializeField]
		[Range(0, 5)]
		private float bubbleAppearInterval = 1f;
		[SerializeField]
		[Range(.1f, 1)]
		private float targetProbability = .7f;
		[SerializeField]
		[Range(3, 30)]
		private int maxBubbles = 10;
		public Color correctBubbleColor = Color.green;
		public Color wrongBubbleColor = Color.red;

		[SerializeField]
		private Vector2 bubbleSpawnAreaMin = -Vector2.one;
		[SerializeField]
		private Vector2 bubbleSpawnAreaMax = Vector2.one;
		[SerializeField]
		private float topMargin = 1f;

		//variables from module params
		private float bubblingDuration = 30;
		/// <summary>
		/// Scales every in-trial gravity change made on misses and clicks.
		/// </summary>
		private float flowSpeedMultiplier = 1;
		private bool repeatTargetSoundAfterWrong = true;

		/// <summary>
		/// The inspector interval captured in Start, so a wrong click can restore it.
		/// </summary>
		private float defaultBubbleAppearInterval;
		/// <summary>
		/// Counts down to the next spawn; Update adds the interval instead of setting it, so
		/// overshoot carries over.
		/// </summary>
		private float newBubbleTimer;

		private List<BubbleTrialObject> bubbles = new List<BubbleTrialObject>();
		/// <summary>
		/// Physical collected bubbles under the funnel; FixedUpdate pushes them down and destroys
		/// them below y -1.25.
		/// </summary>
		private List<Rigidbody2D> collectedBubbles = new List<Rigidbody2D>();

		public Sprite burstingBubbleSprite;
		public Sprite highlightedBubbleSprite;

		[Header("Funnel")]
		[SerializeField]
		private Transform funnelTransform;
		[SerializeField]
		private ParticleSystem funnelParticles;

		[Header("Fonts")]
		[SerializeField]
		private FontDef[] fonts;
		[Serializable]
		private struct FontDef {
			public TMP_FontAsset font;
			public Material[] materials;
		}
		[SerializeField]
		private TMP_ColorGradient[] gradients;
		[SerializeField]
		private Gradient textColors;

		[Header("Collected bubbles")]
		[SerializeField]
		private GameObject collectedBubble;
		[SerializeField]
		private Transform collectedBubbleHolder;

		private int defaultLayer;
		private bool ignoreCollisionsDefault;
		/// <summary>
		/// Positive y makes bubbles accelerate upward; ChangeGravity clamps gravity y into this
		/// range.
		/// </summary>
		internal const float MIN_GRAVITY = 0.0981f;
		internal const float MAX_GRAVITY = 0.4f;

		public enum ModuleParams {
			[Template(typeof(float))]
			bubblingDuration,
			[Template(typeof(bool))]
			repeatTargetSoundAfterWrong,
			[Template(typeof(float))]
			flowSpeedMultiplier
		}

		/// <summary>
		/// Uses the "Testing:BubbleGame" level with a 30 second timeout when that level exists;
		/// otherwise builds an inline level with five content rows, no timeout and a 10 second
		/// bubbling duration. Feedback test settings are applied either way.
		/// </summary>
		public override QuateVia.levels.GameLevel GetLevelForTesting() {
			GameLevel l = null;
			switch (LaunchConfig.Instance.gameID) {
			case GameID.BubbleGame:
				l = GameLevels.Instance.GetLevel ("Testing:BubbleGame", true);
				if (l != null)
					l.settings.passSettings.levelTimeOut = 30;
				break;
			}
			if (l == null) {
				l = new GameLevel ("BubbleGame");
				l.settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
				l.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
				l.AddContentRawData ("myös | möys vain niin näin");
				l.AddContentRawData ("l | i j");
				l.AddContentRawData ("a | u i o");
				l.AddContentRawData ("m | n l k");
				l.AddContentRawData ("voin | vian vain niin");
				l.settings.passSettings.levelTimeOut = 0;
				l.settings.adaptationSettings.AddAdaptationParam (PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
				l.settings.adaptationSettings.minItems = MINIMUM_AVAILABLE_TARGETS;
				l.settings.adaptationSettings.itemCountMultiplier = 1;
				l.moduleSettings.AddModuleParam (ModuleParams.bubblingDuration, 10f);
			}
			ApplyFeedbackTestSettings (l);
			return l;
		}


		protected override void Start() {
			base.Start();

			// Module params override the field defaults before the interval is captured and the
			// trial starts.
			bubblingDuration = GetModuleParam(ModuleParams.bubblingDuration, bubblingDuration);
			repeatTargetSoundAfterWrong = GetModuleParam(ModuleParams.repeatTargetSoundAfterWrong, repeatTargetSoundAfterWrong);
			flowSpeedMultiplier = GetModuleParam(ModuleParams.flowSpeedMultiplier, flowSpeedMultiplier);

			defaultBubbleAppearInterval = bubbleAppearInterval;

			PlayLevelInstructionsAndStartTrial(.2f);

			// Saved so OnDestroy can restore it; the new gravity is also stored as the trial
			// behaviour's LastTrialGravity, the base it raises after a passed trial.
			defaultGravity = Physics2D.gravity;
			Physics2D.gravity = new Vector2(0, MIN_GRAVITY);
			(trialBehaviour as BubbleGameTrialBehaviour).LastTrialGravity = Physics2D.gravity;

			defaultLayer = LayerMask.NameToLayer("Default");

			defaultTimeToSleep = Physics2D.timeToSleep;
			Physics2D.timeToSleep = .1f;

			// The previous flag is saved before collisions between the Default layer and the
			// collected-bubble layer are switched off, so OnDestroy can put it back.
			ignoreCollisionsDefault = Physics2D.GetIgnoreLayerCollision(defaultLayer, collectedBubble.layer);
			Physics2D.IgnoreLayerCollision(defaultLayer, collectedBubble.layer, true);
		}


		private float bubblingTimer;
		private Coroutine removeBubblesRoutine;


		/// <summary>
		/// Without restoring these global physics values, upward gravity and the other settings
		/// would outlive this game.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			if (removeBubblesRoutine != null) {
				StopCoroutine(removeBubblesRoutine);
				removeBubblesRoutine = null;
			}
			Physics2D.gravity = defaultGravity;
			Physics2D.IgnoreLayerCollision(defaultLayer, collectedBubble.layer, ignoreCollisionsDefault);
			Physics2D.timeToSleep = defaultTimeToSleep;
		}


		private Vector2 defaultGravity;
		private float defaultTimeToSleep;

		/// <summary>
		/// When true, RandomizeTextAppearance skips uppercase style, sub- and superscript and
		/// first-letter capitals.
		/// </summary>
		private bool dontChangeCase;

		/// <summary>
		/// Clears per-trial state, stops any leftover removal routine, settles the case rule, plays
		/// the instruction and starts six initial bubbles.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial() {
			List<TrialItem> trialItems = activeTrial.Items;

			bubbles.Clear();
			newBubbleTimer = 0f;
			bubblingTimer = bubblingDuration;
			trialSoundEngine.ClearQueue(true);
			if (removeBubblesRoutine != null) {
				StopCoroutine(removeBubblesRoutine);
				removeBubblesRoutine = null;
			}

			//can_change_case setting
			dontChangeCase = !adaptation.levelSettings.itemSettings.allowChangeItemCase;
			// Even when case changes are allowed, a trial holding both an "I" and an "L" item, in
			// either case, turns them off.
			if (!dontChangeCase) {
				var containsI = trialItems.CountHowMany(i => i.PlainText.EqualsIgnoreCase("I")) > 0;
				var containsL = trialItems.CountHowMany(i => i.PlainText.EqualsIgnoreCase("L")) > 0;
				dontChangeCase = containsI && containsL;
				print($"ITEMS: (has I and L: {dontChangeCase})");
			}
			trialItems.PrintList();

			SetTrialInstruction();
			PlayTrialInstruction();

			StartCoroutine(CreateInitialBubblesRoutine(6));

			return trialItems;
		}


		protected override void CancelTrial() {
			base.CancelTrial();
			bubbles.Clear();
		}

		/// <summary>
		/// The first bubble is always the trial's first target with no offset; the rest spawn with
		/// y raised by 1.5, one per frame.
		/// </summary>
		private IEnumerator CreateInitialBubblesRoutine(int count) {
			CreateBubble(0f, true);
			yield return null;
			for (int i = 0; i < count - 1; i++) {
				CreateBubble(1.500f);
				yield return null;
			}
		}

		protected override void Update() {
			base.Update();

			// Spawning and the end checks run only while the trial is Active; the top-edge sweep
			// below runs every frame.
			if (activeTrial != null && trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active) {

				if (bubblingTimer > 0) {
					bubblingTimer -= Time.deltaTime;
				}

				if (bubblingTimer > 0 && bubbles.Count < maxBubbles) {
					newBubbleTimer -= Time.deltaTime;
					if (newBubbleTimer <= 0) {
						// Example: with an interval of 1 and the timer at -0.02, the next spawn
						// comes after 0.98 seconds.
						newBubbleTimer += bubbleAppearInterval;
						CreateBubble();
					}
				}

				// Once bubbling is over and no targets remain, the remaining bubbles are popped
				// after 2 seconds; the trial ends when the list is empty.
				if (bubblingTimer <= 0) {
					var targets = bubbles.CountHowMany(b => b.Item.isTarget);
					if (targets == 0 && removeBubblesRoutine == null) {
						removeBubblesRoutine = StartCoroutine(RemoveRemainingBubblesRoutine(2));
					}
					if (bubbles.Count <= 0) {
						trialBehaviour.EndTrial();
						print($"<color=lime>ENDING TRIAL: {trialResult}</color>");
					}
				}
			}

			var destroyAtY = topMargin;
			// Iterates backward because bubbles are removed by index.
			for (int i = bubbles.Count - 1; i >= 0; i--) {
				var b = bubbles[i];
				var pos = b.transform.position;
				// Thresholds scale with the bubble: with topMargin 1 and scale 0.9, removal
				// happens above y 1.2997 and the highlight above y 0.775.
				if (pos.y > destroyAtY + .333f * b.Scale) {
					if (b.Item.isTarget) {
						(itemBehaviour as BubbleGameItemBehaviour).MissedTargets++;
						ChangeGravity(-.05f * flowSpeedMultiplier);
					}
					trialItemFactory.ResetItemObject(b);
					bubbles.RemoveAt(i);
				} else if (!b.Hilighted && pos.y > destroyAtY - .25f * b.Scale && b.Item.isTarget) {
					b.Highlight(highlightedBubbleSprite);
				}
			}
		}

		private void FixedUpdate() {
			// Awake collected bubbles get a small downward force each physics step; sleeping ones
			// are left alone.
			for (int i = collectedBubbles.Count - 1; i >= 0; i--) {
				var rb = collectedBubbles[i];
				if (rb.position.y < -1.25f) {
					Destroy(rb.gameObject);
					collectedBubbles.RemoveAt(i);
				} else if (!rb.IsSleeping()) {
					rb.AddForce(new Vector2(0, -.098f));
				}
			}
		}

		/// <summary>
		/// The item is cloned, so each bubble holds its own instance.
		/// </summary>
		private void CreateBubble(float offsetY = 0f, bool forceTarget = false) {
			TrialItem item = null;
			if (forceTarget) {
				item = activeTrial.firstTarget;
			} else {
				var activeTargets = bubbles.CountHowMany(b => b.Item.isTarget);
				// Example: with 2 targets on screen and targetProbability 0.7, a spawn is the
				// target 70% of the time, and the random pick can still hit the target.
				if (activeTargets < MINIMUM_AVAILABLE_TARGETS && UnityEngine.Random.value < targetProbability) {
					item = activeTrial.firstTarget;
				} else item = activeTrial.Items[UnityEngine.Random.Range(0, activeTrial.Items.Count)];
			}

			CreateBubbleObject(item.Clone(), offsetY);
		}

		private void CreateBubbleObject(TrialItem item, float offsetY = 0f) {
			var bto = trialItemFactory.CreateItem(item) as BubbleTrialObject;
			bto.GameModule = this;
			RandomizeTextAppearance(bto.text);
			var offset = new Vector3(
				UnityEngine.Random.Range(bubbleSpawnAreaMin.x, bubbleSpawnAreaMax.x),
				UnityEngine.Random.Range(bubbleSpawnAreaMin.y, bubbleSpawnAreaMax.y) + offsetY);
			// Scale from 0.5 to 1 also sets the removal and highlight heights and the reach and
			// strength of this bubble's explosion.
			var scale = UnityEngine.Random.Range(.5f, 1f);
			bto.AppearAt(offset, scale);
			bubbles.Add(bto);
			// The listener is added only when none exists, so the object never carries two click
			// handlers.
			if (!bto.gameObject.ExistsEventListener<MouseClickedEvent>()) {
				bto.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
			}
		}

		/// <summary>
		/// Correct bursts wait 0.7 seconds before exploding and fading; the fade takes 0.25 seconds
		/// and the item resets once it ends. Pass false for removeFromList when the caller removes
		/// the bubble by index.
		/// </summary>
		private void RemoveBubble(BubbleTrialObject bubble, bool correct, bool removeFromList = true) {
			var delay = correct ? .7f : 0f;
			bubble.Explode(correct, delay);
			FadeItem(bubble.gameObject, false, .25f, delay);
			ResetTrialItemAfterDelay(bubble.gameObject, delay + .25f);
			if (removeFromList) {
				bubbles.Remove(bubble);
			}
		}

		private IEnumerator RemoveRemainingBubblesRoutine(float delay) {
			// Keeps the trial end animation waiting until every bubble is gone. The pop interval
			// is fixed from the starting count: 0.05 seconds if more than 4 remain, otherwise 0.1.
			trialBehaviour.trialAnimPlaying = true;
			yield return new WaitForSeconds(delay);
			var wait = new WaitForSeconds(bubbles.Count > 4 ? .05f : .1f);
			while (bubbles.Count > 0) {
				var b = bubbles[bubbles.Count - 1];
				RemoveBubble(b, false, false);
				bubbles.RemoveAt(bubbles.Count - 1);
				yield return wait;
			}
			trialBehaviour.trialAnimPlaying = false;
		}

		/// <summary>
		/// Drops the bubble from the list at once, resets it and drops a collected bubble from the
		/// holder.
		/// </summary>
		internal void BubbleVacuumed(BubbleTrialObject bubble) {
			bubbles.Remove(bubble);
			ResetTrialItemAfterDelay(bubble.gameObject, 0);
			SpawnCollectedBubble();
		}

		internal void ItemClicked(GameObject itemObject, bool correct) {
			HandleFeedback(itemObject, correct);
			var bto = itemObject.GetComponent<BubbleTrialObject>();
			if (correct) {
				// A highlighted target bursts in place; otherwise it is sucked to the funnel,
				// particles play and gravity rises by 0.01 times the multiplier.
				if (bto.Hilighted) {
					RemoveBubble(bto, true);
				} else {
					bto.VacuumToFunnel(funnelTransform.position);
					funnelParticles.Play();
					ChangeGravity(.01f * flowSpeedMultiplier);
				}
				bubbleAppearInterval *= .96f;
			} else {
				// The instruction repeats after 1.5 seconds only when nothing is queued, so
				// repeats do not pile up.
				if (repeatTargetSoundAfterWrong && trialSoundEngine.IsQueueEmpty())
					PlayTrialInstruction(1.5f);
				bubbleAppearInterval = defaultBubbleAppearInterval;
				RemoveBubble(bto, correct);
				ChangeGravity(-.05f * flowSpeedMultiplier);
			}
		}

		private void HandleFeedback(GameObject itemObject, bool correct) {
			if (correct) {
				correctAnswerClickedTimesOnTrial++;
				if (adaptation.RewardType.Equals(Reward.RewardType.Coins) || adaptation.RewardType.Equals(Reward.RewardType.StickerBook)) {
					// Coins count only while the trial result before this click is still
					// Undetermined.
					if (trialResultBefore == TrialResult.Undetermined)
						coinsGiven++;
				}
				if (trialBehaviour.feedback.HasCorrectTrialFeedback) {
					if (levelSounds.correctItemSound != null) {
						SoundEngine.Instance.Play(levelSounds.correctItemSound);
					}
					HighlightPoint(itemObject, true, false);
					if (playerAvatar != null)
						PlayerAvatarExpressions.Happiness += 0.6f;
				}
			} else {
				RecordItemMistake();
				wrongAnswerClickedTimesOnTrial++;
				if (trialBehaviour.feedback.HasWrongTrialFeedback) {
					HighlightPoint(itemObject, false, true);
					SoundEngine.Instance.Play(levelSounds.wrongItemSound);
					if (playerAvatar != null)
						PlayerAvatarExpressions.Happiness--;
				}
			}
		}

		/// <summary>
		/// Pushes neighbours within 0.75 times the scale outward, weakening linearly with squared
		/// distance. Example: scale 1, neighbour 0.375 away: power is 1 - 0.140625/0.5625 = 0.75,
		/// impulse 1.5 × 0.75 = 1.125.
		/// </summary>
		public void HandleBubbleExplosion(BubbleTrialObject bubble) {
			var position = bubble.transform.position;
			var radius = .75f * bubble.Scale;
			var sqRadius = radius * radius;
			Debug.DrawLine(position + Vector3.up * radius, position - Vector3.up * radius, Color.red, 1f);
			Debug.DrawLine(position + Vector3.left * radius, position - Vector3.left * radius, Color.red, 1f);
			foreach (var b in bubbles) {
				if (b == bubble) continue;
				Vector2 pos = b.transform.position;
				pos -= (Vector2)position;
				var sqDist = pos.sqrMagnitude;
				if (sqDist > sqRadius) continue;
				var power = 1f - sqDist / sqRadius;
				pos.Normalize();
				b.Body.AddForce(pos * bubble.Scale * bubble.Scale * 1.5f * power, ForceMode2D.Impulse);
			}
		}

		private void SpawnCollectedBubble() {
			// A small random x jitter of up to 0.04 keeps stacked bubbles from landing in a
			// straight column.
			var cb = GameObject.Instantiate(collectedBubble, collectedBubbleHolder.position +
				new Vector3(UnityEngine.Random.Range(-.04f, .04f), 0), Quaternion.identity, collectedBubbleHolder);
			collectedBubbles.Add(cb.GetComponent<Rigidbody2D>());
		}

		/// <summary>
		/// Changes global gravity, clamped. Example: y 0.1 with delta -0.05 gives 0.05, clamped to
		/// 0.0981; with delta +0.5 it is clamped to 0.4.
		/// </summary>
		internal static void ChangeGravity(float delta) {
			var gravity = Physics2D.gravity;
			gravity.y = Mathf.Clamp(gravity.y + delta, MIN_GRAVITY, MAX_GRAVITY);
			Physics2D.gravity = gravity;
		}

		private void RandomizeTextAppearance(TMP_Text text) {
			var fontDef = fonts[UnityEngine.Random.Range(0, fonts.Length)];
			text.font = fontDef.font;
			text.fontSharedMaterial = fontDef.materials[UnityEngine.Random.Range(0, fontDef.materials.Length)];

			// Half the time a vertex gradient is used: a preset or two random colors, c0 on the
			// top corners and c1 on the bottom.
			if (UnityEngine.Random.value < .5f) {
				if (UnityEngine.Random.value < .5f) {
					text.colorGradientPreset = gradients[UnityEngine.Random.Range(0, gradients.Length)];
				} else {
					text.colorGradientPreset = null;
					var c0 = textColors.Evaluate(UnityEngine.Random.value);
					var c1 = textColors.Evaluate(UnityEngine.Random.value);
					text.colorGradient = new VertexGradient(c0, c0, c1, c1);
				}
				text.enableVertexGradient = true;
			} else {
				text.colorGradientPreset = null;
				text.enableVertexGradient = false;
			}

			text.color = textColors.Evaluate(UnityEngine.Random.value);

			if (UnityEngine.Random.value < .333f) {
				text.characterSpacing = UnityEngine.Random.Range(5f, 15f);
			} else {
				text.characterSpacing = 0;
			}

			var t = text.text;
			var forceToUpper = false;
			text.transform.localPosition = Vector3.zero;
			text.fontStyle = FontStyles.Normal;
			// n runs 0 to 6: 0 and 6 stay normal, 1 and 2 bold, 3 italic, 4 bold italic (both
			// italic cases shifted 0.0125 left), 5 uppercase unless case changes are off.
			var n = UnityEngine.Random.Range(0, 7);
			switch (n) {
			case 1:
			case 2: text.fontStyle = FontStyles.Bold; break;
			case 3:
				text.fontStyle = FontStyles.Italic;
				text.transform.localPosition = new Vector3(-.0125f, 0, 0);
				break;
			case 4:
				text.fontStyle = FontStyles.Bold | FontStyles.Italic;
				text.transform.localPosition = new Vector3(-.0125f, 0, 0);
				break;
			case 5:
				if (!dontChangeCase) {
					text.fontStyle = FontStyles.UpperCase;
					forceToUpper = true;
				}
				break;
			}
			if (!dontChangeCase) {
				// Without uppercase style: one in three subscript, one in three superscript, else
				// a one in three chance of a capital first letter.
				if ((text.fontStyle & FontStyles.UpperCase) == 0) {
					n = UnityEngine.Random.Range(0, 3);
					if (n == 1)
						text.fontStyle |= FontStyles.Subscript;
					else if (n == 2)
						text.fontStyle |= FontStyles.Superscript;
					else if (UnityEngine.Random.value < .333f) {
						forceToUpper = true;
					}
				}
				// Only text longer than one character is capitalized, so "voin" becomes "Voin"
				// while "l" stays as it is.
				if (forceToUpper && t.Length > 1) {
					t = t.Substring(0, 1).ToUpperInvariant() + t.Substring(1);
					text.text = t;
				}
			}
		}
	}
}
