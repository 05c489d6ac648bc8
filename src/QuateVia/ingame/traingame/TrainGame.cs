/*
 * Runs a train trial where carts carrying the trial's items scroll left, and the player must click
 * carts holding a target before they cross a cutoff X. Start reads module parameters, builds the
 * correct-answer markers and opens the gates. GenerateTrial then places the engine and an initial
 * row of carts for each trial. Update moves the train, turns carts that leave into new ones drawn
 * from itemQueue, and reports a target that crosses the cutoff as a wrong answer. ItemClicked
 * counts correct answers, which raise the speed, and ends the trial once correctAnswersRequired is
 * reached.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using Prime31.GoKitLite;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.game;
using QuateVia.sound;

namespace QuateVia.ingame.traingame
{
	public class TrainGame : BaseTrialGame
	{
		/// <summary>
		/// Keys read in Start through GetModuleParam, with the matching field's current value
		/// passed as the fallback.
		/// </summary>
		public enum ModuleParams
		{
			[Template(typeof(int))] correctAnswersRequired,
			[Template(typeof(bool))] repeatTargetSoundAfterWrong
		}

		/// <summary>
		/// Seconds for the gate beams to swing; also handed to PlayLevelInstructionsAndStartTrial
		/// in Start.
		/// </summary>
		const float GATE_ANIM_DURATION = 2.0f;

		[Header("TrainGame")]
		[SerializeField] Vector3 cameraStartPos = Vector3.zero;
		[SerializeField] Transform trainWrapper;
		[SerializeField] GameObject trainEngine;
		[SerializeField] Transform[] trainWheels;
		[SerializeField] float trainSpeed = 1.0f;
		[SerializeField] float trainSpeedUpPerAnswer = 0.1f;
		[SerializeField] ParticleSystem trainSmokeParticles;

		[Space]
		[SerializeField] Transform gateBeamFront;
		[SerializeField] Transform gateBeamBack;

		[SerializeField] AudioClip trainIncomingSound;

		[SerializeField] Transform sunLight;
		[SerializeField] Transform trainLight;

		[Space]
		[SerializeField] float itemCutoffPoint;
		[SerializeField] float trainStartX;

		/// <summary>
		/// Speed captured in Start and restored in each GenerateTrial, because the ending run-off
		/// adds to trainSpeed.
		/// </summary>
		float originalTrainSpeed;

		[Space]
		[SerializeField] GameObject correctAnswerMarkerModel;
		[SerializeField] Sprite filledSprite;
		[SerializeField] Sprite emptySprite;

		[SerializeField] Transform correctAnswerMarkersLayout;

		TrainGameItemFactory trainFactory;

		List<TrainTrialObject> train = new List<TrainTrialObject>();
		float cartLength;
		float trainEngineLength;

		int correctAnswersRequired = 5;
		/// <summary>
		/// Correct clicks in this trial, lowered by one on each wrong click but never below zero;
		/// also the index of the marker child to fill.
		/// </summary>
		int correctAnswersInTrial = 0;

		bool repeatTargetSoundAfterWrong = true;
		/// <summary>
		/// Seconds the train stays frozen after a missed target, counted down in Update.
		/// </summary>
		float wrongAnswerPause;
		/// <summary>
		/// Set just before a miss is reported so ItemClicked replays the target sound with no
		/// delay; cleared at the end of every ItemClicked.
		/// </summary>
		bool targetWasMissed;
		/// <summary>
		/// Items waiting to become the next appended carts.
		/// </summary>
		List<TrialItem> itemQueue = new List<TrialItem>();

		/// <summary>
		/// Uses the stored test level when launched as TrainGame; otherwise builds a pseudo-random
		/// level whose content is, with equal chance, four vowels or three words.
		/// </summary>
		public override GameLevel GetLevelForTesting()
		{
			GameLevel level = null;

			switch (LaunchConfig.Instance.gameID)
			{
				case GameID.TrainGame:
					level = GameLevels.Instance.GetLevel("Testing:TrainGame", true);
					break;
			}

			if (level == null)
			{
				level = new GameLevel("TrainGame");

				level.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
				level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

				if (Random.value < 0.5f)
				{
					level.AddContentRawData("A");
					level.AddContentRawData("E");
					level.AddContentRawData("I");
					level.AddContentRawData("U");
				}
				else
				{
					level.AddContentRawData("mato");
					level.AddContentRawData("susi");
					level.AddContentRawData("aasi");
				}
			}

			ApplyFeedbackTestSettings(level);

			return level;
		}

		protected override void Start()
		{
			base.Start();

			correctAnswersRequired = GetModuleParam<int>(ModuleParams.correctAnswersRequired, correctAnswersRequired);
			repeatTargetSoundAfterWrong = GetModuleParam<bool>(ModuleParams.repeatTargetSoundAfterWrong, repeatTargetSoundAfterWrong);

			sunLight.rotation = trainLight.rotation;
			trainFactory = trialItemFactory as TrainGameItemFactory;

			// Engine length is measured while the engine is still active, then the engine stays
			// hidden until GenerateTrial places it.
			trainEngineLength = trainEngine.GetBounds(true, true).size.x;
			trainEngine.SetActive(false);
			trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;

			originalTrainSpeed = trainSpeed;

			// One marker per required answer; GenerateTrial resets children from index 1, and the
			// k-th correct answer fills child k.
			for (int i = 0; i < correctAnswersRequired; i++)
				Instantiate(correctAnswerMarkerModel, correctAnswerMarkersLayout);

			correctAnswerMarkerModel.SetActive(false);
			correctAnswerMarkersLayout.gameObject.SetActive(false);

			// Camera moves from cameraStartPos to its placed position over 4 s after a 0.5 s
			// delay, while both gate beams rotate to -90 degrees.
			GoKitLite.instance.positionFrom(Camera.main.transform, 4.0f, cameraStartPos, false).setDelay(0.5f).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

			GoKitLite.instance.localRotationTo(gateBeamFront, GATE_ANIM_DURATION, new Vector3(0.0f, 0.0f, -90.0f), false).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
			GoKitLite.instance.localRotationTo(gateBeamBack, GATE_ANIM_DURATION, new Vector3(0.0f, 0.0f, -90.0f), false).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

			if (trainIncomingSound != null)
				SoundEngine.Instance.QueueSound(trainIncomingSound, null, null, 0.5f, 2);

			PlayLevelInstructionsAndStartTrial(GATE_ANIM_DURATION);
		}

		/// <summary>
		/// A canceled trial sets trialAnimPlaying so that Update's Ending branch still drives the
		/// train off screen.
		/// </summary>
		void OnTrialEnding()
		{
			EventScheduler.Instance.ScheduleEvent(() => { correctAnswerMarkersLayout.gameObject.SetActive(false); }, 2.0f);

			if (trialResult == TrialResult.Canceled || trialResultBefore == TrialResult.Canceled)
				trialBehaviour.trialAnimPlaying = true;
		}

		/// <summary>
		/// Returns every item placed on a cart, including the clones added to reach the minimum
		/// cart count.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial()
		{
			List<TrialItem> createdItems = new List<TrialItem>(activeTrial.Items);
			List<TMP_Text> textComponents = new List<TMP_Text>();
			activeTrial.IsMultipleChoice = true;

			int maxTextLength = 0;

			foreach (TrialItem item in createdItems)
			{
				if (item.RichText.Length > maxTextLength)
					maxTextLength = item.RichText.Length;
			}

			// Carts are short when no item's rich text is longer than 2 characters; changing size
			// empties the pool because the factory reuses any deactivated cart, whatever its
			// prefab.
			bool prevCartLength = trainFactory.UseShortTrainCarts;
			trainFactory.UseShortTrainCarts = maxTextLength <= 2;

			if (prevCartLength != trainFactory.UseShortTrainCarts)
				trainFactory.ClearPooledItemObjects();

			trainWrapper.position = trainWrapper.position.WithX(trainStartX);
			trainEngine.transform.localPosition = Vector3.zero;
			trainEngine.SetActive(true);
			trainSmokeParticles.Play();
			trainSpeed = originalTrainSpeed;
			correctAnswersInTrial = 0;

			for (int i = 1; i < correctAnswerMarkersLayout.childCount; i++)
				correctAnswerMarkersLayout.GetChild(i).GetComponent<Image>().sprite = emptySprite;

			correctAnswerMarkersLayout.gameObject.SetActive(true);

			train.Clear();

			Vector3 pos = trainEngine.transform.position;
			// First cart starts 0.85 engine lengths ahead and each next one 0.95 cart lengths on;
			// with engine X 10, engine length 4 and cart length 2, carts sit at 13.4, 15.3, 17.2.
			float x = pos.x + (trainEngineLength * 0.85f);

			cartLength = trainFactory.GetCurrentCartLength();

			createdItems.Shuffle();

			foreach (TrialItem item in createdItems)
			{
				CreateTrainCart(item, new Vector3(x, pos.y, pos.z), textComponents);
				x += cartLength * 0.95f;
			}

			// Too few items are padded with clones, cycling through the shuffled
			// activeTrial.Items; 3 items with long carts give 3 originals plus 4 clones.
			int minCarts = trainFactory.UseShortTrainCarts ? 9 : 7;
			List<TrialItem> items = activeTrial.Items;

			if (train.Count < minCarts)
				items.Shuffle();

			int k = 0;

			while (train.Count < minCarts)
			{
				TrainTrialObject item = CreateTrainCart(items[k++ % items.Count].Clone(), new Vector3(x, pos.y, pos.z), textComponents);

				createdItems.Add(item.Item);
				x += cartLength * 0.95f;
			}

			itemQueue.Clear();
			itemQueue.AddRange(activeTrial.Items);
			itemQueue.Shuffle();

			// Only carts created here share a normalized text size; later carts copy the first
			// cart's size in CreateTrainCart.
			ItemTextResizer.NormalizeTextSizeTMP(textComponents, true);

			SetTrialInstruction();
			PlayTrialInstruction();

			return createdItems;
		}

		/// <summary>
		/// The click listener is added only if missing, since pooled carts keep theirs. With texts
		/// null, train must already hold a cart whose font settings are copied.
		/// </summary>
		TrainTrialObject CreateTrainCart(TrialItem item, Vector3 pos, List<TMP_Text> texts)
		{
			TrainTrialObject obj = trialItemFactory.CreateItem(item) as TrainTrialObject;

			obj.transform.position = pos;

			if (!obj.gameObject.ExistsEventListener<MouseClickedEvent>())
				obj.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);

			if (texts != null)
				texts.Add(obj.text);
			else
			{
				obj.text.enableAutoSizing = false;
				obj.text.fontSize = train[0].text.fontSize;
				obj.text.enableWordWrapping = train[0].text.enableWordWrapping;
			}

			train.Add(obj);

			return obj;
		}

		protected override void Update()
		{
			base.Update();

			// Nothing moves while time is stopped or before a trial has built carts.
			if (Time.deltaTime <= 0 || train.Count <= 0)
				return;

			if (wrongAnswerPause > 0.0f)
			{
				wrongAnswerPause -= Time.deltaTime;

				if (wrongAnswerPause > 0.0f)
					return;
			}

			// Speed grows with correct answers: base 1 and speed-up 0.1 after 3 correct give 1.3
			// units per second. trainWheelRot is this frame's leftward X step, not an angle.
			float trainSpeed = this.trainSpeed + (trainSpeedUpPerAnswer * correctAnswersInTrial);
			float trainWheelRot = -trainSpeed * Time.deltaTime;

			if (trainEngine.activeSelf)
			{
				Vector3 pos = trainEngine.transform.position;
				pos.x += trainWheelRot;

				// The engine hides once its X is a whole engine length left of the cutoff.
				if (pos.x < itemCutoffPoint - trainEngineLength)
				{
					trainEngine.SetActive(false);
					trainSmokeParticles.Stop();
				}

				trainEngine.transform.position = pos;

				// Engine wheels copy the lead cart's wheel angle.
				Vector3 wheelsRot = new Vector3(0, 0, train[0].WheelRotation);

				foreach (Transform trainWheel in trainWheels)
					trainWheel.eulerAngles = wheelsRot;
			}

			bool active = trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active;
			Vector3 p;

			foreach (TrainTrialObject obj in train)
			{
				p = obj.transform.position;
				p.x += trainWheelRot;

				obj.transform.position = p;
				obj.AnimateTrainCart(trainSpeed * Time.deltaTime);

				// Clearing active lets at most one miss count per frame; the train then freezes
				// for 1 s.
				if (active && !obj.Marked && obj.Item != null && obj.Item.isTarget && p.x < itemCutoffPoint)
				{
					targetWasMissed = true;
					itemBehaviour.WrongItemClicked(obj.gameObject);
					wrongAnswerPause = 1.0f;
					active = false;
				}
			}

			if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
			{
				TrainTrialObject firstCart = train[0];
				Vector3 position = train[0].transform.position;

				// The lead cart is recycled 1.1 cart lengths past the cutoff, and a clone of the
				// next queued item is placed 0.95 cart lengths right of the last cart.
				if (position.x < itemCutoffPoint - (cartLength * 1.1f))
				{
					train.RemoveAt(0);
					ResetTrialItemAfterDelay(firstCart.gameObject, 0.1f);

					position.x = train[train.Count - 1].transform.position.x + (cartLength * 0.95f);

					if (itemQueue.Count <= 0)
					{
						// make sure next target is not the same in the end and the start of the next "batch" of items
						itemQueue.AddRange(activeTrial.Items);
						itemQueue.Add(activeTrial.firstTarget);
						itemQueue.Shuffle();
					}

					TrialItem item = itemQueue[0].Clone();

					itemQueue.RemoveAt(0);
					CreateTrainCart(item, position, null);
				}
			}
			else if (trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending)
			{
				// After the trial ends, the base speed climbs by 7 units per second each second
				// until the last cart clears the cutoff; no carts are recycled in this state, so
				// the train empties.
				if (trialBehaviour.trialAnimPlaying)
				{
					this.trainSpeed += 7.0f * Time.deltaTime;

					TrainTrialObject lastCart = train[train.Count - 1];
					Vector3 position = lastCart.transform.position;

					if (position.x < itemCutoffPoint - (cartLength * 1.1f))
						trialBehaviour.trialAnimPlaying = false;
				}
			}
		}

		/// <summary>
		/// Called by TrainGameItemBehaviour for clicks and for missed targets.
		/// </summary>
		internal void ItemClicked(GameObject item, bool correct)
		{
			if (correct)
			{
				CorrectClicked(item, 1, false, default(Vector3));
				correctAnswersInTrial++;

				Transform cartMarker = correctAnswerMarkersLayout.GetChild(correctAnswersInTrial);

				cartMarker.GetComponent<Image>().sprite = filledSprite;
				GoKitLite.instance.scaleFrom(cartMarker, 0.5f, new Vector3(1.3f, 1.3f, 1.3f)).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

				// A result still Undetermined, or Wrong after fewer than two wrong clicks, becomes
				// CorrectOnFirst; remaining unmarked targets are then marked correct, and all
				// carts stop taking clicks.
				if (correctAnswersInTrial >= correctAnswersRequired)
				{
					if (trialResult == TrialResult.Undetermined)
						trialResult = TrialResult.CorrectOnFirst;

					if (trialResult == TrialResult.Wrong && wrongAnswerClickedTimesOnTrial < 2)
						trialResult = TrialResult.CorrectOnFirst;

					trialBehaviour.trialAnimPlaying = true;
					trialBehaviour.EndTrial();

					foreach (TrainTrialObject item2 in train)
					{
						if (!item2.Marked && item2.Item != null && item2.Item.isTarget)
						{
							item2.Marked = true;
							item2.MarkAnswer(true);
						}

						item2.gameObject.SetClickable(false);
					}
				}
			}
			else
			{
				// The target sound replays only when nothing is queued: at once after a miss,
				// otherwise after 1.5 s.
				if (repeatTargetSoundAfterWrong && trialSoundEngine.IsQueueEmpty())
					PlayTrialInstruction(targetWasMissed ? 0.0f : 1.5f);

				WrongClicked(item);

				// The last counted marker empties before the count drops; at 3 correct, child 3
				// empties and the count becomes 2.
				Transform cartMarker = correctAnswerMarkersLayout.GetChild(correctAnswersInTrial);

				cartMarker.GetComponent<Image>().sprite = emptySprite;
				GoKitLite.instance.scaleFrom(cartMarker, 1.0f, new Vector3(1.4f, 1.4f, 1.4f)).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);

				if (correctAnswersInTrial > 0)
					correctAnswersInTrial--;

				trialResult = TrialResult.Wrong;
			}

			targetWasMissed = false;
		}

		/// <summary>
		/// Returns the cart straight to the factory pool without a fade.
		/// </summary>
		protected internal override void FadeAndResetTrialItem(GameObject item, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0.0f)
		{
			trialItemFactory.ResetItemObject(item.GetComponent<BaseTrialObject>());
		}

		/// <summary>
		/// Unless the level was skipped, turns the avatar and lowers both gate beams back to zero
		/// after 0.5 s, then runs the base ending routine.
		/// </summary>
		protected override IEnumerator PlayEndingAnimationRoutine()
		{
			if (!levelWasSkipped)
			{
				GoKitLite.instance.rotationTo(playerAvatar.transform, 2.0f, new Vector3(0, -105f, 0), false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);

				GoKitLite.instance.localRotationTo(gateBeamFront, GATE_ANIM_DURATION, Vector3.zero, false)
					.setDelay(0.5f).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

				GoKitLite.instance.localRotationTo(gateBeamBack, GATE_ANIM_DURATION, Vector3.zero, false)
					.setDelay(0.5f).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
			}

			return base.PlayEndingAnimationRoutine();
		}
	}
}
