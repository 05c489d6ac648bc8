/*
 * Runs a shooting-range trial game in which each trial item is a plate that rotates into view, and
 * an avatar throws at the clicked plate before it rotates away. Running animations are tracked per
 * GameObject by name in a shared dictionary. A new trial may start only when that dictionary is
 * empty, and the level instruction plays once the last plate has finished turning visible. When an
 * item is clicked, the avatar throws first, then the plate rotates to hidden and is handed back to
 * the factory. Avatar growth is clamped, and the avatar is lowered as it grows.
 */
using GoKitLite = Prime31.GoKitLite.GoKitLite;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using Reward = QuateVia.game.Reward;

namespace QuateVia.ingame.shootingrangegame {
    public class ShootingRangeGame : BaseTrialGame {
        [Header("ShootingRangeGame")]
        public ShootingAvatar shootingAvatar;
        /// <summary>
        /// Takes the level's correct-item sound in Start, so that it plays from HandleOnItemHit
        /// when a thrown object reaches a target rather than from the base game.
        /// </summary>
        public AudioClip correct;
        public Transform[] curtains;
        public Camera inactiveCamera;

        /// <summary>
        /// A zero vector means "not captured yet". OnAvatarScale fills it on its first call, and
        /// OnAvatarScaleFinished tweens back to it only when it is non-zero.
        /// </summary>
        private Vector3 initialAvatarPositionerValue = Vector3.zero;
        /// <summary>
        /// Maps each object to the names of its running animations. A key is removed once its list
        /// empties, so Count == 0 means no tracked animation is running anywhere.
        /// </summary>
        private readonly Dictionary<GameObject, List<string>> runningAnimations = new Dictionary<GameObject, List<string>>();

        const string FADING_ANIMATION_NAME = "Fading";
        const string ROTATING_ANIMATION_NAME = "Rotating";
        const string THROWING_ANIMATION_NAME = "Trowing";

        /// <summary>
        /// Builds a standalone test level with pseudo-random adaptation over 16 trials of 3 to 9
        /// items, and with rewards and the score meter turned off.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            GameLevel level = new GameLevel("ShootingRangeGame");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.settings.adaptationSettings.AddAdaptationParam (PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
            level.settings.adaptationSettings.AddAdaptationParam (PseudoRandomAdaptation.AdaptationParams.increaseItemsNeededCount, 1);
            level.settings.adaptationSettings.itemCountMultiplier = 2;
            level.settings.adaptationSettings.trialCount = 16;
            level.settings.adaptationSettings.minItems = 3;
            level.settings.adaptationSettings.maxItems = 9;

            level.settings.rewardSettings.rewardType = Reward.RewardType.None;
            level.settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

            ApplyFeedbackTestSettings (level);

            return level;
        }

        // Use this for initialization
        protected override void Start() {
            base.Start();

            // The sound is moved rather than shared: it is nulled on levelSounds, so only the hit
            // handler plays it.
            correct = levelSounds.correctItemSound;
            levelSounds.correctItemSound = null;

            StartCoroutine(PlayStartingCinematics());
        }

        protected override void Awake() {
            base.Awake();
        }

        /// <summary>
        /// Creates the object's list on first use. Marking the same name twice on one object logs
        /// an error and leaves the list unchanged.
        /// </summary>
        private void MarkAnimationPlaying (GameObject go, string animationName) {
            List<string> animNames = null;
            
            if (runningAnimations.TryGetValue(go, out animNames) == false) {
                animNames = new List<string>();
                runningAnimations.Add(go, animNames);
            }

            if (animNames.Contains(animationName)) {
                Debug.LogError("Duplicate animation found: " + go + " (ID: " + go.GetInstanceID() + ") - " + animationName);
                return;
            }

            animNames.Add (animationName);
        }

        /// <summary>
        /// Each stop must match an earlier mark. An unmatched stop only logs an error, so the
        /// dictionary is left as it was.
        /// </summary>
        private void MarkAnimationStopping (GameObject go, string animationName) {
            List<string> animNames = null;
            
            if (runningAnimations.TryGetValue(go, out animNames) && animNames.Remove(animationName)) {
                if (animNames.Count == 0)
                    runningAnimations.Remove(go);
            }
            else
                Debug.LogError("Unable to find running animation: " + go + " (ID: " + go.GetInstanceID() + ") - " + animationName);
        }

