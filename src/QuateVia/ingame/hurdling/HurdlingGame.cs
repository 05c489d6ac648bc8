/*
 * Runs a hurdle race between the player avatar and three generated opponents, driven by trials:
 * StartRace sets NeedToGenerateTrial, and while raceState is InTrial the game eases into slow
 * motion. Update advances physics by hand (automatic simulation is off), updates hurdles and
 * runners with one scaled delta, and recycles hurdle sets of four that fall behind the camera.
 * When HurdlingTrialBehaviour finds no trials left it calls PrepareFinishLine, which places the
 * finish, trims hurdles and may slow opponents so the player wins. Update then awards winner and
 * loser animations once every runner has stopped, and PlayEndingAnimationRoutine pans the camera.
 */
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.hurdling
{
    public class HurdlingGame : BaseTrialGame
    {
        /// <summary>
        /// Waiting is the default value, so the race is Waiting until StartRace; UpdateCamera
        /// halves the camera offset in that state.
        /// </summary>
        public enum RaceState
        {
            Waiting,
            Running,
            InTrial,
            Finishing,
            Finished
        }

        /// <summary>
        /// Lowest time scale reached in slow motion; Update also uses it as the cap on a frame's
        /// delta, and PrepareFinishLine uses it as the x tolerance for hurdles at the finish line.
        /// </summary>
        private const float BULLET_TIME_SCALE = 0.1f;

        [Header("HurdlingGame")]
        [SerializeField]
        private RunningTimer raceTimer;
        [SerializeField]
        private Transform trackLines;
        [SerializeField]
        private float cameraTrackingSmooth = 0.3f;
        [SerializeField]
        private Countdown countdown;
        [SerializeField]
        private Transform finishLine;
        [SerializeField]
        private GameObject petSpawner;

        [Header("Camera")]
        [SerializeField]
        private Camera trackCamera;
        [SerializeField]
        private float cameraOffset;
        /// <summary>
        /// SmoothDamp velocity, kept across frames so camera smoothing stays continuous.
        /// </summary>
        private float cameraVelocity;

        [Header("Hurdles")]
        [SerializeField]
        private GameObject hurdlePrefab;

        [SerializeField]
        private float hurdleStartZ;

        /// <summary>
        /// X distance between hurdle sets; currentHurdlePos advances by this each time a set is
        /// placed or recycled.
        /// </summary>
        [SerializeField]
        private float hurdleSpacing = 5f;

        [SerializeField]
        private Transform hurdlesHolder;

        /// <summary>
        /// Z distance between lanes, used both for hurdle lanes and for opponent start positions.
        /// </summary>
        [SerializeField]
        private float trackWidth = 1f;

        [Header("Opponents")]
        [SerializeField]
        private Transform runnersHolder;

        [SerializeField]
        private GameObject opponentPrefab;
                
        /// <summary>
        /// PickColor and WearRandomItem remove entries from these lists at runtime, so each pick is
        /// unique among opponents until a list runs out.
        /// </summary>
        [SerializeField]
        private List<Color> opponentSkinColors;

        [SerializeField]
        private List<Color> opponentHairColors;

        [SerializeField]
        private List<Color> opponentClothesColors;

        [SerializeField]
        private List<Color> opponentPantsColors;

        [SerializeField]
        private List<WearableItem> opponentItems;

        [SerializeField]
        private List<WearableItem> opponentShoes;

        [SerializeField]
        private List<WearableItem> boyHairItems;

        [SerializeField]
        private List<WearableItem> girlHairItems;

        [Header("Sounds")]
        [SerializeField]
        private AudioClip startPistolSound;

        [SerializeField]
        private AudioClip endingCheers;

        /// <summary>
        /// Index 0 is the player, and opponents follow in creation order.
        /// </summary>
        private List<Runner> runners = new List<Runner>();
        /// <summary>
        /// Every hurdle in creation order; each four consecutive entries form one set sharing the
        /// same HurdleSet list.
        /// </summary>
        private List<Hurdle> hurdles = new List<Hurdle>();

        internal RaceState raceState;

        /// <summary>
        /// X position where the next hurdle set goes; PrepareFinishLine puts the finish line here.
        /// </summary>
        private float currentHurdlePos;
        /// <summary>
        /// Smoothed time scale, kept between BULLET_TIME_SCALE and 1, that Update eases toward its
        /// target.
        /// </summary>
        private float currentBulletTime = 1f;

        private Runner winner;

        /// <summary>
        /// Scaled time not yet simulated; Update steps physics in fixed slices out of it.
        /// </summary>
        private float physicsTime;
        /// <summary>
        /// Set by the ending routine so that UpdateCamera stops and the camera tweens are not
        /// overridden.
        /// </summary>
        private bool endingAnimPlaying;

        private bool abortLevelEndAnimation; // in case the user exits the level before the end animation is done

        private ParticleSystemManager particleManager;

        /// <summary>
        /// Set at race start and after each trial that is not the last; cleared by GenerateTrial.
        /// </summary>
        public bool NeedToGenerateTrial
        {
            get;
            set;
        }

        public Vector3 PlayerPos
        {
            get { return playerAvatar.transform.position; }
        }

        public Vector3 FinishLinePos
        {
            get { return finishLine.position; }
        }

        public bool BulletTime
        {
            get { return raceState == RaceState.InTrial; }
        }

        /// <summary>
        /// Setting a winner scales every other runner's FinishOffset by 0.4, e.g. 2.0 becomes 0.8;
        /// setting it again compounds the reduction.
        /// </summary>
        public Runner Winner
        {
            get
            {
                return winner;
            }
            set
            {
                winner = value;

                foreach (Runner runner in runners)
                {
                    if (runner != winner)
                    {
                        runner.FinishOffset *= 0.4f;
                    }
                }
            }
        }

        /// <summary>
        /// Only set, to true, by PrepareFinishLine when no trial in the level went wrong.
        /// </summary>
        public bool PlayerMustWin
        {
            get;
            private set;
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            
            // Builds a timed level with default trial sounds and feedback test settings for
            // running the game on its own.
            level = new GameLevel("HurdlingGame-Timed");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            ApplyFeedbackTestSettings(level);

            return level;
        }

        /// <summary>
        /// Opponents are created here so that runners is filled before Start and the first Update.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            particleManager = ParticleSystemManager.Instance;

            CreateOpponents();
            
            LevelResultEvent += OnLevelEndedWithResult;
        }

        /// <summary>
        /// A cheated result sets the abort flag, which the ending routine checks both before and
        /// after waiting for the race to end.
        /// </summary>
        private void OnLevelEndedWithResult(LevelResult result, List<LogEventParameter> levelResultParams)
        {
            if (result == LevelResult.Cheated)
            {
                abortLevelEndAnimation = true;
            }
        }

        /// <summary>
        /// Start places three hurdle sets ahead of the player, at player x plus 1, 2 and 3 times
        /// hurdleSpacing, and turns automatic physics off so that only Update's stepping moves it.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial();

            raceTimer.gameObject.SetActive(false);

            currentHurdlePos = playerAvatar.transform.position.x + hurdleSpacing;

            AddHurdles();
            AddHurdles();
            AddHurdles();

            Physics.autoSimulation = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Physics.autoSimulation is a global setting, so it is restored when the game is
            // destroyed.
            Physics.autoSimulation = true;
        }

        /// <summary>
        /// The timeout timer stays paused while the instructions play; the race countdown is
        /// scheduled only from the instructions' completion callback.
        /// </summary>
        protected internal override void PlayLevelInstructionsAndStartTrial(float delay = 0.2f)
        {
            pauseTimeOutTimer = true;

            EventScheduler.Instance.ScheduleEvent(() =>
            {
                // Play the level instruction
                PlayLevelInstructions(() =>
                {
                    if (playingLevelInstructions && GameSettings.logging.fullLogs)
                    {
                        GameLogger.instance.LogLevelEvent(GameLogEventType.LevelInstructionEnd);
                    }

                    playingLevelInstructions = false;
                    pauseTimeOutTimer = false;

                    ScheduleStartRace();
                });
            },
            delay);
        }

        /// <summary>
        /// The countdown shows after 1 second and the race starts at countdownTime plus 1, so with
        /// a countdownTime of 3 the race starts at 4 seconds, when the countdown ends.
        /// </summary>
        private void ScheduleStartRace()
        {
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                countdown.Activate(true);                
            }, 1f);
            
            EventScheduler.Instance.ScheduleEvent(StartRace, countdown.countdownTime + 1f);
        }

        private void StartRace()
        {
            // Asks the framework for the first trial as soon as the runners start.
            NeedToGenerateTrial = true;
            
            countdown.gameObject.SetActive(false);
            raceTimer.gameObject.SetActive(true);
            raceTimer.StartTimer();

            raceState = RaceState.Running;

            foreach (Runner runner in runners)
            {
                runner.State = Runner.RunnerState.Running;
            }

            if (startPistolSound != null)
            {
                SoundEngine.Instance.Play(startPistolSound, 1f, 1f);
            }
        }

        /// <summary>
        /// Registers the player as runner 0, then clones three opponents into successive lanes
        /// starting at hurdleStartZ + trackWidth, each with random gender, colours and items.
        /// </summary>
        private void CreateOpponents()
        {
            // Add player as the first runner
            Runner playerRunner = playerAvatar.GetComponent<Runner>();
            playerRunner.Index = 0;
            playerRunner.SpeedMul = 1.8f; // make run animation faster!
            playerRunner.GameModule = this;

            runners.Add(playerRunner);
            
            // The prefab is deactivated so that each clone is created inactive and its components
            // start only after the avatar settings are applied at SetActive(true).
            opponentPrefab.SetActive(false);

            float zOffset = hurdleStartZ + trackWidth;
            const int NUM_RUNNERS_ADD = 3;

            for (int i = 0; i < NUM_RUNNERS_ADD; i++)
            {
                Vector3 pos = new Vector3(playerRunner.transform.position.x, 0f, zOffset);
                GameObject opponent = Instantiate(opponentPrefab, pos, opponentPrefab.transform.rotation, runnersHolder);

                NPCAvatarSettings settings = opponent.GetComponent<NPCAvatarSettings>();
                Runner opponentRunner = opponent.GetComponent<Runner>();
                opponentRunner.Index = runners.Count;
                opponentRunner.SpeedMul = Random.Range(1.7f, 1.9f); // make run animation faster!
                opponentRunner.GameModule = this;

                runners.Add(opponentRunner);
                                
                settings.Gender = Random.value < 0.5f ? Gender.boy : Gender.girl;

                // randomize avatar colors
                settings.SkinColor = PickColor(opponentSkinColors);
                settings.HairColor = PickColor(opponentHairColors);
                settings.ClothesColor = PickColor(opponentClothesColors);
                settings.PantsColor = PickColor(opponentPantsColors);

                // randomize clothes (chance for none) & shoes
                if (Random.value > 0.25f)
                {
                    WearRandomItem(settings, settings.Gender == Gender.boy ? boyHairItems : girlHairItems);
                }

                // The integer Random.Range excludes its upper bound, so each opponent gets 3 or 4
                // items.
                int numItemsToWear = Random.Range(3, 5);
                for (int j = 0; j < numItemsToWear; j++)
                {
                    WearRandomItem(settings, opponentItems);
                }

                // Shoes are not removed from the list, so opponents may share a pair.
                WearRandomItem(settings, opponentShoes, false);

                opponent.SetActive(true);

                zOffset += trackWidth;
            }

            opponentPrefab.SetActive(true);
        }

        /// <summary>
        /// Returns a random colour and removes it from the list; an empty or null list gives white.
        /// </summary>
        private static Color PickColor(List<Color> colors)
        {
            if (colors == null || colors.Count <= 0)
            {
                return Color.white;
            }

            int randomIndex = Random.Range(0, colors.Count);
            Color color = colors[randomIndex];
            colors.RemoveAt(randomIndex);
            
            return color;
        }

        /// <summary>
        /// Adds a random item's prefab ID to the equipped items; with dontReuse the item is removed
        /// from the list, and an empty or null list adds nothing.
        /// </summary>
        private static void WearRandomItem(NPCAvatarSettings settings, List<WearableItem> items, bool dontReuse = true)
        {
            if (items == null || items.Count <= 0)
            {
                return;
            }

            int randomIndex = Random.Range(0, items.Count);
            WearableItem item = items[randomIndex];

            if (dontReuse)
            {
                items.RemoveAt(randomIndex);
            }

            settings.GetEquippedItems().Add(item.prefabID);
        }

        /// <summary>
        /// Places one set of four hurdles across the lanes at currentHurdlePos, links each to the
        /// shared group list and its lane index, records its spawn position, then moves
        /// currentHurdlePos one spacing ahead.
        /// </summary>
        private void AddHurdles()
        {
            float zOffset = hurdleStartZ;
            List<Hurdle> group = new List<Hurdle>(4);

            for (int i = 0; i < 4; i++)
            {
                GameObject hurdle = Instantiate(hurdlePrefab,
                                                new Vector3(currentHurdlePos, 0f, zOffset),
                                                hurdlePrefab.transform.rotation,
                                                hurdlesHolder);

                Hurdle hurdleScript = hurdle.GetComponent<Hurdle>();
                hurdles.Add(hurdleScript);
                group.Add(hurdleScript);
                hurdleScript.HurdleSet = group;
                hurdleScript.Index = i;
                hurdleScript.OrigPosition = hurdleScript.transform.position;

                zOffset += trackWidth;
            }

            currentHurdlePos += hurdleSpacing;
        }

        /// <summary>
        /// Clears the request flag, then builds a line trial through the positioning factory
        /// between the instruction text and its audio.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            NeedToGenerateTrial = false;
            PositioningItemFactory sf = trialItemFactory as PositioningItemFactory;
            
            SetTrialInstruction();
            sf.GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked);
            PlayTrialInstruction();

            return activeTrial.Items;
        }

        /// <summary>
        /// Enters Finishing, puts the finish line at the next hurdle position, puts the pet spawner
        /// 2 units past it, and hides hurdles at or beyond the line.
        /// </summary>
        internal void PrepareFinishLine()
        {
            raceState = RaceState.Finishing;
            finishLine.gameObject.SetActive(true);

            Vector3 newFinishLinePos = finishLine.position;
            newFinishLinePos.x = currentHurdlePos;
            finishLine.position = newFinishLinePos;

            // required to avoid ending the level and thus removing the race track at once!
            levelAnimPlaying = true;

            // prepare pet spawner: do it now since we add new hurdles too btw
            Vector3 petSpawnerPos = petSpawner.transform.position;
            petSpawnerPos.x = newFinishLinePos.x + 2f;
            petSpawner.transform.position = petSpawnerPos;

            // place camera not directly after the player during finale, set pos based on the pet spawner
            cameraOffset *= 0.25f;

            // remove unwanted hurdles: do this now, not earlier, as the last set specifically adds up...          
            Vector3 endLinePos = finishLine.position;

            foreach (Hurdle hurdle in hurdles)
            {
                if (!hurdle.gameObject.activeSelf)
                {
                    continue;
                }

                Vector3 hurdlePos = hurdle.transform.position;

                // A hurdle within 0.1 of the finish line, or past it, is hidden and ignored.
                if (Mathf.Abs(hurdlePos.x - endLinePos.x) < BULLET_TIME_SCALE || hurdlePos.x > endLinePos.x)
                {
                    // wrong part of the track, remove
                    hurdle.gameObject.SetActive(false);
                    hurdle.Ignore = true;
                }
            }

            // in the upcoming ending sequence the player must always win if no trial in the level went wrong
            // also make all opponents go slower to ensure win
            int reallyWrongCount = wrongTrialsInLevel;

            if (trialResult != TrialResult.CorrectOnFirst)
            {
                reallyWrongCount++;
            }

            if (reallyWrongCount <= 0)
            {
                PlayerMustWin = true;

                // True when no opponent is ahead of the player; the player then gets a smaller
                // boost (1.01 instead of 1.04), and opponents are capped at a higher animation
                // multiplier (1.7 instead of 1.5).
                bool raceIsNearlyASickDraw = true;
                float playerX = runners[0].transform.position.x;

                foreach (Runner runner in runners)
                {
                    if (runner.IsPlayer)
                    {
                        continue;
                    }

                    float dist = runner.transform.position.x - playerX;

                    if (dist > 0f)
                    {
                        raceIsNearlyASickDraw = false;
                        break;
                    }
                }

                foreach (Runner runner in runners)
                {
                    if (runner.IsPlayer)
                    {
                        // speed up a bit, of course - peek to check if race is near perfect draw
                        runner.Speed = raceIsNearlyASickDraw ? 1.01f : 1.04f;
                    }
                    else
                    {
                        // slow down!
                        runner.SpeedMul = Mathf.Min(raceIsNearlyASickDraw ? 1.7f : 1.5f, runner.SpeedMul);

                        if (runner.Speed > 1f)
                        {
                            runner.Speed = 1f; // avoid opg running faster than the player's absolute top speed for the simulated race rubberbanding
                         }
                    }
                }
            }
        }

        /// <summary>
        /// Returns early if the level was skipped or aborted, waits until Update clears
        /// levelAnimPlaying in the Finished state, then pans and tilts the camera over 5 seconds
        /// and plays victory music after 4 seconds if the player won.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (levelWasSkipped || abortLevelEndAnimation)
            {
                yield break;
            }

            // wait for ending anim to finish...
            while (levelAnimPlaying)
            {
                yield return null;
            }

            // winner index known at this point...
            if (abortLevelEndAnimation || Winner == null)
            {
                yield break;
            }

            // Stops UpdateCamera so that the tweens below control the camera.
            endingAnimPlaying = true;

            // move and tilt camera a bit to create a panning effect
            Vector3 camPos = trackCamera.transform.position;
            camPos.x = playerAvatar.transform.position.x + 0.5f;
            camPos.y -= 2f;
            camPos.z += 2.5f;

            Vector3 camRot = trackCamera.transform.localEulerAngles;
            camRot.x -= 4.5f;

            GoKitLite.instance.positionTo(trackCamera.transform, 5f, camPos, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            GoKitLite.instance.localRotationTo(trackCamera.transform, 5f, camRot, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).setDelay(0.5f);

            // wait until race is over...
            yield return new WaitForSeconds(4f);

            // play music!
            if (levelSounds.victoryMusic != null && Winner.IsPlayer)
            {
                SoundEngine.Instance.Play(levelSounds.victoryMusic, 0.3f, 1f);
            }

            yield return new WaitForSeconds(2f);
        }

        protected override void Update()
        {
            base.Update();

            // The frame delta is capped at 0.1 and eased toward the target scale, e.g. at delta
            // 0.016 entering a trial from 1: 1 + (0.1 - 1) * 0.016 * 3 = 0.957, and the scaled
            // delta is 0.016 * 0.957 = 0.0153.
            float camFocusDt = Mathf.Min(BULLET_TIME_SCALE, Time.deltaTime);
            
            float slowTimeTarget = BulletTime ? BULLET_TIME_SCALE : 1f;
            float slowTimeDelta = slowTimeTarget - currentBulletTime;
            float newTimeScale = Mathf.Clamp(currentBulletTime + (slowTimeDelta * camFocusDt * 3f), BULLET_TIME_SCALE, 1f);
            currentBulletTime = newTimeScale;

            camFocusDt *= newTimeScale;
            physicsTime += camFocusDt;

            // Physics steps at 15% of fixedDeltaTime, i.e. 0.003 s when fixedDeltaTime is 0.02, so
            // physics keeps a fine step even when time is slowed.
            float fixedDt = Time.fixedDeltaTime * 0.15f;

            while (physicsTime >= fixedDt)
            {
                physicsTime -= fixedDt;
                Physics.Simulate(fixedDt);
            }

            particleManager.SetSimulationSpeed(newTimeScale);
            // Hurdles, runners, particles and the race timer all use the same scaled delta, so
            // slow motion affects them equally.
            raceTimer.CustomDeltaTime = camFocusDt;            

            // update racers and hurdles
            foreach (Hurdle hurdle in hurdles)
            {
                hurdle.UpdateHurdle(camFocusDt);
            }

            foreach (Runner runner in runners)
            {
                runner.UpdateRunner(camFocusDt, hurdles, newTimeScale);
            }

            // generate new hurdles when needed
            int trialsLeft = trialCountBehaviour.GetTrialsLeft(true);
            Vector3 camPos = trackCamera.transform.position;

            for (int i = 0; i < hurdles.Count; i++)
            {
                Hurdle hurdle = hurdles[i];

                // A hurdle more than 12 units behind the camera triggers handling of its whole
                // set: the set moves to currentHurdlePos while a trial is active or trials remain,
                // and is hidden otherwise.
                if (hurdle.transform.position.x < camPos.x - 12f)
                {
                    bool movedHurdleSet = false;

                    // enough trials left, move the same hurdle set to the new position ahead and reset anim state
                    foreach (Hurdle hurdleInSet in hurdle.HurdleSet)
                    {
                        if (raceState == RaceState.InTrial || trialsLeft > 0)
                        {
                            Vector3 newPos = hurdleInSet.transform.position;
                            newPos.x = currentHurdlePos;
                            hurdleInSet.transform.position = newPos;                            
                            hurdleInSet.ResetHurdle();

                            movedHurdleSet = true;
                        }
                        else
                        {
                            // no need for new hurdles, hide set           
                            hurdleInSet.gameObject.SetActive(false);
                            hurdleInSet.Ignore = true;
                        }
                    }

                    if (movedHurdleSet)
                    {
                        currentHurdlePos += hurdleSpacing;
                    }

                    // Moves i four entries further on top of the loop's own increment.
                    i += 4;
                }
            }

            // race state
            if (raceState == RaceState.Finishing)
            {
                Vector3 realFinishLinePos = finishLine.position;

                if (raceTimer.enabled)
                {
                    if (runners[0].transform.position.x > realFinishLinePos.x)
                    {
                        raceTimer.StopTimer();                        
                    }
                }

                int finished = 0;

                foreach (Runner runner in runners)
                {
                    if (runner.State == Runner.RunnerState.Stopped)
                    {
                        ++finished;
                    }
                }

                if (finished >= runners.Count)
                {
                    if (Winner == null)
                    {
                        Debug.LogError("Race winner should be decided by now!");
                    }
                    else
                    {
                        // set winner and loser states
                        Winner.Animator.SetBool("Winner", true);

                        foreach (Runner runner in runners)
                        {
                            if (runner != Winner)
                            {
                                runner.Animator.SetBool("Loser", true);
                                runner.LookAtWinner(Winner.transform);
                            }
                        }
                    }

                    raceState = RaceState.Finished;
                    
                    if (endingCheers != null)
                    {
                        SoundEngine.Instance.Play(endingCheers, 0.5f, 1f);
                    }
                }
            }
            else if (raceState == RaceState.Finished) // ending animation play
            {
                if (Winner != null)
                {
                    // whirl around player!
                    Winner.transform.Rotate(0f, 90f * camFocusDt, 0f);
                }
                
                levelAnimPlaying = false;
            }

            // place a specific debug line indicating the current hurdle for testimg purposes
            Debug.DrawLine(new Vector3(currentHurdlePos, 0f, -5f), new Vector3(currentHurdlePos, 0f, 5f), Color.cyan);

            // update cam
            UpdateCamera(camFocusDt);

            // (in ending anim only:) update pet spawner rotation...
            if (petSpawner.activeSelf)
            {
                petSpawner.transform.LookAt(playerAvatar.transform, Vector3.up);
                Vector3 eulers = petSpawner.transform.eulerAngles;
                eulers.x = eulers.z = 0f;
                petSpawner.transform.eulerAngles = eulers;
            }
        }

        /// <summary>
        /// The track lines follow the camera's x in LateUpdate, after Update has moved the camera.
        /// </summary>
        private void LateUpdate()
        {
            // update track line separately as their pivot is the finish line..
            Vector3 linePos = trackLines.position;         
            linePos.x = trackCamera.transform.position.x; 
            trackLines.position = linePos;
        }

        /// <summary>
        /// Smooth-damps the camera x toward player x plus the offset, using the scaled delta; it
        /// does nothing while the ending tweens run, and the 1e4 maximum speed leaves the speed
        /// effectively unlimited.
        /// </summary>
        private void UpdateCamera(float dt)
        {
            if (endingAnimPlaying)
            {
                return;
            }

            Transform camTrans = trackCamera.transform;
            Vector3 camPos = camTrans.position;
            Vector3 playerPos = playerAvatar.transform.position;
            float offset = (raceState == RaceState.Waiting) ? cameraOffset * 0.5f : cameraOffset;

            camPos.x = Mathf.SmoothDamp(camPos.x, playerPos.x + offset, ref cameraVelocity, cameraTrackingSmooth, 1e4f, dt);

            camTrans.position = camPos;
        }
    }
}
