/*
 * Runs a trial-based game in which clicked trial items are fed one at a time to a worm, while a
 * camera trails the worm and a terrain texture scrolls every frame. Awake loads the worm's saved
 * progress and makes a private copy of the terrain material. Start finds the avatar animator and
 * begins the trial flow. OnDestroy adds levelProgress to the player's counter and frees the
 * material copy. Clicks pass through FadeAndResetTrialItem into a queue drained by a single
 * coroutine, and both GenerateTrial and the ending routine rely on that queue being empty before
 * they go on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using Prime31.GoKitLite;

namespace QuateVia.ingame.flowgame {
    public class FlowGame : BaseTrialGame {
        /// <summary>
        /// Starting value for cameraSpeed, which LateUpdate multiplies by the worm's distance from
        /// the camera.
        /// </summary>
        internal static readonly float DEFAULT_CAMERA_SPEED = 0.175f;

        [Header("FlowGame")]
        public GameObject submarine;
        public Worm worm;
        public AudioClip subEngineSound;
        public AudioClip subEngineStartSound;
        public GameObject engineBubbles;
        /// <summary>
        /// Added to the player's flowGameProgress counter in OnDestroy, unless the game was exited.
        /// </summary>
        public int levelProgress;

        [Header("Terrain")]
        [SerializeField]
        private MeshRenderer terrainRenderer;
        [SerializeField]
        private Material terrainMat;
        /// <summary>
        /// A per-instance copy, so the offsets written in LateUpdate change only this copy and not
        /// the terrainMat asset. It is destroyed in OnDestroy.
        /// </summary>
        private Material terrainMatInstance;
        [SerializeField]
        private float terrainScrollSpeed = 1f;
        /// <summary>
        /// Only y is advanced, and it grows for as long as the game runs.
        /// </summary>
        private Vector2 scrollingTerrainOffset;

        public Camera mainCamera;
        public Camera backgroundCamera;
        internal float cameraSpeed = DEFAULT_CAMERA_SPEED;

        private Animator avatarAnimator;
        /// <summary>
        /// PlayAvatarReaction picks one of these at random.
        /// </summary>
        private string[] correctAnimationTriggers = new string[] {"Correct1", "Correct2", "Correct3"};
        private string[] wrongAnimationTriggers = new string[] {"Wrong1", "Wrong2", "Wrong3"};

        protected override void Awake() {
            base.Awake();
            GenerateBackgroundDecors();

            // Starts the worm at a random point within 0.3 logical units of the centre on each
            // axis.
            worm.gameObject.SetLogicalPosition(RandRange.RandFloat(-0.3f, 0.3f), RandRange.RandFloat(-0.3f, 0.3f));
            worm.gameObject.SetObjectLayer(ObjectLayer.Interactive);
            // Moves the worm 0.01 units along negative z, so its depth differs from objects at the
            // same logical position.
            worm.transform.position -= new Vector3(0, 0, 0.01f);

            // Falls back to 0 when the player has no saved value.
            worm.Progress = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.flowGameProgress, 0);

            if (PlayerHandler.CurrentPlayer.IsTestPlayer) {
                // The integer overload excludes the upper bound, so test players get progress from
                // 0 to 499.
                worm.Progress = UnityEngine.Random.Range(0, 500);
            }
            submarine.SetLogicalPosition(-0.65f, 0.65f);

            // Create terrain material instance and set it to the renderer
            terrainMatInstance = Object.Instantiate(terrainMat);
            terrainRenderer.material = terrainMatInstance;
        }

        protected override void Start() {
            base.Start();

            //Find avatar and animator
            var playerAvatarGO = PlayerAvatar.FindActivePlayerAvatar();
            if (playerAvatarGO != null) {
                // Assumes the avatar object carries a PlayerAvatar whose model has an Animator. A
                // null animator only turns PlayAvatarReaction into a no-op.
                avatarAnimator = playerAvatarGO.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            } else {
                Debug.LogWarning("Avatar not found. Animations will not work.");
            }

            // Runs after Awake has set Progress, so the worm shows the loaded value.
            worm.UpdateProgress();
            PlayLevelInstructionsAndStartTrial(0.5f);
        }

        protected override void OnDestroy() {
            // When the game was exited, progress is not saved.
            if (!Game.Exited) {
                PlayerHandler.CurrentPlayer.progress.ChangeCounter(ProgressID.flowGameProgress, levelProgress);
                // Sounds are stopped only when the worm itself ended up eaten.
                if (worm.State == Worm.WormState.EATEN) {
                    SoundEngine.Instance.StopAllSounds(true);
                }
            }
            // This component created the material copy in Awake, so it destroys it here.
            Object.Destroy(terrainMatInstance);
            terrainMatInstance = null;
            base.OnDestroy();
        }

        /// <summary>
        /// The clamp applies only when some axis is above 1, and then only to the axes above the
        /// cap. For example, a head scale of (1.6, 0.8, 1) becomes (1.4, 0.8, 1). Other body parts
        /// pass through unchanged, and the method always returns true.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
            // Not allow scaling the body too large
            if (scaleMul.x > 1 || scaleMul.y > 1 || scaleMul.z > 1) {
                if (bodyPart == AvatarBodyPart.Avatar) {
                    scaleMul.x = Mathf.Min(scaleMul.x, 1.25f);
                    scaleMul.y = Mathf.Min(scaleMul.y, 1.25f);
                    scaleMul.z = Mathf.Min(scaleMul.z, 1.25f);
                } else if (bodyPart == AvatarBodyPart.Head) {
                    // To prevent gameplay obstruction, not allow scaling the head too large
                    scaleMul.x = Mathf.Min(scaleMul.x, 1.4f);
                    scaleMul.y = Mathf.Min(scaleMul.y, 1.4f);
                    scaleMul.z = Mathf.Min(scaleMul.z, 1.4f);
                }
            }

            return true;
        }

        private void GenerateBackgroundDecors() {
            Tuple<GameObject, int>[] objects = {
                new Tuple<GameObject, int>(GameObject.Find("FishSchool"), 2),
                new Tuple<GameObject, int>(GameObject.Find("DustCloud"), 2)
            };

            // Each object found gets two extra clones under the same parent. Names that
            // GameObject.Find misses fail the Unity null check and are skipped.
            foreach (Tuple<GameObject, int> tup in objects) {
                if (tup.First) {
                    for (int i = 0; i < tup.Second; i++) {
                        GameObject obj = Instantiate(tup.First);
                        obj.transform.parent = tup.First.transform.parent;
                    }
                }
            }
        }

        public override GameLevel GetLevelForTesting() {
            // Test level: four trials with two to eight items, each item set to occur once under
            // pseudo-random adaptation.
            GameLevel level = new GameLevel("FlowGame");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 1);
            level.settings.adaptationSettings.trialCount = 4;
            level.settings.adaptationSettings.minItems = 2;
            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.itemCountMultiplier = 2;
            level.settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
            ApplyFeedbackTestSettings(level);
            return level;
        }

        private void LateUpdate() {
            if (Game.Paused) {
                return;
            }
            float cameraX = mainCamera.gameObject.GetLogicalPositionX();
            float cameraY = mainCamera.gameObject.GetLogicalPositionY();
            float dirX = (worm.gameObject.GetLogicalPositionX() - cameraX) * mainCamera.aspect;
            float dirY = worm.gameObject.GetLogicalPositionY() - cameraY;
            float magnitude = Mathf.Sqrt(dirX * dirX + dirY * dirY);
            // Speed grows with the square of the distance. With aspect 1 and the worm 0.4 above
            // the camera, dirY = 0.4 × 0.4 × 0.175 = 0.028 units per second.
            dirX *= magnitude * cameraSpeed;
            dirY *= magnitude * cameraSpeed;
            cameraX += dirX / mainCamera.aspect * Time.deltaTime;
            cameraY += dirY * Time.deltaTime;
            // When a score bar exists, the lowest camera y is raised from -0.1 to 0.0.
            var offset = scoreBar != null ? 0.1f : 0f;
            cameraX = Mathf.Clamp(cameraX, -0.2f, 0.2f);
            cameraY = Mathf.Clamp(cameraY, -0.1f + offset, 0.2f);
            mainCamera.gameObject.SetLogicalPosition(cameraX, cameraY);
            // The background camera moves three times as far as the main camera.
            backgroundCamera.gameObject.SetLogicalPosition(cameraX * 3, cameraY * 3);

            scrollingTerrainOffset.y += terrainScrollSpeed * Time.deltaTime;
            terrainMatInstance.SetTextureOffset("_Splat1", scrollingTerrainOffset);
        }

        /// <summary>
        /// Value equality over all three fields lets Eat reject an identical entry already waiting
        /// in the queue.
        /// </summary>
        private struct EatableTarget : System.IEquatable<EatableTarget> {
            public BaseTrialObject target;
            public bool isCorrect;
            public int wormProgressIncrement;

            public bool Equals(EatableTarget other) {
                return target == other.target && isCorrect == other.isCorrect && wormProgressIncrement == other.wormProgressIncrement;
            }

            public override int GetHashCode() {
                int hash = 13;
                hash = (hash * 7) + target.GetHashCode();
                hash = (hash * 7) + isCorrect.GetHashCode();
                hash = (hash * 7) + wormProgressIncrement.GetHashCode();
                return hash;
            }
        }

        private Queue<EatableTarget> eatingQueue = new Queue<EatableTarget>();
        /// <summary>
        /// Non-null only while EatRoutine is running, which keeps at most one eating coroutine
        /// alive.
        /// </summary>
        private Coroutine eatingRoutine = null;

        protected internal override void FadeAndResetTrialItem(GameObject go, bool destroy = true, float fadeTime = 1, float waitTime = 0) {
            // The cast expects this game's item behaviour to be a FlowItemBehaviour.
            FlowItemBehaviour behaviour = (FlowItemBehaviour)itemBehaviour;
            BaseTrialObject clicked = behaviour.CurrentlyClickedObject;

            // If this is the clicked trial object (we may have multiple clickable items in the same click target object)
            if (clicked != null && ReferenceEquals(clicked.gameObject, go)) {
                // If there are no correct answers left to choose, the trial ends with this item
                bool isEatableTarget = !itemBehaviour.HasMoreCorrectAnswers() || trialItemFactory.activeTrialObjects.Count == 0 || (!trialBehaviour.feedback.AllowClickingAfterWrong && !clicked.Item.isTarget);
                // The worm advances only when the trial ends on this item and the result is
                // CorrectOnFirst. A wrong pick that ends the trial adds 0.
                bool isCorrect = trialResult == TrialResult.CorrectOnFirst;
                // Passed to Eat as its isCorrect argument. It is true for target items, and for
                // any item when there is no wrong-trial feedback.
                bool wormBlock = clicked.Item.isTarget || !trialBehaviour.feedback.HasWrongTrialFeedback;
                Eat(clicked, wormBlock, isEatableTarget && isCorrect ? 1 : 0);
                if (isEatableTarget) {
                    // EatRoutine clears this flag once the queue has drained.
                    levelAnimPlaying = true;
                }
            } else {
                // Items other than the clicked one fade out normally.
                base.FadeAndResetTrialItem(go, destroy, fadeTime, waitTime);
            }
        }
        private void Eat(BaseTrialObject trialObject, bool isCorrect, int wormProgressIncrement) {
            var queueObject = new EatableTarget() {
                target = trialObject,
                isCorrect = isCorrect,
                wormProgressIncrement = wormProgressIncrement
            };
            // Contains is a linear scan of the queue. An equal entry is dropped with a warning.
            if (!eatingQueue.Contains(queueObject)) {
                eatingQueue.Enqueue(queueObject);
            } else {
                Debug.LogWarning("Trying add duplicate target to the eating queue: " + trialObject);
            }

            if (eatingRoutine == null) {
                eatingRoutine = StartCoroutine(EatRoutine());
            }
        }
        private IEnumerator EatRoutine() {
            while (eatingQueue.Count > 0) {
                // Waits one frame before each dequeue, so items queued in the same frame are still
                // handled in order.
                yield return null;
                var queuedTarget = eatingQueue.Dequeue();
                worm.EatItem(queuedTarget.target, queuedTarget.isCorrect, queuedTarget.wormProgressIncrement);
                // Items are eaten strictly one at a time, since the next dequeue waits until the
                // worm is IDLE again.
                while (worm.State != Worm.WormState.IDLE) {
                    yield return null;
                }
            }
            // Resetting here lets the next Eat call start a fresh coroutine.
            eatingRoutine = null;
            levelAnimPlaying = false;
        }

        protected internal override List<TrialItem> GenerateTrial() {
            // Trials may only start once every queued eating animation has finished.
            if (eatingQueue.Count > 0 || eatingRoutine != null) {
                throw new System.InvalidOperationException("Starting a new trial but the previous eating animations have not finished yet!");
            }
            SetTrialInstruction();
            
            // Clicks on the generated items are routed to itemBehaviour.ItemClicked.
            trialItemFactory.GenerateTrial(activeTrial, new GameEventListener<BaseEvent>(itemBehaviour.ItemClicked));

            PlayTrialInstruction();
            
            return activeTrial.Items;
        }

        public void PlayAvatarReaction(bool answerCorrect) {
            if (avatarAnimator == null)
                return;

            string[] animationsToUse = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;
            // The integer Random.Range excludes the upper bound, so any of the three triggers can
            // be chosen.
            string animationToUse = animationsToUse[Random.Range(0, animationsToUse.Length)];
            // Clearing the trigger first drops any trigger that was set and not yet consumed,
            // before setting it again.
            avatarAnimator.ResetTrigger(animationToUse);
            avatarAnimator.SetTrigger(animationToUse);
        }

        protected override IEnumerator PlayEndingAnimationRoutine() {
            if (levelWasSkipped) {
                yield break;
            }

            // If there is still something to be eaten, wait for it to end first
            while (eatingQueue.Count > 0 || levelAnimPlaying) {
                yield return null;
            }
            
            ItemOverSubmarineFix itemAvoidance = submarine.GetComponent<ItemOverSubmarineFix>();
            // Turns off the submarine's ItemOverSubmarineFix component for the exit sequence.
            itemAvoidance.enabled = false;
            bool didOK = true;
            if (didOK) {
                PlayVictorySequence(true, avatarAnimator, "Dance");
            }
            // After 0.2 s the submarine tweens over 10 s to (-0.75, 1.85), keeping its current z.
            GoKitLite.instance.positionTo(submarine.transform, 10f, new Vector3(-0.75f, 1.85f, submarine.transform.position.z), false).setDelay(0.2f).setEaseFunction(GoKitLiteEasing.Elastic.EaseInOut);
            GameObject offscreenTarget = new GameObject("Offscreen Target");
            // With didOK set, the worm chases a new empty object at y = 5, at twice its previous
            // tracking speed.
            offscreenTarget.transform.position = new Vector3(0f, didOK ? 5f : -5f, worm.transform.position.z);
            worm.Target = offscreenTarget;
            worm.trackingSpeed *= 2f;

            // SubMove is started without being awaited, so this routine ends 1.25 s in while the
            // sub sequence keeps running.
            yield return new WaitForSeconds(1.25f);
            StartCoroutine(SubMove());
        }

        private IEnumerator SubMove() {
            yield return new WaitForSeconds(2f); //wait for sub to start pushing off the screen
            engineBubbles.SetActive(true);
            // The engine loop starts at volume 0 and fades up to 0.5 over 1.25 s in its own
            // coroutine. The start sound plays once at 0.5.
            PlayingSound engineSound = SoundEngine.Instance.PlayLoop(subEngineSound, 0, 1);
            StartCoroutine(FadeSound(engineSound, 0.5f, 1.25f));
            SoundEngine.Instance.Play(subEngineStartSound, 0.5f, 1);

            yield return new WaitForSeconds(1f); 
            // One second later the loop fades to 0 over 3 s and is stopped. The bubbles are hidden
            // 2 s after that.
            yield return StartCoroutine(FadeSound(engineSound, 0f, 3f, true));
            yield return new WaitForSeconds(2f);
            engineBubbles.SetActive(false);
        }

        private IEnumerator FadeSound(PlayingSound sound, float targetVolume, float duration, bool stopWhenDone = false) {
            float timer = 0;
            float startVolume = sound.volume;
            // Eases volume with SmoothStep over t = timer / duration. With a duration of 3, the
            // volume is halfway between the start and target values at 1.5 s.
            while (timer < duration) {
                sound.volume = Mathf.SmoothStep(startVolume, targetVolume, timer / duration);
                timer += Time.deltaTime;
                yield return null;
            }
            // The last loop pass has t below 1, so the target is set exactly here. A zero duration
            // skips the loop and jumps straight to the target.
            sound.volume = targetVolume;
            if (stopWhenDone) {
                sound.Stop();
            }
        }
    }
}