        /// <summary>
        /// Without curtains, the instructions start at once. With curtains, the inactive camera is
        /// turned off, and after one second the curtain sound plays and each curtain slides its
        /// local x to 0 over one second. The code does not wait for those slides before starting
        /// the instructions.
        /// </summary>
        private IEnumerator PlayStartingCinematics() {
            if (curtains != null && curtains.Length > 0) {
                inactiveCamera.enabled = false; 
                yield return new WaitForSeconds(1);
                GameObject.Find("Curtains").GetComponent<AudioSource>().Play();
                foreach (Transform curtain in curtains) {
                    Vector3 pos = curtain.localPosition;
                    pos.x = 0;
                    GoKitLite.instance.localPositionTo(curtain, 1, pos);
                }
            }

            PlayLevelInstructionsAndStartTrial(0.8f);
        }

        /// <summary>
        /// Throws if any animation is still tracked, because the completion handlers below rely on
        /// the dictionary emptying to detect the end of this trial's opening rotations.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial() {
            if (runningAnimations.Count != 0)
                throw new System.InvalidOperationException ("There were " + runningAnimations.Count + " animations running when tried to start a new trial!");
            
            SetTrialInstruction();

            IList<BaseTrialObject> trialObjects = trialItemFactory.GenerateTrial(activeTrial, new GameEventListener<BaseEvent>(itemBehaviour.ItemClicked), null);

            List<TrialItem> trialItems = new List<TrialItem>();
            for (int i = 0; i < trialObjects.Count; i++) {
                TrialItem trialItem = trialObjects[i].Item;

                trialItems.Add(trialItem);
            }

