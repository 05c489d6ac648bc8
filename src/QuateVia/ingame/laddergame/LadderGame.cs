/*
 * Runs a trial game in which a ghost climbs a tower of floors, each floor holding two or three
 * ladders. Each trial places target and distractor items either on the current floor's ladders or
 * in centred rows, depending on a module flag. Clicks drive the ghost's climb and fall coroutines,
 * and the camera eases after the ghost every frame. Floors come from an object pool: UpdateFloors
 * keeps about four floors above the current one and recycles those more than two below, so
 * CurrentFloorId, NumberOfFloors and the floors list must stay in step. On a finish near the top
 * without a timeout, a bell appears and is clicked automatically after about three seconds if the
 * ghost stays idle.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

#endregion

namespace QuateVia.ingame.laddergame {
    public class LadderGame : BaseTrialGame {
        /// <summary>
        /// Awake reads ClassicLadderGame with a default of true; true puts items on ladders, false
        /// lays them out in rows.
        /// </summary>
        public enum ModuleParams {
            [Template(typeof (bool))] ClassicLadderGame
        }

        [Header("LadderGame")] public TrialResources trialResources;
        public Ghost ghost;

        /// <summary>
        /// PlayAvatarReaction picks one of these at random; wrongAnimationTriggers works the same
        /// way for wrong answers.
        /// </summary>
        private string[] correctAnimationTriggers = {
            "Correct1",
            "Correct2",
            "Correct3"
        };

        private Animator avatarAnimator;

        /// <summary>
        /// SmoothDamp keeps its running velocity here, so it must persist between frames; the
        /// tracking speed is its smoothing time in seconds.
        /// </summary>
        private float cameraVelocity = 0;
        private float cameraTrackingSpeed = 0.2f;

        public GameObject bellPrefab;
        GameObject bell;
        /// <summary>
        /// Set only by the level timeout event; it suppresses the bell ending.
        /// </summary>
        private bool timeRanOut;

        public AudioClip bellSound;
        public int CurrentFloorId { get; internal set; }
        public int NumberOfFloors { get; private set; }
        public IList<ItemHolder> CurrentFloorItems { get; private set; }
        public TrialItem TargetItem { get; private set; }
        public ItemHolder ClickedItem { get; set; }
        private string[] wrongAnimationTriggers = {
            "Wrong1",
            "Wrong2",
            "Wrong3"
        };

        /// <summary>
        /// Because old is always false, the level is always "LadderGameModern": 12 pseudo-random
        /// trials with 2 to 8 items and an itemOccurs parameter of 3.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            bool old = false;
            GameLevel level = new GameLevel(old ? "LadderGame" : "LadderGameModern");
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;

            level.settings.adaptationSettings.trialCount = 12;
          
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
            level.settings.adaptationSettings.minItems = 2;
            level.settings.adaptationSettings.maxItems = 8;
            level.settings.adaptationSettings.itemCountMultiplier = 1;

            level.settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
            ApplyFeedbackTestSettings(level);
            return level;
        }

        /// <summary>
        /// mainCam and the floors list must exist before InitializeGame, because it builds floors
        /// and snaps the camera.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            mainCam = Camera.main;
            itemsOnLadders = GetModuleParam(ModuleParams.ClassicLadderGame, true);
            LevelTimeOutEvent += delegate() {
                timeRanOut = true;
            };

            floors = new List<Floor>(4);
            InitializeGame();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
        }

        /// <summary>
        /// If no avatar is found, avatarAnimator stays null and PlayAvatarReaction returns without
        /// effect.
        /// </summary>
        protected override void Start() {
            base.Start();
            GameObject activeAvatar = PlayerAvatar.FindActivePlayerAvatar();
            if (activeAvatar != null) {
                avatarAnimator =
                    activeAvatar.GetComponent<PlayerAvatar>().ModelInstance.GetComponent<Animator>();
            } else {
                Debug.LogWarning("Avatar not found. Animations will not work.");
            }


            PlayLevelInstructionsAndStartTrial(0.2f);
        }
        /// <summary>
        /// Floor y is id * 2/3 - 4 + 1/3; for example, floor 0 sits at -3.667, floor 3 at -1.667
        /// and the starting floor -1 at -4.333.
        /// </summary>
        private const float baseLevelLogicalY = 4.0f;
        bool itemsOnLadders;

        /// <summary>
        /// Each head scale axis is capped at 1.5 independently: 2.0 becomes 1.5 and 1.2 is
        /// unchanged. Other body parts pass through, and the method always returns true.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart) {
            if (bodyPart == AvatarBodyPart.Head) {
                scaleMul.x = Mathf.Min(scaleMul.x, 1.5f);
                scaleMul.y = Mathf.Min(scaleMul.y, 1.5f);
                scaleMul.z = Mathf.Min(scaleMul.z, 1.5f);
            }
            return true;
        }

        IList<Floor> floors;
        [SerializeField]
        Transform floorsHolder;
        public GameObject floorPrefab;
        /// <summary>
        /// A last floor gets zero ladders. A negative count is clamped to zero before the uint cast
        /// so it cannot wrap to a huge value. Passing initialize as false leaves InitFloor to
        /// UpdateFloors.
        /// </summary>
        Floor AddFloor(int trialId, int numItems, bool lastFloor, bool initialize) {
            var floorInstance = ObjectPool.Spawn(floorPrefab, floorsHolder);
            Floor floor = floorInstance.GetComponent<Floor>();
            floor.trialResources = trialResources;
            floor.FloorId = trialId;
            floor.LadderCount = (uint) (lastFloor ? 0 : Math.Max(numItems, 0));

            floor.IsLastFloor = lastFloor;

            if (initialize) {
                floor.InitFloor();
            }
            floor.transform.position = new Vector3(0,
                trialId * 0.66666667f - baseLevelLogicalY + 0.33333334f);
            return floor;
        }

        /// <summary>
        /// Only horizontal distance counts, and on a tie the first ladder wins because the
        /// comparison is strict. The result keeps the ghost's own y and z, so moving there is
        /// purely sideways. On a floor with no ladders, it returns the ghost's current position.
        /// </summary>
        public Vector3 FindClosestLadder(Vector3 position) {
            float delta = float.MaxValue;
            var ladders = GetFloor(CurrentFloorId).ladders;
            GameObject closestLadder = null;
            for (int i = 0; i < ladders.Count; i++) {
                float newDelta = Mathf.Abs(ladders[i].transform.position.x - position.x);
                if (newDelta < delta) {
                    delta = newDelta;
                    closestLadder = ladders[i];
                }
            }

            if (closestLadder == null) {
                Debug.LogError("Uh oh, didn't find the nearest ladder!");
                return ghost.transform.position;
            }
            return new Vector3(closestLadder.transform.position.x, ghost.transform.position.y,
                ghost.transform.position.z);
        }
        

        /// <summary>
        /// Running in LateUpdate lets the camera follow the ghost's position after this frame's
        /// movement.
        /// </summary>
        void LateUpdate() {
            UpdateCamera();
        }
        
        /// <summary>
        /// The camera aims one third of a unit above the ghost.
        /// </summary>
        private void UpdateCamera() {
            float camY = Mathf.SmoothDamp(mainCam.transform.position.y,
                ghost.transform.position.y + 0.33333334f, ref cameraVelocity, cameraTrackingSpeed);
            mainCam.transform.position = new Vector3(mainCam.transform.position.x,
                camY, mainCam.transform.position.z);
        }
        Camera mainCam;

       
        /// <summary>
        /// With NumberOfFloors and CurrentFloorId both 0, UpdateFloors creates and initialises
        /// floors 0 to 3. Floor 0 gets 2 + 0 % 2 = 2 ladders, so ladders[0] and ladders[1] exist
        /// below. Floor -1 is a ladderless base added afterwards.
        /// </summary>
        private void InitializeGame() {
            CurrentFloorId = 0;
            UpdateFloors();

            floors.Add(AddFloor(-1, 0, false, true));
            Floor floor = GetFloor(0);

            // The ghost starts midway between the first two ladders of floor 0.
            float x = (floor.ladders[0].GetLogicalPositionX() + floor.ladders[1].GetLogicalPositionX()) *
                      0.5f;
            float charH = ghost.gameObject.GetLogicalHeight();
            var width = 0.75f;
            ghost.gameObject.SetLogicalPosition(x,
                baseLevelLogicalY + charH * -0.5f - floor.floor.GetLogicalHeight() * width);

            // The camera is snapped rather than smoothed, so the level does not open with a glide.
            mainCam.transform.position = new Vector3(mainCam.transform.position.x,
                ghost.transform.position.y + 0.33333334f,
                mainCam.transform.position.z);
        }

        /// <summary>
        /// canClick is set before creation, so the check below always passes for selection and
        /// distractor items, and each gets a click listener. Other item types get none.
        /// </summary>
        ItemHolder AddItem(List<ItemHolder> objects, TrialItem item) {
            item.canClick = true;
            var probe = trialItemFactory.CreateItem(item);
            probe.gameObject.RemoveEventListeners<ItemAppearEvent>();
            if (item.itemType == ItemType.SELECTION || item.itemType == ItemType.DISTRACTOR) {
                if (item.canClick) {
                    probe.gameObject.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
                }
            }
            var holder = probe.ItemHolder;
            objects.Add(holder);
            return holder;
        }
        /// <summary>
        /// The bell sits 0.567 units above the current floor's origin and the ghost's eyes track
        /// it.
        /// </summary>
        internal void CreateBell() {

            bell = Instantiate(bellPrefab);
            bell.AddEventListener<MouseClickedEvent>(BellClicked);
            bell.AddComponent<PulseAnimation>();
            Vector3 bellPosition = GetFloor(CurrentFloorId).transform.position;
            bellPosition.y += 0.56666666f;
            bell.transform.position = bellPosition;
            ghost.eyes.StareAt(bell);
        }

        /// <summary>
        /// Clickability is turned off so the bell reacts once. An existing BellRocker is re-enabled
        /// rather than added twice.
        /// </summary>
        void BellClicked(MouseEvent e) {
            ghost.IsJumping = false;
            StartCoroutine(ghost.MoveTo(bell));
            bell.GetComponent<PulseAnimation>().enabled = false;
            bell.SetClickable(false);
            var rocker = bell.GetComponent<BellRocker>();
            if (!rocker) {
                rocker = bell.AddComponent<BellRocker>();
            } else {
                rocker.enabled = true;
            }
            SoundEngine.Instance.Play(bellSound);
            
        }
        /// <summary>
        /// The item takes the ladder's x and is raised by half the ladder's logical width above
        /// floorY plus the ladder's own y.
        /// </summary>
        private void PositionOnLadder(GameObject obj, GameObject ladder, float floorY) {
            obj.SetLogicalPosition(ladder.GetLogicalPositionX(),
                floorY + ladder.GetLogicalPositionY() + ladder.GetLogicalWidth() * 0.5f);
        }
        /// <summary>
        /// The search runs from the end because new floors are appended. It returns null for floors
        /// already recycled or not yet created.
        /// </summary>
        public Floor GetFloor(int id) {
            for (int i = floors.Count - 1; i >= 0; i--) {
                if (floors[i].FloorId == id) {
                    return floors[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The local floors count shadows the field, which is why the list is reached through
        /// this.floors. Example: with NumberOfFloors 4 and CurrentFloorId 1, three floors are
        /// precreated, so one floor with id 4 is added and NumberOfFloors becomes 5.
        /// </summary>
        void UpdateFloors(bool createTopFloor = false) {
            int INIT_FLOORS = 4;
            int numPrecreatedFloors = (NumberOfFloors - CurrentFloorId);
            int floors = INIT_FLOORS - numPrecreatedFloors;

            Floor topFloor = GetFloor(NumberOfFloors - 1);
            // topFloor is dereferenced only when createTopFloor is true and no floor is otherwise
            // needed. In that case, one extra floor is forced unless the top floor is already
            // last.
            if (createTopFloor && floors <= 0 && !topFloor.IsLastFloor) {
                floors = 1;
            }

            if (floors > 0) {
                for (int newFloorI = NumberOfFloors; newFloorI < (NumberOfFloors + floors); newFloorI++) {
                    // Only the final floor created in a createTopFloor call becomes the ladderless
                    // last floor.
                    bool lastFloor = createTopFloor && (newFloorI == NumberOfFloors + floors - 1);

                    // Ladder counts alternate: even ids get 2 and odd ids get 3.
                    Floor floor = AddFloor(newFloorI, 2 + (newFloorI % 2), lastFloor, false);
                    this.floors.Add(floor);
                }

                NumberOfFloors += floors;
            }

            for (int i = this.floors.Count - 1; i >= 0; i--) {
                Floor floor = this.floors[i];
                if (floor != null) {
                    // With CurrentFloorId 5, floors with ids up to 2 are cleared and returned to
                    // the pool.
                    if (floor.FloorId < CurrentFloorId - 2)
                    {
                        floor.Clear();
                        ObjectPool.Recycle(floor);
                        this.floors.RemoveAt(i);
                    } else if (floor.FloorId < CurrentFloorId + INIT_FLOORS || createTopFloor) {
                        if (!floor.IsInitialized) {
                            floor.InitFloor();
                        }
                    }
                }
            }
        }

        List<ItemHolder> PopulateCurrentFloor(Trial trial) {
            UpdateFloors();

            Floor floor = GetFloor(CurrentFloorId);
            Floor topFloor = null;
            // The next floor's ladders are used only above floor 1 and when that floor is still
            // more than two floors below the top.
            if (CurrentFloorId > 1 && CurrentFloorId + 1 < NumberOfFloors - 2) {
                topFloor = GetFloor(CurrentFloorId + 1);
            }

            int numItems = (itemsOnLadders ? floor.ladders.Count : currentLevel.moduleSettings.maxItemsOnScreen);
            if (topFloor != null && itemsOnLadders) {
                numItems += topFloor.ladders.Count;
            }

            List<ItemHolder> itemObjects = new List<ItemHolder>();

            IList<TrialItem> targets = trial.GetTargets();
            IList<TrialItem> distractors = trial.GetDistractors();

            TargetItem = trial.firstTarget;
            // Capacity is capped by the number of available items. Example: 3 ladders, 1 target
            // and 5 distractors give numItems 3 and 2 distractors.
            numItems = Mathf.Min(numItems, distractors.Count + targets.Count);
            // Every target is added even when targets alone exceed the capacity.
            foreach (var item in targets) {
                AddItem(itemObjects, item);
            }

            int numDistractors;
            // With fewer than two distractors, all of them are used unshuffled.
            if (distractors.Count >= 2) {
                distractors.Shuffle();
                numDistractors = numItems - targets.Count;
            } else {
                numDistractors = distractors.Count;
            }

            // If targets already reach maxItems, this goes to zero or below and no distractors are
            // added.
            numDistractors = Mathf.Min(currentLevel.settings.adaptationSettings.maxItems - targets.Count,
                numDistractors);
            for (int j = 0; j < numDistractors; j++) {
                var item = distractors[j % distractors.Count];
                AddItem(itemObjects, item);
            }

            // Shuffling the combined list randomises which ladder or slot holds each target.
            itemObjects.Shuffle();

            if (itemObjects.Count < numItems) {
                numItems = itemObjects.Count;
            }

            if (itemsOnLadders) {
                var ladders = floor.ladders;
                int n = Math.Min(ladders.Count, numItems);
                for (int i = 0; i < n; i++) {
                    var ladder = ladders[i];
                    var itemHolder = itemObjects[i];
                    PositionOnLadder(itemHolder.gameObject, ladder, floor.gameObject.GetLogicalPositionY());
                }

                if (n < numItems && topFloor != null) {
                    ladders = topFloor.ladders;
                    int n2 = numItems - n;

                    int firstLadderIndex = 0;
                    // A single spill-over item goes on the middle ladder of an odd count, for
                    // example index 1 of 3.
                    if (n2 == 1 && ladders.Count % 2 == 1) {
                        firstLadderIndex = ladders.Count / 2;
                    }

                    for (int i = 0; i < n2; i++) {
                        var ladder = ladders[i + firstLadderIndex];
                        var itemHolder = itemObjects[i + n];

                        PositionOnLadder(itemHolder.gameObject, ladder, topFloor.gameObject.GetLogicalPositionY());
                    }
                }
            } else {
                // Up to four items form a row 0.733 units below the floor, and the rest go in a
                // second row 0.667 units higher.
                int itemsOnTop = Math.Min(4, numItems);
                float floorY = floor.gameObject.GetLogicalPositionY() - 0.73333335f;
                LayoutItemRow(itemObjects, itemsOnTop, 0, floorY);
                if (itemsOnTop < numItems) {
                    int itemsOnBottom = numItems - itemsOnTop;
                    floorY += 0.6666667f;
                    LayoutItemRow(itemObjects, itemsOnBottom, itemsOnTop, floorY);
                }
            }

            ItemTextResizer.NormalizeTextSize(itemObjects);


            return itemObjects;
        }

        /// <summary>
        /// Slot width comes from the first item's sprite, projected to screen space and taken as
        /// twice its fraction of the screen width. Items are spaced 0.1 apart and centred on zero.
        /// Example: width 0.3 with 3 items starts at -(0.9 + 0.2) / 2 + 0.15 = -0.4, giving -0.4, 0
        /// and 0.4.
        /// </summary>
        void LayoutItemRow(List<ItemHolder> itemObjects, int numItems, int offset, float floorY) {
            Bounds b = itemObjects[0].gameObject.GetComponent<SpriteRenderer>().bounds;
            Vector3 min = mainCam.WorldToScreenPoint(new Vector3(b.min.x, b.max.y, 0));
            Vector3 max = mainCam.WorldToScreenPoint(new Vector3(b.max.x, b.min.y, 0));
            float width = 2.0f * Mathf.Abs((max.x - min.x) / Screen.width);

            float x = (width * numItems + 0.1f * (numItems - 1)) * -0.5f + width * 0.5f;
            for (int i = 0; i < numItems; i++) {
                var item = itemObjects[i + offset];
                item.gameObject.SetLogicalPosition(x, floorY);
                x += width + 0.1f;
            }
        }


        /// <summary>
        /// The returned items follow the shuffled layout order, and CurrentFloorItems holds the
        /// same holders for click handling.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial() {
            #region Trial items

            var itemObjects = PopulateCurrentFloor(activeTrial);

            CurrentFloorItems = itemObjects;
            SetTrialInstruction();
            PlayTrialInstruction(0.0f);
            List<TrialItem> trialItems = new List<TrialItem>();
            for (int i = 0; i < itemObjects.Count; i++) {
                trialItems.Add(itemObjects[i].item);
            }

            return trialItems;

            #endregion
        }



        /// <summary>
        /// The trigger is reset before being set, so a trigger still pending from an earlier
        /// reaction does not linger.
        /// </summary>
        public void PlayAvatarReaction(bool answerCorrect) {
            if (avatarAnimator == null) return;
            string[] arr = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;
            string key = arr[UnityEngine.Random.Range(0, arr.Length)];
            avatarAnimator.ResetTrigger(key);
            avatarAnimator.SetTrigger(key);
        }

        protected override IEnumerator PlayEndingAnimationRoutine() {
            // The bell ending runs only when the timer did not expire and the ghost is on or above
            // the second-to-last floor.
            if (!timeRanOut && CurrentFloorId >= NumberOfFloors - 2) // if at second last floor
            {
                CreateBell();
                float waitTime = 0.2f;
                var wait = new WaitForSeconds(waitTime);
                float waitTimer = 0;
                // Polling happens every 0.2 s while the ghost is idle. The test robot clicks on
                // each poll, and after roughly three seconds the bell is clicked automatically and
                // the loop ends.
                while (ghost.GhostIdle()) {
                    yield return wait;
                    waitTimer += waitTime;
                    if (Ekapeli.EkapeliInstance.testRobotActive) {
                        bell.GetComponent<EventDispatcher>().NotifyMouseClicked();
                    }
                    if (waitTimer > 3f) // too long
                    {
                        bell.GetComponent<EventDispatcher>().NotifyMouseClicked();
                        break;
                    }
                }

                PlayVictorySequence(
                    true,
                    avatarAnimator,
                    "Dance",
                    true
                );

                yield return new WaitForSeconds(3f);
            }
        }


        /// <summary>
        /// levelAnimPlaying stays true for the whole sequence. The end path first creates the
        /// ladderless top floor, because ClimbTop needs it.
        /// </summary>
        public IEnumerator PlayGhostCinematics(bool end = false) {
            levelAnimPlaying = true;
            if (end) {
                UpdateFloors(true);
                yield return StartCoroutine(ghost.ClimbTop());
                ghost.IsJumping = true;
            } else {
                bool targetsLeft = itemBehaviour.HasMoreCorrectAnswers();
                // The ghost climbs after the last correct answer, or after a wrong one when there
                // is no wrong-trial feedback. A correct answer with targets still left leaves it
                // in place.
                if ((!targetsLeft && ClickedItem.item.isTarget)
                    || (!trialBehaviour.feedback.HasWrongTrialFeedback && !ClickedItem.item.isTarget)) {
                    yield return StartCoroutine(ghost.Climb());
                } else if (!ClickedItem.item.isTarget) {
                    // After a fall, the ghost climbs anyway if no targets remain or clicking after
                    // a wrong answer is not allowed; otherwise it stays down for another try.
                    yield return StartCoroutine(ghost.Fall());
                    if (!targetsLeft || !trialBehaviour.feedback.AllowClickingAfterWrong) {
                        yield return StartCoroutine(ghost.Climb());
                    }
                }
            }

            levelAnimPlaying = false;
        }

        /// <summary>
        /// The base hide is started at once with zero delay while the items are reparented. It is
        /// awaited only after a first-try correct answer, and a fixed 0.25 s wait always follows.
        /// </summary>
        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay) {
            Coroutine hideRoutine = StartCoroutine(base.HideTrialItemsAfterDelay(showCorrect, 0f));

            for (int i = trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--) {
                trialItemFactory.SetTrialItemParent(trialItemFactory.activeTrialObjects[i].transform, false, true);
            }

            if (trialResult == TrialResult.CorrectOnFirst) {
                yield return hideRoutine;
            }

            yield return new WaitForSeconds(0.25f);
        }
    }
}
