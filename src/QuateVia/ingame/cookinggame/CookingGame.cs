/*
 * Runs a recipe-cooking trial game in which each trial shows ingredient and tool buttons for one
 * recipe step, and the Done button grades the selection against that step's required and optional
 * targets. Start plays the level instructions and an optional chef dialogue before the trial
 * behaviour starts a trial, which calls GenerateTrial to rebuild the buttons and recipe-step dots.
 * After grading, a chain of coroutines plays cooking timelines on the player avatar, chosen by the
 * selected tool, then a correct or wrong reaction, and clears trialAnimPlaying at the end. Soup
 * height and colour are shared state: the routines raise soupLevel and write four material colour
 * layers, and Update eases the visible surface toward soupLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.pets;
using QuateVia.sound;
using QuateVia.user;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using ExtensionMethods = ExtensionMethods;
using QuateVia.adventuremap;

namespace QuateVia.ingame.cookinggame {
	public class CookingGame : BaseTrialGame {

		[Header("CookingGame")]
		[SerializeField] private CanvasGroup levelCanvasGroup = null;
		[SerializeField] private GameObject banner = null;
		[SerializeField] private TMP_Text bannerText = null;
		[SerializeField] private GameObject itemsPanel = null;
		[SerializeField] private GameObject ingredientsPanel = null;
		[SerializeField] private GameObject toolsPanel = null;
		[SerializeField] private GameObject thoughtBubblesPanel = null;
		[SerializeField] private Button doneButton = null;
		[Space]
		[SerializeField] private GameObject recipeStepDotModel = null;
		[SerializeField] private Transform recipeSteps = null;
		[Space]
		[SerializeField] private GameObject ingredientButtonPrefab = null;
		[SerializeField] private GameObject toolButtonPrefab = null;
		[SerializeField] private CookingTools cookingTools = null;

		[Header("Animations")]
		[SerializeField] private TimelineAsset addIngredientPlayable = null;
		[SerializeField] private GameObject ingredientPlaceholder = null;
		[SerializeField] private TimelineAsset throwIngredientsPlayable = null;
		[SerializeField] private TimelineAsset stirThePotPlayable = null;
		[SerializeField] private TimelineAsset grateIngredientPlayable = null;
		[SerializeField] private SoundSet splashSounds = null;
		/// <summary>
		/// The recipe step dot of the current step gets currentStepColor when a trial is generated,
		/// then the correct or wrong colour after grading.
		/// </summary>
		[SerializeField] private Color currentStepColor = Color.white;
		[SerializeField] private Color correctStepColor = Color.green;
		[SerializeField] private Color wrongStepColor = Color.red;
		[SerializeField] private float ingredientSpriteScale = 1f;
		/// <summary>
		/// Armed for each ingredient by AddIngredientsRoutine and cleared by Update at the first
		/// splash, so each dropped ingredient makes at most one splash sound and ripple.
		/// </summary>
		private bool needToPlaySplashSound = false;
		/// <summary>
		/// Object returned by WearItem for the tool in the avatar's hand; BindAvatarTimelineAndPlay
		/// binds it to any timeline track named Tool, so it must be set before the timeline is
		/// bound.
		/// </summary>
		private GameObject currentToolObject = null;
		/// <summary>
		/// Played in rotation; CorrectAnswerAnimationRoutine gives indices 0, 1 and 2 their own
		/// expressions, so the order of the entries matters.
		/// </summary>
		[SerializeField] private TimelineAsset[] correctAnimations = null;
		/// <summary>
		/// Read with the same index as wrongEffects, so it needs at least as many entries; a null
		/// entry plays the effect without an avatar reaction.
		/// </summary>
		[SerializeField] private TimelineAsset[] wrongAnimations = null;
		/// <summary>
		/// Chosen by score in PlayEndingAnimationRoutine: index 0 for a poor result, 1 for a
		/// middling one and 2 for a strong one, so three entries are needed.
		/// </summary>
		[SerializeField] private TimelineAsset[] endingAnimations = null;
		[SerializeField] private QuateVia.avatar.items.WearableItem spoonItem = null;

		[Header("Chef")]
		[SerializeField] private GameObject chefAvatar = null;
		private BaseAvatarExpressions chefExpressions = null;

		[Header("Soup")]
		[SerializeField] private Renderer soupRenderer = null;
		[SerializeField] private AudioClip cookingSound = null;
		[SerializeField] private Transform soupLevelTransform = null;
		[SerializeField] private float soupMinY = 0f;
		private Vector3 soupMaxPosition = Vector3.zero;
		[SerializeField] private AnimationCurve soupScaleCurve = AnimationCurve.Constant(0f, 1f, 1f);
		[Range(0f, 1f)]
		public float soupLevel = 1f;
		[SerializeField] private ParticleSystem rippleParticles = null;
		private float currentSoupLevel = 0f;
		private float soupLevelVelo = 0f;

		[Header("Effects")]
		[SerializeField] private ParticleSystem maskingParticles = null;
		[SerializeField] private ParticleSystem choppingParticles = null;
		[SerializeField] private ParticleSystem gratingParticles = null;
		[SerializeField] private PlayableDirector[] wrongEffects = null;
		[SerializeField] private NamedColors namedColors = null;
		[SerializeField] private AudioSource effectAudioSource = null;
		[SerializeField] private Projector splatProjector = null;
		private Material splatMaterial = null;
		[SerializeField] private Color sicklyGreenColor = Color.green;
		[SerializeField] private Color burntColor1 = Color.black;
		[SerializeField] private Color burntColor2 = Color.black;
		[SerializeField] private ParticleSystem soupSplashParticles = null;

		/// <summary>
		/// Rotating indices, randomised in Start so the first wrong effect, correct animation and
		/// soup colour layer vary between sessions; each use post-increments them and takes the
		/// value modulo the array length or 4.
		/// </summary>
		private int wrongEffectIndex;
		private int correctAnimIndex;
		private int colorAddIndex;

		private List<CookingTrialObject> trialItems = new List<CookingTrialObject>();
		private List<CookingTrialObject> ingredients = new List<CookingTrialObject>();
		private List<CookingTrialObject> tools = new List<CookingTrialObject>();
		private PlayableDirector avatarDirector = null;

		private CookingGameAdaptation cookingAdaptation;
		private bool recipeStepsCreated = false;

		/// <summary>
		/// Returns a bare level named CookingGame with no further settings.
		/// </summary>
		public override GameLevel GetLevelForTesting() {
			var level = new GameLevel("CookingGame");

			return level;
		}

		protected override void Start() {
			base.Start();

			SetBannerVisible(false);
			doneButton.interactable = false;
			doneButton.onClick.AddListener(DoneButtonClicked);

			// The avatar's own director plays every cooking timeline; game-time updates make those
			// timelines follow Time.timeScale.
			avatarDirector = playerAvatar.GetComponentInChildren<PlayableDirector>();
			avatarDirector.timeUpdateMode = DirectorUpdateMode.GameTime;

			ingredientPlaceholder.SetActive(false);
			splatProjector.gameObject.SetActive(false);

			// The projector material is copied so the splat colour set by the wrong-answer effect
			// changes only this copy; OnDestroy destroys it.
			splatMaterial = Instantiate(splatProjector.material);
			splatProjector.material = splatMaterial;

			wrongEffectIndex = Random.Range(0, wrongEffects.Length);
			correctAnimIndex = Random.Range(0, correctAnimations.Length);
			// Picks which of the four soup colour layers the first AddColorToSoup call writes.
			colorAddIndex = Random.Range(0, 4);

			cookingAdaptation = adaptation as CookingGameAdaptation;
			// The scene's placement of the soup surface is taken as the full level before the
			// level is reset to empty; currentSoupLevel is reset too so the soup does not ease
			// down from a full pot.
			soupMaxPosition = soupLevelTransform.localPosition;
			soupLevel = currentSoupLevel = 0f;

			foreach (var effect in wrongEffects) {
				effect.gameObject.SetActive(false);
			}

			chefExpressions = chefAvatar.GetComponent<BaseAvatarExpressions>();

			PlayLevelInstructionsAndStartTrial(0.2f);
			// Lets a cancelled trial hide the banner and panels.
			trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
		}

		protected override void OnDestroy() {
			Destroy(splatMaterial);
			base.OnDestroy();
		}

		protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f) {
			// freeze the timer during instructions
			pauseTimeOutTimer = true;

			EventScheduler.Instance.ScheduleEvent(() => {
				PlayLevelInstructions(delegate {
					// log!
					if (playingLevelInstructions && GameSettings.logging.fullLogs) {
						GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
					}

					playingLevelInstructions = false;
					DisplayIntroAndStartTrial();
				});
			}, delay);
		}

		/// <summary>
		/// Shows a random intro line as a chef dialogue when intro texts and a conversation system
		/// exist; every path ends by unpausing the timeout timer and starting the trial after 0.5
		/// seconds, and the dialogue path also restores the exit button it hid.
		/// </summary>
		private void DisplayIntroAndStartTrial() {
			if (cookingAdaptation.IntroTexts != null && cookingAdaptation.IntroTexts.Count > 0 && ConversationSystem.HasInstance) {
				var conversation = ConversationSystem.Instance;
				string introText = cookingAdaptation.IntroTexts[Random.Range(0, cookingAdaptation.IntroTexts.Count)];
				// The word RECIPE in the text is replaced with the current recipe's name, which
				// also becomes the dialogue title below.
				introText = introText.Replace("RECIPE", cookingAdaptation.CurrentRecipe.name);

				EventScheduler.Instance.ScheduleNextFrame(() => exitButton.SetActive(false));

				EventScheduler.Instance.ScheduleEvent(() => {
					// If the text cannot be parsed as dialogue, the trial starts at once instead
					// of waiting for a conversation to end.
					if (!conversation.ParseDialogue("(title=" + cookingAdaptation.CurrentRecipe.name + ") " + introText)) {
						pauseTimeOutTimer = false;
						exitButton.SetActive(true);
						trialBehaviour.StartTrial(0.5f);
					} else {
						conversation.SetParticipantPortraits(chefAvatar, playerAvatar.gameObject);
						conversation.BeginConversation(delegate {
							pauseTimeOutTimer = false;
							exitButton.SetActive(true);
							trialBehaviour.StartTrial(0.5f);
						});
					}
				}, 0.5f);

			} else {
				pauseTimeOutTimer = false;
				trialBehaviour.StartTrial(0.5f);
			}
		}

		/// <summary>
		/// Rebuilds the UI for the active trial on each call; the step dots are created only once
		/// per game, the ingredient and tool buttons on every trial.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial() {
			GameObject dot;
			if (!recipeStepsCreated) {
				// One dot is appended per recipe step; then the child at index 0, which precedes
				// the new dots, is removed, so index i addresses the dot of step i when
				// recipeSteps held one child beforehand.
				for (int c = 0; c < cookingAdaptation.CurrentRecipe.steps.Count; c++) {
					dot = Instantiate(recipeStepDotModel, recipeSteps);
				}
				DestroyImmediate(recipeSteps.GetChild(0).gameObject);
				recipeStepsCreated = true;
			}
			// Tints the dot of the current step; DoneButtonClicked later recolours this dot by
			// reading the step index minus one.
			dot = recipeSteps.GetChild(cookingAdaptation.CurrentRecipeStepIndex).gameObject;
			if (dot != null) {
				dot.GetComponent<Image>().color = currentStepColor;
			}

			var trial = activeTrial.Items;

			var ingredientsPanelTransform = ingredientsPanel.transform;
			// Children are destroyed from last to first with DestroyImmediate, so childCount and
			// the remaining indices stay valid while the panel is emptied.
			for (var j = ingredientsPanelTransform.childCount - 1; j >= 0; j--) {
				var child = ingredientsPanelTransform.GetChild(j);
				DestroyImmediate(child.gameObject);
			}

			var toolsPanelTransform = toolsPanel.transform;
			for (var j = toolsPanelTransform.childCount - 1; j >= 0; j--) {
				var child = toolsPanelTransform.GetChild(j);
				DestroyImmediate(child.gameObject);
			}

			// Tool buttons share this toggle group, so selecting one tool turns off any other.
			var toolToggleGroup = toolsPanel.GetComponent<ToggleGroup>();

			trialItems.Clear();
			ingredients.Clear();
			tools.Clear();

			foreach (var item in trial) {
				GameObject obj = null;
				CookingTrialObject trialObject = null;
				var recipeItem = cookingAdaptation.GetRecipeItem(item.name);
				// MODEL items become ingredient buttons showing the item's image; SELECTION items
				// become tool buttons whose icon comes from the cooking tool matching the recipe
				// item's toolID, left without an icon when no tool matches.
				if (item.itemType == ItemType.MODEL) {
					obj = Instantiate(ingredientButtonPrefab, ingredientsPanelTransform);
					trialObject = obj.GetComponent<CookingTrialObject>();
					ingredients.Add(trialObject);
					trialObject.SetIcon(item.Image);
				} else if (item.itemType == ItemType.SELECTION) {
					obj = Instantiate(toolButtonPrefab, toolsPanelTransform);
					trialObject = obj.GetComponent<CookingTrialObject>();
					trialObject.toggle.group = toolToggleGroup;
					tools.Add(trialObject);
					var toolObject = cookingTools.Get(recipeItem.toolID);
					if (toolObject != null) {
						trialObject.SetIcon(toolObject.buttonSprite);
					}
				}

				obj.name = item.name;

				trialObject.Item = item;

				// A button without an icon shows the item's name instead.
				if (trialObject.HasIcon) {
					trialObject.TextEnabled = false;
				} else {
					trialObject.text.text = item.name;
					trialObject.TextEnabled = true;
				}

				trialItems.Add(trialObject);

				// Old listeners are removed before the new one is added; the lambda captures this
				// iteration's own trialObject, so each toggle reports its own button.
				trialObject.toggle.onValueChanged.RemoveAllListeners();

				trialObject.toggle.onValueChanged.AddListener((bool selected) => ItemSelected(trialObject, selected));

				trialObject.RecipeItem = cookingAdaptation.GetRecipeItem(item.name);
			}

			foreach (var effect in wrongEffects) {
				effect.gameObject.SetActive(false);
			}

			bannerText.text = activeTrial.TextInstruction;
			SetBannerVisible(true);
			levelCanvasGroup.interactable = true;
			// Done stays disabled until ItemSelected sees at least one ingredient selected.
			doneButton.interactable = false;
			return trial;
		}

		protected override void Update() {
			base.Update();

			// Soup and splash work is skipped while time is stopped and deltaTime is zero.
			if (Time.deltaTime > 0f) {
				// SmoothDamp with a 0.5 second smoothing time moves the drawn level toward
				// soupLevel, so a share added all at once still rises gradually.
				currentSoupLevel = Mathf.SmoothDamp(currentSoupLevel, soupLevel, ref soupLevelVelo, 0.5f);
				UpdateSoupLevel(currentSoupLevel);

				// A splash fires only after the add timeline has run past one second and the
				// placeholder has dropped below 0.1 units above the soup surface.
				if (needToPlaySplashSound && ingredientPlaceholder.activeSelf) {
					if (avatarDirector.time > 1f) {
						if (ingredientPlaceholder.transform.position.y < soupLevelTransform.position.y + 0.1f) {
							needToPlaySplashSound = false;
							SoundEngine.Instance.Play(splashSounds, 1f, Random.Range(0.9f, 1.1f));

							var emission = new ParticleSystem.EmitParams();
							var pos = ingredientPlaceholder.transform.position;
							pos.y = soupLevelTransform.position.y + 0.01f;
							pos.z -= 0.1f;
							// The ripple is placed just above the surface at the ingredient's
							// position, converted into the ripple system's local space, and
							// emitted as a single particle.
							emission.position = rippleParticles.transform.InverseTransformPoint(pos);
							emission.startSize = 0.7f;
							emission.startLifetime = 1f;
							emission.startColor = Color.white;
							rippleParticles.Emit(emission, 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Level 0 puts the surface at soupMinY and level 1 at soupMaxPosition, keeping x and z;
		/// with soupMinY 0 and a full height of 2, level 0.25 gives y 0.5. The uniform scale is
		/// read from soupScaleCurve at the same level.
		/// </summary>
		private void UpdateSoupLevel(float level) {
			var soupMinPosition = new Vector3(soupMaxPosition.x, soupMinY, soupMaxPosition.z);
			soupLevelTransform.localPosition = Vector3.Lerp(soupMinPosition, soupMaxPosition, level);

			float newScale = soupScaleCurve.Evaluate(level);
			soupLevelTransform.localScale = new Vector3(newScale, newScale, newScale);
		}

		/// <summary>
		/// Only a cancelled result hides the banner here; correct and wrong answers hide it from
		/// their own animation routines.
		/// </summary>
		private void OnTrialEnding() {
			if (trialResultBefore == TrialResult.Canceled || trialResult == TrialResult.Canceled) {
				SetBannerVisible(false);
			}
		}

		/// <summary>
		/// Only ingredient toggles are counted, so selecting a tool alone leaves Done disabled.
		/// </summary>
		private void ItemSelected(CookingTrialObject obj, bool isSelected) {
			int selectionCount = ingredients.CountHowMany(delegate (CookingTrialObject it) {
				return it.toggle.isOn;
			});
			doneButton.interactable = selectionCount > 0;

			// The button's pulse runs for as long as it is selected.
			obj.GetComponentInChildren<PulseAnimation>().enabled = isSelected;

			// play a sound effect only when getting focus from the user
			if (!trialBehaviour.trialAnimPlaying) {
				SoundEngine.Instance.PlayClickEffect();
			}
		}

		/// <summary>
		/// Grades the selection, fires the result events, ends the trial, recolours the step dot
		/// and starts the cooking routine chosen by the selected tool.
		/// </summary>
		public void DoneButtonClicked() {
			bool isCorrect = true;
			var currentStep = cookingAdaptation.CurrentRecipeStep;

			// Any selected item that is not a target fails the answer without checking the
			// targets.
			int distractorsSelected = trialItems.CountHowMany((CookingTrialObject it) => {
				return !it.Item.isTarget && it.IsSelected;
			});
			print(" distractors selected: " + distractorsSelected);
			if (distractorsSelected > 0) {
				isCorrect = false;
			}

			if (isCorrect) {
				bool allCorrect = true;
				int optionalTargets = 0;
				int selectedOptionalTargets = 0;
				foreach (var trialItem in trialItems) {
					if (trialItem.Item.isTarget) {
						bool selectionOK = false;
						// An optional target is acceptable whether selected or not and is only
						// counted; any other target must be selected and be listed in the step's
						// required targets.
						if (currentStep.optionalTargets.Contains(trialItem.RecipeItem)) {
							optionalTargets++;
							if (trialItem.IsSelected) {
								selectedOptionalTargets++;
							}
							selectionOK = true;
						} else {
							if (trialItem.IsSelected) {
								if (currentStep.targets.Contains(trialItem.RecipeItem)) {
									selectionOK = true;
								}
							}
						}
						print(" target: " + trialItem.RecipeItem + ", OK: " + selectionOK + ", optional: " + currentStep.optionalTargets.Contains(trialItem.RecipeItem));

						if (!selectionOK) {
							allCorrect = false;
							break;
						}
					}
				}
				// At least one optional target must be picked when the step has any. With required
				// A and optional B and C, selecting A and B passes (1 of 2 optional), while
				// selecting only A fails (0 of 2).
				if (optionalTargets > 0 && selectedOptionalTargets <= 0) {
					allCorrect = false;
				}
				print("All targets OK: " + allCorrect + ", optional targets: " + selectedOptionalTargets + "/" + optionalTargets);
				isCorrect = allCorrect;
			}

			// Input is blocked and trialAnimPlaying set before the result events fire; the correct
			// or wrong animation routine clears trialAnimPlaying when it finishes.
			levelCanvasGroup.interactable = false;
			trialBehaviour.trialAnimPlaying = true;
			if (isCorrect) {
				CorrectClicked(doneButton.gameObject);
				foreach (var trialItem in trialItems) {
					if (trialItem.IsSelected) {
						HighlightPoint(trialItem.gameObject, true, false);
					}
				}
			} else {
				WrongClicked(doneButton.gameObject);
			}

			if (chefExpressions != null) {
				if (!isCorrect) {
					chefExpressions.SetRandomAngryExpression(2f);
				} else {
					chefExpressions.SetRandomHappyExpression(2f);
				}
			}

			UpdateTrialResult(isCorrect);

			var selectedItems = new List<string>();
			foreach (var trialItem in trialItems) {
				if (trialItem.IsSelected) {
					selectedItems.Add(trialItem.Item.loggingName);
				}
			}
			itemBehaviour.itemEvents.InvokeTrialSelectedEvent(selectedItems.ListToString(","), isCorrect);

			trialBehaviour.EndTrial();

			// Picks the dot of the step just answered only if the calls above have advanced
			// CurrentRecipeStepIndex by one.
			var recipeStepDot = recipeSteps.GetChild(cookingAdaptation.CurrentRecipeStepIndex - 1);
			if (recipeStepDot != null) {
				recipeStepDot.GetComponent<Image>().color = isCorrect ? correctStepColor : wrongStepColor;
			}
			// Tool buttons share a toggle group, so at most one selected tool is found; its sound
			// plays now and it decides which cooking routine runs.
			var tool = trialItems.Find(i => i.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Tool && i.IsSelected);

			if (tool != null) {
				var toolObject = cookingTools.Get(tool.RecipeItem.toolID);
				if (toolObject != null && toolObject.audio != null) {
					SoundEngine.Instance.Play(toolObject.audio);
				}
			}

			if (!isCorrect) {
				StartCoroutine(WrongAnswerAnimationRoutine(tool));
			} else {
				StartCoroutine(CorrectAnswerAnimationRoutine(tool));
			}
		}

		/// <summary>
		/// Drops the selected ingredients into the pot one at a time, adding each one's colour and
		/// a share of the soup level, then stirs with the tool if one was given.
		/// </summary>
		IEnumerator AddIngredientsRoutine(CookingGameAdaptation.RecipeItem tool) {
			float soupDelta = 1f / cookingAdaptation.CurrentRecipe.steps.Count;
			int count = trialItems.CountHowMany(i => i.IsSelected && i.HasIcon && i.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient);
			// With no selected ingredient that has an icon, the whole step's share is added at
			// once; otherwise each drop adds an equal part, e.g. 4 steps and 2 ingredients give
			// 0.25 per step and 0.125 per ingredient.
			if (count <= 0) {
				soupLevel += soupDelta;
			}

			foreach (var item in trialItems) {
				// Unselected, icon-less and tool items are skipped, and skipped ingredients get
				// their toggle turned off so none stay selected.
				if (!item.IsSelected || !item.HasIcon || item.RecipeItem.type != CookingGameAdaptation.RecipeItemType.Ingredient) {
					if (item.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient) {
						item.toggle.isOn = false;
					}
					continue;
				}

				var renderer = ingredientPlaceholder.GetComponentInChildren<SpriteRenderer>(true);
				renderer.sprite = item.GetIcon();
				// The sprite is scaled so its longer side equals ingredientSpriteScale; a 2 by 1
				// unit sprite with scale 1 gets a scale of 0.5.
				var spriteScale = ingredientSpriteScale / Mathf.Max(renderer.sprite.bounds.size.x, renderer.sprite.bounds.size.y);
				renderer.transform.localScale = new Vector3(spriteScale, spriteScale, spriteScale);
				renderer.gameObject.SetActive(true);
				var autoRot = renderer.GetComponent<AutoRotation>();
				renderer.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-15f, 15f));
				if (autoRot != null) {
					autoRot.autoRotationSpeed = new Vector3(0, 0, Random.Range(-15f, 15f));
				}

				needToPlaySplashSound = true;

				BindAvatarTimelineAndPlay(avatarDirector, addIngredientPlayable);

				// Each ingredient waits for the whole add timeline before it is deselected and its
				// colour goes into the soup, so ingredients drop one after another.
				yield return new WaitForSeconds((float) addIngredientPlayable.duration);

				item.toggle.isOn = false;

				var col = namedColors.ParseColor(item.RecipeItem.color);
				AddColorToSoup(col);

				if (count > 0) {
					soupLevel += soupDelta / count;
				}
			}

			// With a tool the avatar wears it for the stir timeline and removes it from the left
			// hand afterwards; without one only the cooking sound plays for a second.
			if (tool != null) {
				var toolInfo = cookingTools.Get(tool.toolID);
				if (toolInfo != null && toolInfo.wearableItem != null) {
					currentToolObject = playerAvatar.WearItem(toolInfo.wearableItem.gameObject);
				}

				BindAvatarTimelineAndPlay(avatarDirector, stirThePotPlayable);

				yield return new WaitForSeconds((float) stirThePotPlayable.duration);

				playerAvatar.UnWearItem(AvatarSlot.leftHandItem);
				currentToolObject = null;
			} else {
				SoundEngine.Instance.Play(cookingSound);
				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// Runs for a grater, so tool must be non-null. The soup share works as in
		/// AddIngredientsRoutine, but the tool is worn for the whole loop and removed from the
		/// right hand at the end.
		/// </summary>
		IEnumerator GrateIngredientsRoutine(CookingGameAdaptation.RecipeItem tool) {
			float soupDelta = 1f / cookingAdaptation.CurrentRecipe.steps.Count;
			int count = trialItems.CountHowMany(i => i.IsSelected && i.HasIcon && i.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient);
			if (count <= 0) {
				soupLevel += soupDelta;
			}

			var toolInfo = cookingTools.Get(tool.toolID);
			if (toolInfo != null && toolInfo.wearableItem != null) {
				currentToolObject = playerAvatar.WearItem(toolInfo.wearableItem.gameObject);
			}

			var colors = new List<Color>();

			var main = maskingParticles.main;
			// Masking particles start 1.5 seconds after each Play call.
			main.startDelay = 1.5f;

			foreach (var item in trialItems) {
				if (!item.IsSelected || !item.HasIcon || item.RecipeItem.type != CookingGameAdaptation.RecipeItemType.Ingredient) {
					if (item.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient) {
						item.toggle.isOn = false;
					}
					continue;
				}

				maskingParticles.gameObject.SetActive(true);
				maskingParticles.Play();

				colors.Clear();
				colors.Add(namedColors.ParseColor(item.RecipeItem.color));
				// Grating particles in the ingredient's colour begin at 60% of the grate timeline
				// and emit every 0.07 seconds for 0.8 seconds.
				StartCoroutine(ChoppingParticlesRoutine(colors, 0.8f, 0.07f, (float) grateIngredientPlayable.duration * 0.6f, false));

				var renderer = ingredientPlaceholder.GetComponentInChildren<SpriteRenderer>(true);
				renderer.sprite = item.GetIcon();
				var spriteScale = ingredientSpriteScale / Mathf.Max(renderer.sprite.bounds.size.x, renderer.sprite.bounds.size.y);
				renderer.transform.localScale = new Vector3(spriteScale, spriteScale, spriteScale);
				renderer.gameObject.SetActive(true);
				var autoRot = renderer.GetComponent<AutoRotation>();
				renderer.transform.localEulerAngles = new Vector3(0, 0, Random.Range(-15f, 15f));
				if (autoRot != null) {
					autoRot.autoRotationSpeed = new Vector3(0, 0, Random.Range(-15f, 15f));
				}

				BindAvatarTimelineAndPlay(avatarDirector, grateIngredientPlayable);

				yield return new WaitForSeconds((float) grateIngredientPlayable.duration);

				var col = namedColors.ParseColor(item.RecipeItem.color);
				AddColorToSoup(col);

				item.toggle.isOn = false;

				if (count > 0) {
					soupLevel += soupDelta / count;
				}
			}

			playerAvatar.UnWearItem(AvatarSlot.rightHandItem);
			currentToolObject = null;
		}

		/// <summary>
		/// Runs for a knife: all selected ingredients with icons appear together in the SpriteGroup
		/// instead of one at a time, and the soup rises by one full step at the end however many
		/// were thrown.
		/// </summary>
		IEnumerator ThrowIngredientsRoutine(CookingGameAdaptation.RecipeItem tool) {
			maskingParticles.gameObject.SetActive(true);
			var main = maskingParticles.main;
			main.startDelay = 2.05f;
			maskingParticles.Play();

			var renderer = ingredientPlaceholder.GetComponentInChildren<SpriteRenderer>(true);
			var spriteGroup = ingredientPlaceholder.GetComponentInChildren<SpriteGroup>(true);

			var sprites = new List<Sprite>(trialItems.Count);
			foreach (var item in trialItems) {
				if (!item.IsSelected || !item.HasIcon || item.RecipeItem.type != CookingGameAdaptation.RecipeItemType.Ingredient) { continue; }
				sprites.Add(item.GetIcon());
			}
			spriteGroup.SetSprites(sprites);

			spriteGroup.gameObject.SetActive(true);
			renderer.gameObject.SetActive(false);

			// The avatar's eyes follow the placeholder from 0.7 seconds in until the timeline
			// finishes.
			EventScheduler.Instance.ScheduleEvent(() => {
				playerAvatar.GetComponent<EyeFollower>().lookAt = ingredientPlaceholder.transform;
			}, 0.7f);

			var autoRot = renderer.GetComponent<AutoRotation>();
			renderer.transform.localEulerAngles = Vector3.zero;
			if (autoRot != null) {
				autoRot.autoRotationSpeed = Vector3.zero;
			}

			var colors = new List<Color>();

			// Colours come from each selected ingredient with a non-empty colour name, whether or
			// not it has an icon.
			foreach (var item in trialItems) {
				if (item.IsSelected) {
					var recipeItem = item.RecipeItem;
					if (recipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient && !string.IsNullOrEmpty(recipeItem.color)) {
						colors.Add(namedColors.ParseColor(recipeItem.color));
					}
				}
			}

			if (colors.Count > 0) {
				StartCoroutine(ChoppingParticlesRoutine(colors, 0.7f, 0.07f, (float) throwIngredientsPlayable.duration * 0.675f));
			}

			var toolInfo = cookingTools.Get(tool.toolID);
			if (toolInfo != null && toolInfo.wearableItem != null) {
				currentToolObject = playerAvatar.WearItem(toolInfo.wearableItem.gameObject);
			}

			BindAvatarTimelineAndPlay(avatarDirector, throwIngredientsPlayable);

			yield return new WaitForSeconds((float) throwIngredientsPlayable.duration);

			playerAvatar.GetComponent<EyeFollower>().lookAt = null;
			spriteGroup.gameObject.SetActive(false);

			foreach (var item in trialItems) {
				if (item.IsSelected && item.RecipeItem.type == CookingGameAdaptation.RecipeItemType.Ingredient) {
					item.toggle.isOn = false;
				}
			}

			playerAvatar.UnWearItem(AvatarSlot.leftHandItem);
			currentToolObject = null;

			// The soup has four colour layers, so at most four colours are added; each call writes
			// the next layer in turn.
			if (colors.Count > 0) {
				for (var i = 0; i < colors.Count; i++) {
					if (i >= 4) { break; }
					AddColorToSoup(colors[i]);
				}
			}

			SoundEngine.Instance.Play(cookingSound);
			soupLevel += 1f / cookingAdaptation.CurrentRecipe.steps.Count;
		}

		/// <summary>
		/// Holds the avatar's Cooking animator flag true while a cooking routine runs. The tool's
		/// toolID, compared without case, picks the routine: knife throws, grater grates, and any
		/// other tool or no tool adds ingredients one by one.
		/// </summary>
		IEnumerator TriggerCookAnimationRoutine(CookingTrialObject currentTool) {

			playerAvatar.GetAnimator().SetBool("Cooking", true);

			yield return new WaitForSeconds(0.5f);

			bool animPlayed = false;
			if (currentTool != null) {
				var tool = currentTool.RecipeItem.toolID;
				if (tool.EqualsIgnoreCase("knife")) {
					animPlayed = true;
					yield return StartCoroutine(ThrowIngredientsRoutine(currentTool.RecipeItem));
				} else if (tool.EqualsIgnoreCase("grater")) {
					animPlayed = true;
					yield return StartCoroutine(GrateIngredientsRoutine(currentTool.RecipeItem));
				}
			}

			if (!animPlayed) {
				yield return StartCoroutine(AddIngredientsRoutine(currentTool != null ? currentTool.RecipeItem : null));
			}

			playerAvatar.GetAnimator().SetBool("Cooking", false);
		}

		/// <summary>
		/// Plays the cooking routine first, then one correct reaction with its expressions, and
		/// only then hides the banner and clears trialAnimPlaying.
		/// </summary>
		IEnumerator CorrectAnswerAnimationRoutine(CookingTrialObject currentTool) {

			yield return StartCoroutine(TriggerCookAnimationRoutine(currentTool));

			var expressions = PlayerAvatarExpressions as NewAvatarExpressions;
			var minTime = expressions.minExpressionDuration;
			// The minimum expression duration is set to zero so the scheduled expressions switch
			// at once, and the saved value is put back after the reaction.
			expressions.minExpressionDuration = 0f;

			var blinking = playerAvatar.GetComponentInChildren<BlendShapeEyeBlinker>();

			// correctAnimIndex is post-incremented, so successive correct answers cycle through
			// the animations from the random start chosen in Start.
			int animIndex = correctAnimIndex++ % correctAnimations.Length;
			var anim = correctAnimations[animIndex];

			BindAvatarTimelineAndPlay(avatarDirector, anim);

			switch (animIndex) {
				case 0:
					EventScheduler.Instance.ScheduleEvent(() => PlayerAvatarExpressions.SetCurrentExpression("TongueOut"), (float) anim.duration * 0.4f);
					break;
				case 1:
				case 2:
					PlayerAvatarExpressions.SetCurrentExpression(ExpressionName.Smile);
					// Cases 1 and 2 keep a smile with eyes closed for 80% of the animation and
					// sniff four times, 0.75 seconds apart.
					blinking.CloseEyes((float)anim.duration * 0.8f);
					StartCoroutine(SniffRoutine(expressions, 4));
					break;
				default:
					PlayerAvatarExpressions.SetRandomHappyExpression(1.5f);
					break;
			}

			yield return new WaitForSeconds((float) anim.duration);

			expressions.minExpressionDuration = minTime;

			SetBannerVisible(false);

			trialBehaviour.trialAnimPlaying = false;
		}

		/// <summary>
		/// Plays the cooking routine first, then one wrong effect with its matching avatar
		/// reaction, and clears trialAnimPlaying and hides the effect when both are done.
		/// </summary>
		IEnumerator WrongAnswerAnimationRoutine(CookingTrialObject currentTool) {

			yield return StartCoroutine(TriggerCookAnimationRoutine(currentTool));

			int effectIndex = wrongEffectIndex++ % wrongEffects.Length;
			// Holding left Control forces effect 1, the case that colours the splat and soup
			// splash, whatever the rotation gives.
			if (GInput.GetKey(KeyCode.LeftControl)) {
				effectIndex = 1;
			}

			var effect = wrongEffects[effectIndex];
			effect.gameObject.SetActive(true);
			effect.Play();

			var reactionAnim = wrongAnimations[effectIndex];
			if (reactionAnim != null) {
				BindAvatarTimelineAndPlay(avatarDirector, reactionAnim);
			}

			switch (effectIndex) {
				case 0:
					PlayerAvatarExpressions.SetCurrentExpression(UnityEngine.Random.value < 0.6f ? ExpressionName.Angry : ExpressionName.Sad, 5);
					if (reactionAnim != null) {
						EventScheduler.Instance.ScheduleEvent(() => PlayerAvatarExpressions.SetCurrentExpression("Sigh"), (float) reactionAnim.duration * 0.6f);
					}
					// After one second four burnt colours fill all four soup layers, since
					// AddColorToSoup moves to the next layer on each call.
					EventScheduler.Instance.ScheduleEvent(() => {
						AddColorToSoup(Color.Lerp(burntColor1, burntColor2, Random.value));
						AddColorToSoup(Color.Lerp(burntColor1, burntColor2, Random.value));
						AddColorToSoup(Color.Lerp(burntColor1, burntColor2, Random.value));
						AddColorToSoup(Color.Lerp(burntColor1, burntColor2, Random.value));
					}, 1f);
					break;
				case 1:
					PlayerAvatarExpressions.SetCurrentExpression("Perplexed");
					EventScheduler.Instance.ScheduleEvent(() => PlayerAvatarExpressions.SetCurrentExpression("Shout"), 1f);
					EventScheduler.Instance.ScheduleEvent(() => PlayerAvatarExpressions.SetCurrentExpression("Sigh"), 3f);
					// The splat takes the average of all four soup layers, and the splash
					// particles range between the average of layers one and two and that of layers
					// three and four.
					splatMaterial.color = GetSoupColorAverage(0, 4);
					var pmain = soupSplashParticles.main;
					pmain.startColor = new ParticleSystem.MinMaxGradient(GetSoupColorAverage(0, 2), GetSoupColorAverage(2, 4));
					break;
				case 2:
					PlayerAvatarExpressions.SetCurrentExpression(ExpressionName.Disappointed, 5);
					if (reactionAnim != null) {
						EventScheduler.Instance.ScheduleEvent(() => PlayerAvatarExpressions.SetCurrentExpression("Sigh"), (float) reactionAnim.duration * 0.6f);
					}
					break;
				default:
					PlayerAvatarExpressions.SetRandomSadExpression(1.5f);
					break;
			}

			// Waits for the longer of the effect and the reaction timeline and hides the banner
			// half way; a 3 second effect with a 4 second reaction hides it at about 2 seconds and
			// ends after 4.
			float time = 0f;
			float duration = (float) effect.duration;
			if (reactionAnim != null && reactionAnim.duration > duration) {
				duration = (float) reactionAnim.duration;
			}
			bool uiHidden = false;
			while (time < duration) {
				yield return null;
				time += Time.deltaTime;
				if (!uiHidden) {
					if (time >= duration * 0.5f) {
						SetBannerVisible(false);
						uiHidden = true;
					}
				}
			}

			trialBehaviour.trialAnimPlaying = false;

			effect.gameObject.SetActive(false);
		}

		/// <summary>
		/// Averages the RGB of the material properties _Color(layerStart+1) through
		/// _Color(layerEnd), a half-open range, so (0, 2) reads _Color1 and _Color2; layerEnd must
		/// be greater than layerStart, and alpha is always 1.
		/// </summary>
		Color GetSoupColorAverage(int layerStart, int layerEnd) {
			var mat = soupRenderer.material;
			float avgR = 0f;
			float avgG = 0f;
			float avgB = 0f;
			for (int i = layerStart; i < layerEnd; i++) {
				var col = mat.GetColor("_Color" + (i + 1));
				avgR += col.r;
				avgG += col.g;
				avgB += col.b;
			}
			float count = layerEnd - layerStart;
			avgR /= count;
			avgG /= count;
			avgB /= count;
			return new Color(avgR, avgG, avgB, 1f);
		}

		/// <summary>
		/// Writes the next of the four soup layers in turn: the colour's saturation drops to 80%
		/// and its lightness to 70–90%, the layer moves 60% of the way from its current colour
		/// toward that, and the change is tweened over 0.5 seconds.
		/// </summary>
		void AddColorToSoup(Color color) {
			int layerIndex = (colorAddIndex++) % 4;

			ColorExtensions.ToHSL(color, out float h, out float s, out float l);

			s *= 0.8f;
			l *= Random.Range(0.7f, 0.9f);

			string state = "_Color" + (layerIndex + 1);

			var oldColor = soupRenderer.material.GetColor(state);

			var newColor = Color.Lerp(oldColor, ColorExtensions.HSLToColor(h, s, l), 0.6f);
			GoKitLite.instance.colorTo(soupRenderer.transform, 0.5f, newColor, state);
		}

		/// <summary>
		/// Binds each timeline track by output type or stream name: the Animator track named
		/// AvatarAnimator to the avatar's animator, any AudioSource track to effectAudioSource, and
		/// tracks named Avatar, Target and Tool to the avatar, the ingredient placeholder and
		/// currentToolObject; other tracks keep their binding. Then it plays the timeline.
		/// </summary>
		private void BindAvatarTimelineAndPlay(PlayableDirector director, TimelineAsset timeline) {
			foreach (var binding in timeline.outputs) {
				if (binding.outputTargetType == typeof(Animator) && binding.streamName.Equals("AvatarAnimator")) {
					director.SetGenericBinding(binding.sourceObject, playerAvatar.GetAnimator());
				} else if (binding.outputTargetType == typeof(AudioSource)) {
					director.SetGenericBinding(binding.sourceObject, effectAudioSource);
				} else if (binding.streamName.Equals("Avatar")) {
					director.SetGenericBinding(binding.sourceObject, playerAvatar.gameObject);
				} else if (binding.streamName.Equals("Target")) {
					director.SetGenericBinding(binding.sourceObject, ingredientPlaceholder);
				} else if (binding.streamName.Equals("Tool")) {
					director.SetGenericBinding(binding.sourceObject, currentToolObject);
				}
			}
			director.Play(timeline);
		}

		/// <summary>
		/// After an optional delay, emits one or two particles per colour each tick from the
		/// chopping or, when chop is false, the grating system.
		/// </summary>
		IEnumerator ChoppingParticlesRoutine(List<Color> colors, float duration, float interval, float initialDelay = 0, bool chop = true) {
			if (initialDelay > 0f) {
				yield return new WaitForSeconds(initialDelay);
			}
			var system = chop ? choppingParticles : gratingParticles;
			var emission = new ParticleSystem.EmitParams();
			var wait = new WaitForSeconds(interval);
			float time = 0f;
			while (time < duration) {
				foreach (var col in colors) {
					emission.startColor = col;
					system.Emit(emission, Random.Range(1, 3));
				}
				// Each tick adds at least the interval, so duration 0.8 with interval 0.07 gives
				// at most 12 bursts.
				time += interval + Time.deltaTime;
				yield return wait;
			}
		}

		/// <summary>
		/// Plays one of three tasting endings chosen by the level score, unless the level was
		/// skipped, then waits two more seconds.
		/// </summary>
		protected override IEnumerator PlayEndingAnimationRoutine() {
			SetBannerVisible(false);

			if (levelWasSkipped) { yield break; }

			var expressions = PlayerAvatarExpressions as NewAvatarExpressions;
			expressions.minExpressionDuration = 0f;
			currentToolObject = playerAvatar.WearItem(spoonItem.gameObject);

			// The ratio is correct trials over all trials, 0 with none. Examples: 5 right and 1
			// wrong (0.83) give index 2; 9 right and 2 wrong (0.82) give 1 because more than one
			// was wrong; 1 right and 2 wrong (0.33) give 0.
			int trials = correctTrialsInLevel + wrongTrialsInLevel;
			float correctP = trials > 0 ? (float) correctTrialsInLevel / (float) trials : 0f;
			int animIndex;
			if (correctP >= 0.8f && wrongTrialsInLevel <= 1) {
				animIndex = 2;
			} else if (correctP < 0.4f) {
				animIndex = 0;
			} else {
				animIndex = 1;
			}
			var anim = endingAnimations[animIndex];

			BindAvatarTimelineAndPlay(avatarDirector, anim);

			EventScheduler.Instance.ScheduleEvent(() => {
				expressions.SetCurrentExpression("Taste", 0.6f);
			}, 2.5f);

			// After four seconds the poor ending tints the head and ears 65% toward sickly green
			// over one second and shows the Puke expression.
			if (animIndex == 0) {
				var skinMat = playerAvatar.GetNewAvatarSkinMaterial();
				var baseColor = skinMat.GetColor("_ColorBase");
				var newColor = Color.Lerp(baseColor, sicklyGreenColor, 0.65f);
				GoKitLite.instance.colorTo(playerAvatar.GetHeadModel().transform, 1f, newColor, "_ColorBase").setDelay(4f);
				GoKitLite.instance.colorTo(playerAvatar.ModelInstance.GetComponentInChildren<NewAvatarCustomization>().GetActiveEars().transform, 1f, newColor, "_ColorBase").setDelay(4f);
				EventScheduler.Instance.ScheduleEvent(() => {
					expressions.expressionTransitionTime = 0.5f;
					expressions.SetCurrentExpression("Puke", 4f);
				}, 4f);
			} else if (animIndex == 1) {
				EventScheduler.Instance.ScheduleEvent(() => {
					expressions.expressionTransitionTime = 1f;
					expressions.SetCurrentExpression("Perplexed", 3f);
					playerAvatar.GetComponent<EyeFollower>().lookAtPosition = Camera.main.transform.position + new Vector3(0.2f, 0f, 0f);
				}, 5.5f);
			} else if (animIndex == 2) {
				// The strong ending eats quickly five times, lowering soupLevel by 0.1 each time,
				// 0.5 in all.
				StartCoroutine(EatFastRoutine(expressions, 5));
			}

			yield return new WaitForSeconds((float) anim.duration);

			// The animator is turned off after the poor ending so the avatar stops animating.
			if (animIndex == 0) {
				playerAvatar.GetAnimator().enabled = false;
			}

			playerAvatar.UnWearItem(AvatarSlot.rightHandItem);
			currentToolObject = null;

			yield return new WaitForSeconds(2f);
		}

		/// <summary>
		/// Hiding always turns off the banner and tool panel, and the items and thought bubble
		/// panels only when hideIngredients is true; showing reactivates all four through a
		/// coroutine.
		/// </summary>
		public void SetBannerVisible(bool visible, bool hideIngredients = true) {
			if (!visible) {
				banner.SetActive(false);
				if (hideIngredients) {
					itemsPanel.SetActive(false);
					thoughtBubblesPanel.SetActive(false);
				}
				toolsPanel.SetActive(false);
			} else {
				StartCoroutine(ActivateBannerRoutine());
			}
		}

		IEnumerator ActivateBannerRoutine() {
			banner.SetActive(true);
			itemsPanel.SetActive(true);
			toolsPanel.SetActive(true);
			thoughtBubblesPanel.SetActive(true);
			// The parent canvas group stays fully transparent for the frame in which the panels
			// are activated and becomes visible on the next.
			var canvasGroup = banner.GetComponentInParent<CanvasGroup>();
			canvasGroup.alpha = 0f;
			yield return null;
			canvasGroup.alpha = 1f;
		}

		/// <summary>
		/// Waits 4.1 seconds, then shows five quick Eat1 expressions 0.4 seconds apart with a fast
		/// transition, and ends on a laugh.
		/// </summary>
		IEnumerator EatFastRoutine(NewAvatarExpressions expressions, int repeats) {
			var wait = new WaitForSeconds(0.4f);
			yield return new WaitForSeconds(4.1f);
			expressions.expressionTransitionTime = 0.1f;
			for (int i = 0; i < repeats; i++) {
				expressions.SetCurrentExpression("Eat1", 0.17f);
				soupLevel -= 0.1f;
				yield return wait;
			}
			expressions.expressionTransitionTime = 1f;
			expressions.SetCurrentExpression(ExpressionName.Laugh, 3f);
		}

		/// <summary>
		/// Shows the Sniff expression repeats times, 0.75 seconds apart.
		/// </summary>
		IEnumerator SniffRoutine(NewAvatarExpressions expressions, int repeats) {
			var wait = new WaitForSeconds(0.75f);
			for (int i = 0; i < repeats; i++) {
				expressions.SetCurrentExpression("Sniff", 0.2f);
				yield return wait;
			}
		}
	}
}
