/*
 * Runs a trial game in which a character hangs from a cluster of balloons, each balloon carrying
 * one trial item, and every popped balloon lowers the character toward a ground target. Start
 * sizes the cluster, then SetupBalloons lays the balloons out on concentric arcs around the
 * character anchor. The arcs come from a cached row structure, and computing that structure also
 * sets the shared balloon radius and scale that every later balloon uses. GenerateTrial assigns
 * items to balloons. Clicks go through ClickCinematic, either straight to a pop or through a bird
 * dash whose listeners call CorrectItemAnim or WrongItemAnim. Update eases the hanger toward its
 * original position plus the accumulated CharacterHangerOffsetPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame.balloongame;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.user;
using QuateVia.utils;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
	public class BalloonGame : BaseTrialGame {

		/// <summary>
		/// Read in StartLevel from the level's module settings, with the current field values as
		/// defaults; each Template attribute gives the value type the parameter is read as.
		/// </summary>
		public enum ModuleParams {
			[Template(typeof(bool))]
			RequireMinimumItemCount,
			[Template(typeof(bool))]
			RegenerateBalloons,
			[Template(typeof(float))]
			MinimumTrialEndingDelay
		}

		/// <summary>
		/// Bounds of the radius search in CalculateBalloonRowStructure, which tries radii from the
		/// maximum down to the minimum in 0.01 steps. The minimum is also passed as the first
		/// argument of Balloon.Inflate for regenerated balloons.
		/// </summary>
		private const float minBalloonRadiusLimit = 0.1f;
		private const float maxBalloonRadiusLimit = 0.22f;

		/// <summary>
		/// A row is accepted only while its distance from the anchor stays within
		/// maxBalloonDistance minus the balloon radius.
		/// </summary>
		public float maxBalloonDistance = 1.5f;
		/// <summary>
		/// Lower bound for the distance of the innermost row (row 0); see GetBalloonDistanceForRow.
		/// </summary>
		public float minBalloonDistance = 0.5f;

		public float MinimumTrialEndingDelay {
			get { return minimumTrialEndingDelay; }
		}
		/// <summary>
		/// BirdDash waits this long minus the bird's dash time before dashing, so the wait plus the
		/// dash lasts at least this long.
		/// </summary>
		private float minimumTrialEndingDelay = 0.75f;
		/// <summary>
		/// When true, the cluster keeps a fixed size because a new balloon spawns after each
		/// correct answer. The hanger then does not descend per answer (movementPerBalloon is 0),
		/// and CheckToEndLevel does not end the level on an empty list.
		/// </summary>
		private bool regenerateBalloons = false;
		private bool requireMinimumItemCount = false;

		[Header("BalloonGame")]
		public GameObject groundPrefab;
		public GradientMesh backgroundGradient;
		public GameObject character;
		private Animator avatarAnimator;
		public GameObject characterAnchor;
		public GameObject explosionPrefab;
		public GameObject groundLevelTarget;
		[SerializeField] private BalloonGameCinematic cinematic;
		public bool showStartCinematic = true;
		/// <summary>
		/// Number of balloons laid out by SetupBalloons, computed by InitializeTrialCount.
		/// </summary>
		private int balloonsAtStart;
		public GameObject characterHanger;
		/// <summary>
		/// Live balloons. Entries are removed when popped, added by CreateBalloon, and re-sorted by
		/// distance from the anchor in GenerateTrial.
		/// </summary>
		internal List<GameObject> balloons;
		/// <summary>
		/// The balloon most recently clicked; the dash callbacks throw if the bird reports a
		/// different target.
		/// </summary>
		internal GameObject targetBalloon {
			get;
			set;
		}

		public float characterReactionTime = 2f;
		private int characterDirectionMultiplier = 1;
		internal int CharacterDir {
			get { return characterDirectionMultiplier; }
		}
		public BirdScript aidingBird;
		/// <summary>
		/// Created in Start and handed to aidingBird.Dash; they wrap CorrectItemAnim and
		/// WrongItemAnim.
		/// </summary>
		private BirdScript.DashListener correctDashListener;
		private BirdScript.DashListener wrongDashListener;
		private ScheduledEventMethod setClickableAfterWrongListener;
		public AudioClip balloonPop;
		public AudioClip boingSound;
		public float balloonZOffset = 0f;
		/// <summary>
		/// Set from LightmapManager lighting. CreateBalloon multiplies it into new balloon colors,
		/// and StartLevel multiplies its square into the bird's sprite colors.
		/// </summary>
		private Color balloonColorTint = new Color(1f, 1f, 1f);
		/// <summary>
		/// Angular span, in degrees, that each row's balloons may cover around the anchor.
		/// </summary>
		private float balloonGroupAngle = 130;
		internal GameObject ground { get; private set; }

		private const int LOWEST_BALLOON_ROW_1ST_LIMIT = 7;
		private const int LOWEST_BALLOON_ROW_2ND_LIMIT = 13;

		/// <summary>
		/// Invoked by SetClickableAfterWrong once the wrong-answer reaction has finished or its
		/// scheduled delay has elapsed.
		/// </summary>
		public DefaultDelegate afterWrongAnwerAnimations { get; set; }

		/// <summary>
		/// SmoothDamp velocity state and the hanger's starting position; Update moves the hanger
		/// relative to this position.
		/// </summary>
		private Vector3 CharacterHangerSpeed;
		private Vector3 characterHangerOriginalPosition;

		public BalloonGame() : base() {
		}

		/// <summary>
		/// Builds a small test level of 3 trials with 1 to 3 items and pseudo-random adaptation.
		/// The minimum-item-count rule is turned on, and the level name depends on whether the
		/// classic game is launched.
		/// </summary>
		public override GameLevel GetLevelForTesting() {
			GameLevel level = null;
			if (LaunchConfig.Instance.gameID == GameID.Classic) {
				level = new GameLevel("BalloonGame");
			} else {
				level = new GameLevel("BalloonGameContinuous");
			}
			level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
			level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
			level.settings.adaptationSettings.minItems = 1;
			level.settings.adaptationSettings.maxItems = 3;
			level.settings.adaptationSettings.AddAdaptationParam<int>(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
			level.settings.adaptationSettings.trialCount = 3;
			level.settings.moduleSettings.AddModuleParam<bool>(ModuleParams.RequireMinimumItemCount, true);
			level.adaptationSettings.itemCountMultiplier = 1;
			level.settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
			ApplyFeedbackTestSettings(level);
			return level;
		}

		/// <summary>
		/// The lighting subscription is undone in OnDestroy, so the static event does not keep
		/// calling into a destroyed game.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			balloonColorTint = new Color(1f, 1f, 1f);
			LightmapManager.OnLightingChanged += ApplyLighting;
		}

		/// <summary>
		/// The tint only affects balloons created after this call, because CreateBalloon reads it
		/// at creation time.
		/// </summary>
		private void ApplyLighting(LightmapManager lm) {
			balloonColorTint = lm.globalTint;
			backgroundGradient.gradient = lm.backgroundGradient.gradient;
			backgroundGradient.enabled = true;
		}

		protected override void StartLevel() {
			base.StartLevel();
			// Each lookup falls back to the field's current value when the level does not set the
			// parameter.
			requireMinimumItemCount = adaptation.levelSettings.moduleSettings.GetModuleParam<bool>(ModuleParams.RequireMinimumItemCount, requireMinimumItemCount);
			regenerateBalloons = adaptation.levelSettings.moduleSettings.GetModuleParam<bool>(ModuleParams.RegenerateBalloons, regenerateBalloons);
			minimumTrialEndingDelay = adaptation.levelSettings.moduleSettings.GetModuleParam<float>(ModuleParams.MinimumTrialEndingDelay, minimumTrialEndingDelay);

			if (cinematic == null) {
				cinematic = GetComponent<BalloonGameCinematic>();
			}

			// Squaring darkens more strongly than the balloon tint. For example, a tint of (0.8,
			// 0.8, 0.8, 1) gives a sprite multiplier of (0.64, 0.64, 0.64, 1).
			Color adaptedBirdswarmColorMultiplier = balloonColorTint * balloonColorTint;
			SpriteRenderer[] sprs = aidingBird.GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < sprs.Length; i++) {
				sprs[i].color *= adaptedBirdswarmColorMultiplier;
			}
		}

		/// <summary>
		/// Decides balloonsAtStart. The trial count comes from the trial-count behaviour, then from
		/// the level's trialCount, and finally falls back to 10. In regenerating mode the count is
		/// maxItems × itemCountMultiplier capped at maxItemsOnScreen; for example, 3 × 2 = 6 is
		/// capped to 5 when the cap is 5.
		/// </summary>
		private void InitializeTrialCount() {
			int trialsLeft = trialCountBehaviour.GetTrialsLeft(true);
			if (trialsLeft <= 0) {
				trialsLeft = currentLevel.settings.adaptationSettings.trialCount;
			}
			if (trialsLeft <= 0) {
				trialsLeft = 10;
			}
			BalloonGameTrialBehaviour behaviour = trialBehaviour as BalloonGameTrialBehaviour;
			if (regenerateBalloons) {
				behaviour.minimumItemsPerTrial = 0;
				trialsLeft = currentLevel.settings.adaptationSettings.maxItems * currentLevel.settings.adaptationSettings.itemCountMultiplier;
				if (trialsLeft > currentLevel.settings.moduleSettings.maxItemsOnScreen) {
					Debug.LogWarning(string.Format("BalloonGame can only show {0} balloons, limiting from {1}", currentLevel.settings.moduleSettings.maxItemsOnScreen, trialsLeft));
					trialsLeft = currentLevel.settings.moduleSettings.maxItemsOnScreen;
				}
			} else {
				// Each correct trial pops one balloon, so minItems − 1 extra balloons are added.
				// For example, 5 trials with minItems 3 give 7 balloons, and 3 still remain before
				// the fifth trial.
				if (requireMinimumItemCount) {
					behaviour.minimumItemsPerTrial = currentLevel.settings.adaptationSettings.minItems;
					trialsLeft += behaviour.minimumItemsPerTrial - 1;
				}
				if (currentLevel.settings.adaptationSettings.maximumTrialCount > 0) {
					trialsLeft = Mathf.Min(trialsLeft, currentLevel.settings.adaptationSettings.maximumTrialCount);
				}
			}

			balloonsAtStart = trialsLeft;
		}

		/// <summary>
		/// InitializeTrialCount must run before the division below and before SetupBalloons,
		/// because both use balloonsAtStart.
		/// </summary>
		protected override void Start() {
			base.Start();
			InitializeTrialCount();

			if (regenerateBalloons) {
				movementPerBalloon = 0f;
			} else {
				// The height gap is split evenly over the balloons. For example, with ground y =
				// −2, hanger y = 3 and 5 balloons, each pop lowers the hanger by 1, and the last
				// pop lands it on the ground.
				movementPerBalloon = ((groundLevelTarget.transform.position.y - characterHanger.transform.position.y) / balloonsAtStart);
			}
			// Captured before Update starts moving the hanger; every offset is measured from this
			// position.
			characterHangerOriginalPosition = characterHanger.transform.position;

			correctDashListener = new BirdScript.DashListener(CorrectItemAnim);
			wrongDashListener = new BirdScript.DashListener(WrongItemAnim);
			setClickableAfterWrongListener = SetClickableAfterWrong;

			SetupBalloons();

			// With the cinematic, instructions and the first trial start from its completion
			// callback; otherwise the bird's cinematic state is switched and its coroutines are
			// stopped.
			if (showStartCinematic && cinematic != null) {
				cinematic.ShowStartCinematic(delegate {
					PlayLevelInstructionsAndStartTrial();
				});
			} else {
				aidingBird.CinematicStateChange();
				aidingBird.StopAllCoroutines();
			}

			// The Animator is taken from the PlayerAvatar's model instance and drives the Correct
			// and Wrong triggers.
			character = GameObject.FindGameObjectWithTag("Player");
			characterAnchor.GetComponent<CharacterHangerHinge>().enabled = true;
			avatarAnimator = character.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
		}

		/// <summary>
		/// Only non-regenerating levels end here, 0.5 s after the last balloon is gone.
		/// </summary>
		public override void CheckToEndLevel() {
			base.CheckToEndLevel();
			if (!levelEnded && !regenerateBalloons) {
				if (balloons == null || balloons.Count == 0) {
					EndLevel(0.5f);
				}
			}
		}

		/// <summary>
		/// Limits each axis of the head's scale multiplier to at most 1.25 and leaves other body
		/// parts unchanged; the method returns true in both cases.
		/// </summary>
		public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
			if (bodyPart == AvatarBodyPart.Head) {
				scaleMul.x = Mathf.Min(scaleMul.x, 1.25f);
				scaleMul.y = Mathf.Min(scaleMul.y, 1.25f);
				scaleMul.z = Mathf.Min(scaleMul.z, 1.25f);
			}
			return true;
		}

		protected override void InitCardHolderPanel(CardHolderPanel.PanelOrientation panelOrientation = CardHolderPanel.PanelOrientation.VERTICAL) {
			base.InitCardHolderPanel(panelOrientation);
		}

		/// <summary>
		/// Rows are concentric arcs one balloon diameter apart. Row 0 sits at the larger of
		/// minBalloonDistance and 2r. For r = 0.2 and minimum 0.5, rows 0, 1 and 2 lie at 0.5, 0.9
		/// and 1.3. Because every row is at least 2r away, r/d is at most 0.5, which keeps the
		/// callers' Asin defined.
		/// </summary>
		private float GetBalloonDistanceForRow(int row, float balloonRadius) {
			return Mathf.Max(minBalloonDistance, balloonRadius * 2f) + (balloonRadius * 2f * row);
		}

		/// <summary>
		/// The count includes rows that received 0 balloons in the structure.
		/// </summary>
		private int GetBalloonRowCount(int balloonCount) {
			List<int> structure = GetBalloonRowStructure(balloonCount);
			return structure.Count;
		}

		/// <summary>
		/// Calculates balloon row structure for given balloon count.
		/// If a "perfect structure" can't be found, will return the closest match
		/// for balloon count.
		/// </summary>
		/// <returns>The balloon row structure.</returns>
		/// <param name="balloonCount">Balloon count.</param>
		private void CalculateBalloonRowStructure(int balloonCount, out float maxFoundRadius, out List<int> rows) {
			// Finds the largest radius whose rows can hold balloonCount balloons, then shrinks
			// each row's capacity proportionally so the row counts add up exactly. The usable
			// width is the horizontal extent of the camera view at the anchor's depth. The method
			// throws if no radius in the range fits.
			List<int> rowStructCache = new List<int>(1);
			rows = null;
			maxFoundRadius = 0f;
			float targetPosDistanceToCam = Mathf.Abs(sceneCam.transform.position.z - characterAnchor.transform.position.z);
			Vector3 worldspaceBoundLeft = sceneCam.ViewportToWorldPoint(new Vector3(0, 0.5f, targetPosDistanceToCam));
			Vector3 worldspaceBoundRight = sceneCam.ViewportToWorldPoint(new Vector3(1, 0.5f, targetPosDistanceToCam));
			float maxTopRowWidth = worldspaceBoundRight.x - worldspaceBoundLeft.x;

			
			// Radii are tried from large to small, so the first fit is the biggest balloon size
			// that works.
			for (float balloonRadius = maxBalloonRadiusLimit; balloonRadius >= minBalloonRadiusLimit; balloonRadius -= 0.01f) {
				int foundBalloonCount = GetMaxBalloonCount(ref rowStructCache, balloonRadius, maxTopRowWidth, balloonCount);

				if (foundBalloonCount >= balloonCount) {
					maxFoundRadius = balloonRadius;
					rows = new List<int>(rowStructCache.Count);
					int placedBalloons = 0;
					// At most 1, because the capacity found is at least balloonCount. For example,
					// capacities [3, 5, 6] (14 in total) with 7 balloons give 0.5. Row 0 gets
					// ceil(1.5) = 2 and row 1 gets ceil(2.5) = 3. Row 2 would get 3, which would
					// exceed 7, so it is clamped to 2, giving [2, 3, 2].
					float magicMultiplier = ((float)balloonCount) / ((float)foundBalloonCount);
					for (int i = 0; i < rowStructCache.Count; ++i) {
						// Once every balloon is placed, the remaining rows get 0, so the result
						// has one entry per capacity row.
						if (placedBalloons == balloonCount) {
							rows.Add(0);
						} else {
							int placedBalloonsForRow = Mathf.CeilToInt(rowStructCache[i] * magicMultiplier);
							if ((placedBalloons + placedBalloonsForRow) > balloonCount) {
								rows.Add(balloonCount - placedBalloons);
								placedBalloons = balloonCount;
							} else {
								// Gives the outermost row whatever rounding left over, but only up
								// to that row's capacity.
								if (i == (rowStructCache.Count - 1) && ((placedBalloons + placedBalloonsForRow) < balloonCount)) {
									placedBalloonsForRow = balloonCount - placedBalloons;
									if (placedBalloonsForRow > rowStructCache[i]) {
										throw new Exception("Trying to place too many balloons on the topmost row!");
									}
								}
								placedBalloons += placedBalloonsForRow;
								rows.Add(placedBalloonsForRow);
							}
						}
					}
					break;
				}
			}

			if (rows == null) {
				throw new InvalidOperationException("Unable to find proper balloon radius for balloon count: " + balloonCount);
			}
		}

		/// <summary>
		/// Gets the max balloon count for given balloon radius & screen width.
		/// The list given as parameter will be filled with the max balloon counts for each row, '0' being
		/// the base row.
		/// </summary>
		/// <returns>The max balloon count.</returns>
		/// <param name="rows">Rows structure cache.</param>
		/// <param name="balloonRadius">Balloon radius.</param>
		/// <param name="maxTopRowWidth">Max top row width.</param>
		/// <param name="maxBalloonCount">Max balloon count.</param>
		private int GetMaxBalloonCount(ref List<int> rows, float balloonRadius, float maxTopRowWidth, int maxBalloonCount) {
			// Fills rows with each row's capacity, starting at row 0, and returns their sum. Rows
			// stop at the first one that breaks the distance limit or cannot hold a single
			// balloon, with at most 11 rows in total.
			if (rows == null) {
				rows = new List<int>(1);
			} else {
				rows.Clear();
			}

			int totalMaxBalloonCount = 0;
			for (int i = 0; i <= 10; ++i) {
				float balloonDistance = GetBalloonDistanceForRow(i, balloonRadius);
				if (balloonDistance > maxBalloonDistance - balloonRadius) {
					break;
				}

				// Angular width, seen from the anchor, of a circle of radius r at distance d. For
				// r = 0.2 and d = 0.5 this is 2·asin(0.4) ≈ 0.823 rad.
				float balloonAngle = Mathf.Asin(balloonRadius / balloonDistance) * 2;
				// The balloon centres span the group angle, and one extra balloon angle accounts
				// for the two half-balloons at the ends. For example, (2.269 + 0.823) / 0.823 ≈
				// 3.76, which truncates to 3.
				int rowMaxBalloonCount = (int)((balloonGroupAngle * Mathf.Deg2Rad + balloonAngle) / balloonAngle);
				// Chord across the row plus one diameter. For 3 balloons at 0.823 rad this gives
				// sin(1.234)·0.5·2 + 0.4 ≈ 1.34. Balloons are removed one at a time while the row
				// is wider than the view.
				float rowWidth = Mathf.Sin(balloonAngle * rowMaxBalloonCount * 0.5f) * balloonDistance * 2f + 2f * balloonRadius;
				while (rowWidth > maxTopRowWidth && rowMaxBalloonCount > 0) {
					int newRowBalloonCount = --rowMaxBalloonCount;
					rowWidth = Mathf.Sin(balloonAngle * newRowBalloonCount * 0.5f) * balloonDistance * 2f + 2f * balloonRadius;
				}

				if (rowMaxBalloonCount > 0) {
					totalMaxBalloonCount += rowMaxBalloonCount;
					rows.Add(rowMaxBalloonCount);
				} else {
					break;
				}
			}
			return totalMaxBalloonCount;
		}

		/// <summary>
		/// A zero radius means it has not been computed yet. The getter then derives it from the
		/// prefab's CircleCollider2D radius times the current scale.
		/// </summary>
		private float _radius = 0f;
		/// <summary>
		/// Vertical offset added to the hanger target per popped balloon; it is negative when the
		/// ground is below the hanger.
		/// </summary>
		private float movementPerBalloon;
		private float BalloonRadius {
			get {
				if (_radius <= 0f) {
					_radius = trialItemFactory.ItemPrefab.GetComponent<CircleCollider2D>().radius * BalloonScale;
				}
				return _radius;
			}
			// Keeps radius and scale consistent. For example, a prefab collider radius of 0.5 and
			// a new radius of 0.2 give a scale of 0.4.
			set {
				if (Mathf.Abs(BalloonRadius - value) > Mathf.Epsilon) {
					float prefabRadius = trialItemFactory.ItemPrefab.GetComponent<CircleCollider2D>().radius;
					BalloonScale = value / prefabRadius;

					_radius = value;
				}
			}
		}

		/// <summary>
		/// Computed on the first request only. Later calls return this same list whatever balloon
		/// count they pass, so GenerateNewBalloon's count + 1 requests reuse the initial layout.
		/// </summary>
		private List<int> _balloonRowStructure = null;
		private float _balloonScale = 1;
		private float BalloonScale {
			get { return _balloonScale; }
			set {
				_balloonScale = value;
			}
		}

		/// <summary>
		/// Besides returning the rows, the first call sets BalloonRadius and therefore
		/// BalloonScale. A row query must therefore run before any CreateBalloon call, or balloons
		/// get the default scale.
		/// </summary>
		private List<int> GetBalloonRowStructure(int balloonCount) {
			if (_balloonRowStructure == null) {
				float percentage = 0.0f;
				CalculateBalloonRowStructure(balloonCount, out percentage, out _balloonRowStructure);
				BalloonRadius = percentage;
			}

			return _balloonRowStructure;
		}

		/// <summary>
		/// Rows outside the structure report 0 slots.
		/// </summary>
		private int GetBalloonCountForRow(int row, int balloonCount) {
			var structure = GetBalloonRowStructure(balloonCount);
			if (row < 0 || row >= structure.Count) {
				return 0;
			}

			return structure[row];
		}

		/// <summary>
		/// Accumulated vertical target offset for the hanger; Update eases the hanger toward it.
		/// </summary>
		private float CharacterHangerOffsetPosition;

		/// <summary>
		/// Places balloonsAtStart balloons row by row, starting from the outermost row and moving
		/// inward. The factory gets a layout parameter flagged as custom, because positions are set
		/// here. If a row reports no slots, an error is logged and placement stops.
		/// </summary>
		private void SetupBalloons() {
			balloons = new List<GameObject>();
			LayoutParameter lp = new LayoutParameter();
			lp.customLayout = true;
			(trialItemFactory as PositioningItemFactory).lastLayout = lp;
			int balloonsLeft = balloonsAtStart;
			// Called before the first CreateBalloon so the cached structure has already fixed
			// BalloonScale.
			int rowIndex = GetBalloonRowCount(balloonsAtStart) - 1;
			while (balloonsLeft > 0) {
				if (rowIndex < 0) {
					throw new InvalidOperationException("Invalid row index: " + rowIndex);
				}
				int balloonCountForRow = GetBalloonCountForRow(rowIndex, balloonsAtStart);
				//balloon count for row gives us either the full row or unfinished, never too little
				if (balloonCountForRow <= 0 && balloonsLeft > 0) {
					Debug.LogError("Row " + rowIndex + " doesn't have \"slots\" for balloons. Left: " + balloonsLeft);
					break;
				}
				int currentBalloonCount = Mathf.Min(balloonCountForRow, balloonsLeft);
				float distanceFromCenter = GetBalloonDistanceForRow(rowIndex, BalloonRadius);
				float balloonAngle = Mathf.Asin(BalloonRadius / distanceFromCenter) * 2;
				// Centres each row on straight up. For 3 balloons at 0.823 rad the angles are
				// −0.823, 0 and 0.823, and x = sin·d, y = cos·d place them on the arc above the
				// anchor.
				float balloonAngleStart = ((currentBalloonCount - 1) * -0.5f * balloonAngle);

				for (int i = 0; i < currentBalloonCount; ++i) {
					float cAngle = balloonAngleStart + i * balloonAngle;
					float x = Mathf.Sin(cAngle) * distanceFromCenter;
					float y = distanceFromCenter * Mathf.Cos(cAngle);

					BaseTrialObject balloon = CreateBalloon();
					balloon.transform.position = characterAnchor.transform.position + new Vector3(x, y, balloonZOffset);
					--balloonsLeft;
				}

				rowIndex--;
			}
			// The hinge is attached once, after every initial balloon exists.
			characterAnchor.GetComponent<CharacterHangerHinge>().AttachToBalloons(BalloonRadius);
		}

		/// <summary>
		/// Creates a balloon through the factory and adds it to the list. It starts disabled with
		/// hidden text and listens for clicks through the item behaviour. OriginalColor is replaced
		/// by the tinted color, so later color resets keep the lighting tint.
		/// </summary>
		private BaseTrialObject CreateBalloon() {
			BaseTrialObject balloonObject = trialItemFactory.CreateItem(null);
			balloons.Add(balloonObject.gameObject);
			balloonObject.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
			balloonObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
			balloonObject.TextEnabled = false;
			trialItemFactory.SetTrialItemParent(balloonObject.transform, false, true);
			Balloon balloon = balloonObject.GetComponent<Balloon>();
			balloon.hilighter.baseColor = balloon.OriginalColor * balloonColorTint;
			balloon.OriginalColor = balloon.hilighter.baseColor;
			balloon.Color = balloon.hilighter.baseColor;
			balloon.Scale = BalloonScale;

			return balloonObject;
		}

		/// <summary>
		/// The bird is switched to flying before the base class plays instructions and starts the
		/// trial.
		/// </summary>
		protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f) {
			aidingBird.Flying = true;
			base.PlayLevelInstructionsAndStartTrial(delay);
		}

		/// <summary>
		/// Adds one balloon to the cluster beside an end balloon of the outermost row that still
		/// has room. The balloon is placed at that row's distance and inflated in place. The method
		/// throws on an empty cluster because it needs neighbours to position the new balloon.
		/// </summary>
		private BaseTrialObject GenerateNewBalloon() {
			if (balloons.Count == 0) {
				throw new Exception("Invalid amount of balloons!");
			}
			//resolve row
			//find closest rows, based on row desitances from character pos...

			//generate list of distances to all rows
			int rowCount = GetBalloonRowCount(balloons.Count + 1);
			// Squared distances let the bucketing below compare against SqrMagnitude without
			// square roots.
			var rowDistances = new List<float>(rowCount);
			for (int i = 0; i < rowCount; ++i) {
				float distance = GetBalloonDistanceForRow(i, BalloonRadius);
				float distanceSqr = distance * distance;
				rowDistances.Add(distanceSqr);
			}

			//resolve closes rows to each balloon
			var closestRowBalloons = new Dictionary<int, List<GameObject>>();
			foreach (var rowBalloon in balloons) {
				float distSqr = Vector3.SqrMagnitude(rowBalloon.transform.position - characterAnchor.transform.position);
				int closestRowIndex = -1;
				for (int i = 0; i < rowDistances.Count; ++i) {
					// Bucket bounds are halfway between squared row distances, with the first and
					// last bounds open, so every balloon falls into some row. For rows at 0.5 and
					// 0.9 (squares 0.25 and 0.81), the boundary is 0.53, or about 0.728 units.
					float distLimitMax = i == (rowDistances.Count - 1) ? float.PositiveInfinity : rowDistances[i] + (rowDistances[i + 1] - rowDistances[i]) * 0.5f;
					float distLimitMin = i == 0 ? float.NegativeInfinity : rowDistances[i] - (rowDistances[i] - rowDistances[i - 1]) * 0.5f;

					if (distSqr >= distLimitMin && distSqr < distLimitMax) {
						closestRowIndex = i;
						break;
					}
				}

				List<GameObject> rowBucket = null;
				if (!closestRowBalloons.TryGetValue(closestRowIndex, out rowBucket)) {
					rowBucket = new List<GameObject>();
					closestRowBalloons[closestRowIndex] = rowBucket;
				}

				// Insertion keeps each bucket ordered by ascending x, so index 0 is the leftmost
				// balloon and the last index is the rightmost.
				bool foundPlace = false;
				for (int i = 0; i < rowBucket.Count; ++i) {
					if (rowBalloon.transform.position.x < rowBucket[i].transform.position.x) {
						rowBucket.Insert(i, rowBalloon);
						foundPlace = true;
						break;
					}
				}
				if (!foundPlace) {
					rowBucket.Add(rowBalloon);
				}
			}

			//generate new balloon...
			var topRowBalloon = closestRowBalloons.ContainsKey(rowCount - 1) ? closestRowBalloons[rowCount - 1] : new List<GameObject>();
			GameObject rightBalloon = null;
			GameObject leftBalloon = topRowBalloon.Count > 0 ? topRowBalloon[0] : null;
			int rowIndex = rowCount - 1; //default to top row
			// Scans from the outermost row inward. Full rows are skipped, and so is an empty row
			// whose outer neighbour is also empty. The first row not skipped is chosen, and a
			// random coin picks its leftmost or rightmost balloon as the neighbour. If every row
			// is skipped, the top row is used.
			for (int currentRow = rowCount - 1; currentRow >= 0; --currentRow) {
				if (currentRow < (rowCount - 1) && !closestRowBalloons.ContainsKey(currentRow) && !closestRowBalloons.ContainsKey(currentRow + 1)) {
					//don't place balloon if currentRow and currentRow +1 don't have balloons
					continue;
				}
				int maxBalloonCountForRow = GetBalloonCountForRow(currentRow, balloons.Count + 1);
				List<GameObject> balloonsInRow = null;
				if (closestRowBalloons.TryGetValue(currentRow, out balloonsInRow)) {
					if (balloonsInRow.Count >= maxBalloonCountForRow) {
						continue;
					} else if (RandRange.RandBool()) { //we can attach to left & right
						rightBalloon = null;
						leftBalloon = balloonsInRow[0];
					} else {
						rightBalloon = balloonsInRow[balloonsInRow.Count - 1];
						leftBalloon = null;
					}
				}
				rowIndex = currentRow;
				break;
			}

			BaseTrialObject newBalloon = CreateBalloon();
			float newBalloonRowDistance = GetBalloonDistanceForRow(rowIndex, BalloonRadius);
			Vector3 newBalloonDirection = Vector3.up;

			if ((rightBalloon != null) || (leftBalloon != null)) {
				var refBalloon = (rightBalloon != null) ? rightBalloon : leftBalloon;
				// The neighbour's Stub child's right axis (flipped for a left neighbour) marks the
				// contact point one radius out. The new balloon is aimed from the anchor through
				// that point in the XY plane.
				Vector3 hingePointHinting = refBalloon.transform.Find("Stub").right * ((rightBalloon != null) ? 1 : -1);
				Vector3 hingePoint = refBalloon.transform.position + hingePointHinting.normalized * BalloonRadius;
				newBalloonDirection = hingePoint - characterAnchor.transform.position;
				newBalloonDirection.z = 0f;
				newBalloonDirection.Normalize();

				newBalloon.transform.up = newBalloonDirection;
			}
			newBalloon.transform.position = characterAnchor.transform.position + (newBalloonDirection * newBalloonRowDistance) + new Vector3(0, 0, balloonZOffset);

			Balloon balloon = newBalloon.GetComponent<Balloon>();

			// Inflates over 0.75 s up to the balloon's current scale before the balloon is
			// attached to the hinge at the shared radius.
			StartCoroutine(balloon.Inflate(minBalloonRadiusLimit, balloon.Scale, 0.75f));
			characterAnchor.GetComponent<CharacterHangerHinge>().AttachBalloon(newBalloon.gameObject, BalloonRadius, null);
			return newBalloon;
		}

		protected override void OnDestroy() {
			LightmapManager.OnLightingChanged -= ApplyLighting;
			// Tweens are stopped only when a GoKitLite instance exists, so teardown does not
			// create one.
			if (GoKitLite.HasInstance) {
				GoKitLite.instance.stopAllTweens(false);
			}
			base.OnDestroy();
		}

		/// <summary>
		/// Assigns the active trial's items to balloons and plays the trial instruction. Outside
		/// regenerating mode the first target is moved to index 0. Balloons beyond the item count
		/// keep their previous state.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial() {
			SetTrialInstruction();
			List<TrialItem> items = activeTrial.Items;
			int trialItemCount = items.Count;

			if (!regenerateBalloons) {
				TrialItem tt = activeTrial.firstTarget;
				if (items.IndexOf(tt) != 0) {
					items.Remove(tt);
					items.Insert(0, tt);
				}
			}

			// The comparator compares c2's distance with c1's, so the list ends up ordered by
			// descending distance from the anchor. The farthest balloon therefore receives item 0,
			// which is the first target in non-regenerating mode.
			balloons.Sort(delegate (GameObject c1, GameObject c2) {
				Vector3 c1Pos = c2.transform.position - characterAnchor.transform.position;
				float c1Dist = c1Pos.sqrMagnitude;
				return c1Dist.CompareTo((c1.transform.position - characterAnchor.transform.position).sqrMagnitude);
			});
			List<TMP_Text> balloonTextObjects = new List<TMP_Text>();
			for (int i = 0; i < balloons.Count && i < items.Count; ++i) {
				if (i < trialItemCount) {
					GameObject balloon = balloons[i];

					TrialObject trialObject = balloon.GetComponent<TrialObject>();
					trialObject.Item = items[i];
					balloonTextObjects.Add(trialObject.text);
					trialObject.text.text = trialObject.Item.RichText;
					(trialItemFactory as ItemFactory).SetTrialItemEnabled(trialObject, true);

					balloon.name = trialObject.Item.name;
				}
			}

			if (balloonTextObjects.Count == 0) {
				Debug.LogError("Balloongame has 0 balloons left, and we're still trying to start a new trial. The level should already have ended.");
			}

			// Text on every assigned balloon is resized as one group.
			ItemTextResizer.NormalizeTextSizeTMP(balloonTextObjects, true);

			PlayTrialInstruction(0, null, false);
			return items;
		}

		internal void ClickCinematic(GameObject clickedBalloon, bool answerWasCorrect) {
			StartCoroutine(ClickCinematicRoutine(clickedBalloon, answerWasCorrect));
		}

		/// <summary>
		/// The routine waits one frame before recording targetBalloon. On a correct answer the
		/// balloon leaves the list first, so balloon counts seen during that frame already exclude
		/// it.
		/// </summary>
		private IEnumerator ClickCinematicRoutine(GameObject clickedBalloon, bool answerWasCorrect) {
			trialItemFactory.SetTrialItemParent(clickedBalloon.transform, false, true);
			if (answerWasCorrect) {
				balloons.Remove(clickedBalloon);
			}
			yield return null;
			targetBalloon = clickedBalloon;

			// Multiple-choice answers react at once: a correct answer pops the balloon and lowers
			// the hanger, and a wrong one turns it red and re-enables clicking after 1 s. Other
			// trials hand off to the bird dash, with levelAnimPlaying blocking the ending routine
			// until the dash callback clears it.
			if (activeTrial.IsMultipleChoice) {
				if (answerWasCorrect) {
					avatarAnimator.ResetTrigger("Correct");
					avatarAnimator.SetTrigger("Correct");
					DestroyBalloon(targetBalloon);
					GenerateBalloonAfterCorrectAnswer();
					CharacterHangerOffsetPosition += movementPerBalloon;
				} else {
					avatarAnimator.ResetTrigger("Wrong");
					avatarAnimator.SetTrigger("Wrong");
					StartCoroutine(targetBalloon.GetComponent<Balloon>().ChangeColors(Color.red, 0.75f));
					EventScheduler.Instance.ScheduleWeakEvent(setClickableAfterWrongListener, 1f);
				}
			} else {
				levelAnimPlaying = true;
				StartCoroutine(BirdDash(answerWasCorrect));
			}
		}

		private IEnumerator BirdDash(bool answerWasCorrect) {
			// For example, with a minimum delay of 0.75 and a dash time of 0.3, the routine waits
			// 0.45 s. When the dash time is longer, it dashes immediately.
			float delayBeforeDash = MinimumTrialEndingDelay - aidingBird.dashTime;
			if (delayBeforeDash > 0f) {
				yield return new WaitForSeconds(delayBeforeDash);
			}
			if (answerWasCorrect) {
				GenerateBalloonAfterCorrectAnswer();
				aidingBird.Dash(targetBalloon, true, correctDashListener, 0f);
			} else {
				// Turns the balloon red over the dash time, so it is fully red when the bird
				// arrives.
				StartCoroutine(targetBalloon.GetComponent<Balloon>().ChangeColors(Color.red, aidingBird.dashTime));
				aidingBird.Dash(targetBalloon, false, wrongDashListener, 0f);
			}
		}

		/// <summary>
		/// Spawns a replacement only in regenerating mode, before the level has ended, and while
		/// the count is within maxItems × itemCountMultiplier. For example, with a limit of 6 and
		/// one balloon already removed, a count of 5 passes.
		/// </summary>
		private void GenerateBalloonAfterCorrectAnswer() {
			if (regenerateBalloons && !levelEnded &&
				balloons.Count <= (currentLevel.settings.adaptationSettings.maxItems * currentLevel.settings.adaptationSettings.itemCountMultiplier)) {
				GenerateNewBalloon();
			}
		}


		/// <summary>
		/// Removes the balloon from the list, the hinge and the factory, then plays the explosion
		/// and sound. The hinge object is deactivated once no balloons remain.
		/// </summary>
		private void DestroyBalloon(GameObject targetBalloon, bool applyExplosionForce = true) {
			Vector3 exploPos = targetBalloon.transform.position;
			balloons.Remove(targetBalloon);
			CharacterHangerHinge hinge = characterAnchor.GetComponent<CharacterHangerHinge>();
			hinge.RemoveBalloon(targetBalloon);
			if (balloons.Count == 0) {
				hinge.gameObject.SetActive(false);
			}
			GameObject explosion = Instantiate(explosionPrefab, exploPos, targetBalloon.transform.rotation);
			SoundEngine.Instance.Play(balloonPop, 1, 1);
			Destroy(explosion, 1);
			(trialItemFactory as ItemFactory).RemoveItemObject(targetBalloon.GetComponent<BaseTrialObject>());
			Destroy(targetBalloon);
			if (applyExplosionForce) {
				// Balloons within 0.6 units are pushed outward with force 10 × (1 − d²/0.36). A
				// balloon 0.3 units away has d² = 0.09, so it gets a force of 7.5. The offset is
				// taken in 2D, so z differences are ignored.
				float blastRadiiSqr = 0.6f * 0.6f;
				for (int i = 0; i < balloons.Count; i++) {
					GameObject balloon = balloons[i];
					Vector2 dirOffset = (balloon.transform.position - exploPos);
					float distSqr = dirOffset.sqrMagnitude;
					if (distSqr > blastRadiiSqr) {
						continue;
					}
					float distBlend = 1f - (distSqr / blastRadiiSqr);
					dirOffset.Normalize();
					balloon.GetComponent<Rigidbody2D>().AddForce(dirOffset * 10f * distBlend);
				}
			}
		}

		/// <summary>
		/// Called through the correct dash listener. It pops the balloon, lowers the hanger one
		/// step and clears levelAnimPlaying so a waiting ending routine can continue.
		/// </summary>
		public void CorrectItemAnim(GameObject target, Vector2 direction) {
			if (targetBalloon != target) {
				throw new System.ArgumentException("Mismatching balloon targets: " + target + " & " + targetBalloon);
			}
			DestroyBalloon(targetBalloon);
			avatarAnimator.ResetTrigger("Correct");
			avatarAnimator.SetTrigger("Correct");
			CharacterHangerOffsetPosition += movementPerBalloon;
			levelAnimPlaying = false;
		}

		protected override void Update() {
			base.Update();
			// Eases the hanger every frame with a 0.2 s smooth time, so offset changes from pops
			// appear as a glide rather than a jump.
			characterHanger.transform.position = Vector3.SmoothDamp(
				characterHanger.transform.position,
				characterHangerOriginalPosition + new Vector3(0, CharacterHangerOffsetPosition, 0),
				ref CharacterHangerSpeed, 0.2f
			);
		}

		/// <summary>
		/// Called through the wrong dash listener. It plays the bird and balloon reactions and
		/// knocks the balloon using the bird's position as the force point. With ForceCorrect
		/// feedback, clicking is re-enabled only after the bird's dazed time.
		/// </summary>
		public void WrongItemAnim(GameObject target, Vector2 direction) {
			if (targetBalloon != target) {
				throw new System.ArgumentException("Mismatching balloon targets: " + target + " & " + targetBalloon);
			}

			StartCoroutine(aidingBird.GetComponent<BirdScript>().WrongAnswerAnimation());

			SoundEngine.Instance.Play(boingSound, 1, 1);
			StartCoroutine(targetBalloon.GetComponent<Balloon>().BalloonDownScaling());
			avatarAnimator.ResetTrigger("Wrong");
			avatarAnimator.SetTrigger("Wrong");

			targetBalloon.GetComponent<Rigidbody2D>().AddForceAtPosition(direction * 10f, aidingBird.gameObject.transform.position);
			if (trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect) {
				EventScheduler.Instance.ScheduleWeakEvent(setClickableAfterWrongListener, aidingBird.dazedAfterWrong);
			} else {
				SetClickableAfterWrong();
			}
		}

		private void SetClickableAfterWrong() {
			if (afterWrongAnwerAnimations != null) {
				afterWrongAnwerAnimations();
			}
		}

		/// <summary>
		/// Waits for any running balloon animation to finish, then claims levelAnimPlaying. A
		/// finished cluster plays the plain end cinematic, while leftover balloons get the
		/// bird-flock version, which pops them through BalloonHitHandler. Skipped levels play no
		/// cinematic.
		/// </summary>
		protected override IEnumerator PlayEndingAnimationRoutine() {
			while (levelAnimPlaying) {
				yield return null;
			}
			levelAnimPlaying = true;
			if (!levelWasSkipped && cinematic != null) {
				if (balloons.Count == 0) {
					yield return StartCoroutine(cinematic.LevelEndCinematic());
				} else {
					yield return StartCoroutine(cinematic.LevelEndCinematicWithBirdFlock(BalloonHitHandler));
				}
			} else {
				yield return null;
			}
		}

		/// <summary>
		/// Pops balloons without the blast while more than one remains, and hands the last one to
		/// LastItemAnim. In regenerating mode movementPerBalloon is 0, so it is derived here from
		/// the remaining count. For example, a gap of −5 with 5 balloons gives −1 per balloon.
		/// </summary>
		public void BalloonHitHandler(GameObject balloon, Vector2 direction) {
			if (balloons.Count > 1) {
				if (regenerateBalloons && movementPerBalloon <= 0f) {
					movementPerBalloon = ((groundLevelTarget.transform.position.y - characterHanger.transform.position.y) / balloons.Count);
				}
				DestroyBalloon(balloon, false);
				CharacterHangerOffsetPosition += movementPerBalloon;
			} else {
				LastItemAnim(balloon, direction);
			}
		}

		/// <summary>
		/// Sets the offset absolutely rather than adding to it, so the hanger's target is exactly
		/// the ground height however many steps came before.
		/// </summary>
		public void LastItemAnim(GameObject target, Vector2 direction) {
			DestroyBalloon(target, false);
			CharacterHangerOffsetPosition = groundLevelTarget.transform.position.y - characterHangerOriginalPosition.y;
		}
	}
}