            // Each active plate is marked Rotating and subscribed before Rotate is called. This
            // makes the dictionary non-empty while the plates turn, which blocks another
            // GenerateTrial and defers the instruction.
            for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++) {
                ShootingTrialObject trialObject = (ShootingTrialObject) trialItemFactory.activeTrialObjects[i];

                levelAnimPlaying = true;
                MarkAnimationPlaying (trialObject.gameObject, ROTATING_ANIMATION_NAME);
                trialObject.rotatingItem.rotationDoneEvent += HandleInitialTrialRotationFinishing;
                trialObject.rotatingItem.Rotate (RotatingItem.RotationPosition.VISIBLE);
            }

            return trialItems;
        }

        /// <summary>
        /// Starts a coroutine because the completion handler may need to wait a frame before
        /// playing the instruction.
        /// </summary>
        private void HandleInitialTrialRotationFinishing(ShootingTrialObject trialObject) {
            StartCoroutine (HandleInitialTrialRotationFinishingRoutine (trialObject));
        }
        
        private IEnumerator HandleInitialTrialRotationFinishingRoutine(ShootingTrialObject trialObject) {
            // A completion that did not leave the plate visible is ignored and keeps its Rotating
            // mark.
            if (trialObject.rotatingItem.CurrentRotation == RotatingItem.RotationPosition.VISIBLE) {
                MarkAnimationStopping (trialObject.gameObject, ROTATING_ANIMATION_NAME);

                // Only the last plate to finish finds the dictionary empty. That plate waits one
                // frame, plays the trial instruction, and clears levelAnimPlaying.
                if (runningAnimations.Count == 0) {
                    yield return null;

                    PlayTrialInstruction(0, null, false);
                    levelAnimPlaying = false;
                }
            }
        }

        public void Throw(GameObject target, bool wasCorrect, DefaultDelegate animListener) {
            StartCoroutine(ThrowRoutine(target, wasCorrect, animListener));
        }

        /// <summary>
        /// Holds a Throwing mark on the target for the whole throw, so FadeAndResetTrialItem can
        /// tell that a throw is already under way. The avatar aims at the WispTarget child's
        /// transform.
        /// </summary>
        private IEnumerator ThrowRoutine (GameObject target, bool wasCorrect, DefaultDelegate animListener) {
            MarkAnimationPlaying (target, THROWING_ANIMATION_NAME);

            Transform actualTarget = target.GetComponentInChildren<WispTarget> ().transform;
            yield return StartCoroutine (shootingAvatar.ThrowRoutine(actualTarget, wasCorrect));

            // The listener runs before the mark is cleared, so the fade it starts still sees
            // Throwing on this object.
            if (animListener != null)
                animListener ();

            MarkAnimationStopping (target, THROWING_ANIMATION_NAME);
        }

        void OnEnable() {
            // ThrownObject.OnItemHit is static, so the handler is detached in OnDisable to stop a
            // disabled game from receiving hits.
            ThrownObject.OnItemHit += HandleOnItemHit;
        }

        void OnDisable() {
            ThrownObject.OnItemHit -= HandleOnItemHit;
        }

        /// <summary>
        /// The hit collider sits under the plate, so the ShootingTrialObject is looked up on its
        /// parent. The sound plays only for target items when correct-trial feedback is on.
        /// </summary>
        private void HandleOnItemHit (GameObject itemObject, GameObject collidedObject) {
            ShootingTrialObject trialObject = collidedObject.transform.parent.gameObject.GetComponent<ShootingTrialObject>();

            if (trialObject != null && trialObject.Item != null && trialObject.Item.isTarget && trialBehaviour.feedback.HasCorrectTrialFeedback) {
                if (correct != null) SoundEngine.Instance.Play (correct);
            }
        }

        /// <summary>
        /// When the level was not skipped, turns the avatar to 240° on Y over one second, zeroes
        /// animator layer 1's weight so the dance shows, and waits two seconds.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine() {
            if (!levelWasSkipped) {
                Vector3 rot = new Vector3(0, 240, 0);

                GoKitLite.instance.localRotationTo (shootingAvatar.transform, 1f, rot).setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut);
                
                Animator avatarAnimator = shootingAvatar.GetComponentInChildren<Animator>();
                avatarAnimator.SetLayerWeight(1, 0f);
                PlayVictorySequence(true, avatarAnimator, animationTriggerName: "Dance");

                yield return new WaitForSeconds(2);
            }
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay) {
            yield return StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, delay));
        }

        /// <summary>
        /// Only the last clicked plate gets a throw. Its fade starts from the throw's completion
        /// listener, so the plate turns away after the avatar's throw. Any other item fades at
        /// once.
        /// </summary>
        protected internal override void FadeAndResetTrialItem(GameObject gameItem, bool destroy = false, float fadeTime = 0.6f, float waitTime = 0f) {
            BaseTrialObject trialObject = ((ShootingRangeItemBehaviour) itemBehaviour).LastClickedTrialObject;
            if (trialObject != null && System.Object.ReferenceEquals(trialObject.gameObject, gameItem)) {
                bool throwAnimAlreadyRunning = false;
                List<string> animNames = null;
                if (runningAnimations.TryGetValue(gameItem, out animNames)) {
                    throwAnimAlreadyRunning = animNames.Contains (THROWING_ANIMATION_NAME);
                }

                if (!throwAnimAlreadyRunning) {
                    // The throw counts as correct when wrong-trial feedback is off, even for a
                    // distractor. With that feedback on, only a target counts.
                    bool correct = trialBehaviour.feedback.HasWrongTrialFeedback == false || trialObject.Item.isTarget;
                    Throw (gameItem, correct, delegate {
                        FadeItem (gameItem, false, fadeTime, waitTime);
                    });
                }
                else {
                    Debug.LogError ("Didn't throw ball because running animations already contains the throwing animation. This probably shouldn't happen.");
                    FadeItem (gameItem, false, fadeTime, waitTime);
                }
            }
            else {
                FadeItem(gameItem, false, fadeTime, waitTime);
            }
        }

        /// <summary>
        /// Completion handler for the hide rotation. It drops the Fading mark and returns the plate
        /// to the factory. It clears levelAnimPlaying only if nothing else is still animating.
        /// </summary>
        private void HandleTrialRotationFinishingAfterFading(ShootingTrialObject trialObject) {
            MarkAnimationStopping (trialObject.gameObject, FADING_ANIMATION_NAME);

            trialItemFactory.ResetItemObject (trialObject);

            if (runningAnimations.Count == 0) {
                levelAnimPlaying = false;
            }
        }

        public override void FadeItem(GameObject itemObject, bool destroy, float time, float wait) {

            // The item is made unclickable before the duplicate check, so a repeat call still
            // leaves it disabled.
            itemObject.SetClickable (false);
            ShootingTrialObject trialObject = itemObject.GetComponent<ShootingTrialObject>();
            
            List<string> animNames = null;
            // A second fade on the same object is ignored, so the hide handler and the Fading mark
            // are each added once.
            if (runningAnimations.TryGetValue(itemObject, out animNames) && animNames.Contains (FADING_ANIMATION_NAME)) {
                Debug.LogWarning("Item " + itemObject + " already fading. Current rotation: " + trialObject.rotatingItem.CurrentRotation);
                return;
            }

            // The handler is subscribed and the mark is set before rotating, because Rotate can
            // call the handler synchronously when the plate is already hidden.
            trialObject.rotatingItem.rotationDoneEvent += HandleTrialRotationFinishingAfterFading;
            MarkAnimationPlaying (trialObject.gameObject, FADING_ANIMATION_NAME);

            // With a wait of zero or less, the plate turns now; otherwise the scheduler starts the
            // turn after wait seconds.
            if (wait <= 0f) {
                trialObject.rotatingItem.Rotate(RotatingItem.RotationPosition.HIDDEN);
            }
            else {
                EventScheduler.Instance.ScheduleEvent(delegate {
                    trialObject.rotatingItem.Rotate(RotatingItem.RotationPosition.HIDDEN);
                }, wait);
            }

        }

        /** Hides the distractors of the trial. */
        public void DisableDistractors(float delay = 0f) {
            // Goes over the active plates from last to first and takes out every non-target. Each
            // one is disabled and then faded with a 0.6-second fade, using delay as the wait
            // before turning.
            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--) {
                var trialObject = (ShootingTrialObject) trialItemFactory.activeTrialObjects[i];
                if (!trialObject.Item.isTarget) {
                    itemBehaviour.DisableTrialItem(trialObject, 0.6f, 0f);
                    FadeAndResetTrialItem(trialObject.gameObject, false, 0.6f, delay);
                }
            }
        }

        public override void HighlightPoint (GameObject gameItem, bool particleSpray, bool red, Vector3 positionOffset) {
            ShootingTrialObject trialObject = gameItem.GetComponent<ShootingTrialObject> ();
            // The offset is the text label's position relative to the item, so the highlight is
            // centered on the label, and the caller's offset is applied on top of it.
            Vector3 position = trialObject.text.gameObject.transform.position - gameItem.transform.position;
            base.HighlightPoint(gameItem, particleSpray, red, position + positionOffset);
        }

        /// <summary>
        /// After scaling ends, eases the positioner back to its captured position over 0.5 seconds.
        /// If OnAvatarScale never ran, nothing happens.
        /// </summary>
        public override void OnAvatarScaleFinished() {
            if (initialAvatarPositionerValue.sqrMagnitude > 0) {
                RelativePositioner positioner = shootingAvatar.GetComponentInParent<RelativePositioner>();
                GoKitLite.instance.propertyTween(new Vector2TweenProperty(positioner, "Position", initialAvatarPositionerValue), 0.5f);
            }
        }

        protected override void OnDestroy() {
            // Check if GoKit was destroyed first. GoKit might have already
            // destroyed the instance and calling stopAllTweens() will create
            // a new instance
            if (GoKitLite.HasInstance)
                GoKitLite.instance.stopAllTweens ();

            base.OnDestroy();
        }

        public override bool OnAvatarScale (ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
            // Limit the scaling and move the avatar on Y as it grows.
            RelativePositioner positioner = shootingAvatar.GetComponentInParent<RelativePositioner>();
            // The first call records the positioner's resting position. Every later call measures
            // the drop from that value.
            if (initialAvatarPositionerValue.sqrMagnitude <= 0f) {
                initialAvatarPositionerValue = positioner.Position;
            }
        
            // Only growth is capped: Avatar at 1.25, Head at 1.4, and other parts are uncapped.
            // Shrinking passes through unchanged.
            if (scaleMul.x > 1.0f || scaleMul.y > 1.0f || scaleMul.z > 1.0f) {
                float limit = Mathf.Infinity;
                switch (bodyPart) {
                    case AvatarBodyPart.Avatar:
                        limit = 1.25f;
                        break;
                    case AvatarBodyPart.Head:
                        limit = 1.4f;
                        break;
                        default: break;
                }
                scaleMul.x = Mathf.Min(scaleMul.x, limit);
                scaleMul.y = Mathf.Min(scaleMul.y, limit);
                scaleMul.z = Mathf.Min(scaleMul.z, limit);
            }
        
            // Lowers the avatar by 0.2 per unit of Y growth. For example, scaleMul (1.5, 1.5, 1.5)
            // on Avatar is clamped to 1.25, so y becomes initial y − 0.05. A Y of 0.5 raises it by
            // 0.1 instead.
            positioner.Position = new Vector2(positioner.Position.x, initialAvatarPositionerValue.y - 0.2f * (scaleMul.y - 1.0f));

            return true;
        }
    }
}
