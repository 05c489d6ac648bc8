/*
 * Runs a trial game in which each trial spawns one flower per target and distractor item inside a
 * spawn rectangle off to the right of the view. The flowers and the ground then slide into view
 * while the frog hops, after which the flowers' colliders are enabled so the player can click
 * them. Start caches components, sizes the playfield from the orthographic camera through Resized,
 * and begins the first trial after a croak; GenerateTrial builds each trial and starts
 * MoveInPlace. Update draws the frog from the shared frogFrame field, pulls bees listed in
 * beesBeingEaten toward the mouth, stretches the tongue and integrates the hop. The correct and
 * wrong flower routines use flowerAnimationsRunning so that trialAnimPlaying is cleared only when
 * the last overlapping animation finishes.
 */
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.froggame
{
    public class FrogGame : BaseTrialGame
    {
        /// <summary>
        /// The byte value of each frame is cast and used as an index into frogSprites, so the
        /// sprite array must follow this order.
        /// </summary>
        internal enum FrogFrames : byte { IDLE = 0, EAT = 1, SAD = 2, HAPPY = 3, JUMP = 4, CROAK_1 = 5, CROAK_2 = 6 }

        [Header("FrogGame")]
        public GameObject prefabFlower;
        public FrogGameCinematic cinematic;
        public GameObject frog;
        public Sprite[] frogSprites;
        private SpriteRenderer frogSpriteRenderer;
        public GameObject character;
        public GameObject flowerExplosionPrefab;
        
        public int totalAmountOfFlowers = 10;
        /// <summary>
        /// Although public, this is overwritten by Resized with one full view width (twice the
        /// half-width).
        /// </summary>
        public float groundMoveAmount;

        /// <summary>
        /// totalAmountOfTrials is read once in Start and is the denominator MoveGrounds uses to
        /// place the character.
        /// </summary>
        private int totalAmountOfTrials, correctAnswersInTrial;

        public float movementDuration = 2f;
        /// <summary>
        /// The frog's resting position; its y is the floor the hop bounces on and the lower clamp
        /// in ApplyNextFrogPosition.
        /// </summary>
        private Vector3 frogPosition;
        public bool showStartCinematic = true;
        public float tongueSpeed = 8;
        /// <summary>
        /// Offset from the frog's pivot to its mouth: the tongue starts here and eaten bees are
        /// pulled toward it.
        /// </summary>
        private Vector3 tongueOffset;
        public float frogHoppingTime = 3f;
        private Rect flowerSpawnArea;
        /// <summary>
        /// Shared animation state: coroutines and Update write it, and Update turns it into the
        /// displayed sprite every unpaused frame.
        /// </summary>
        internal FrogFrames frogFrame;
        internal bool frogHopping;
        public float jumpSpeed = 5;
        public float hoppingGravity = 2;
        public float beeStruggleSpeed = 30;
        private CharacterController frogController;
        /// <summary>
        /// The character moves from characterStartX toward characterEndX as trials run out;
        /// characterEndX defaults to -1.
        /// </summary>
        internal float characterStartX, characterEndX = -1;
        /// <summary>
        /// Frog velocity; its y is reset to jumpSpeed on each touch of the floor and reduced by
        /// gravity each frame.
        /// </summary>
        internal Vector3 frogMoveDirection = Vector3.zero;
        /// <summary>
        /// Bees currently flying to the mouth; the last entry is the tongue target, and entries can
        /// become null once their objects are destroyed.
        /// </summary>
        internal List<Transform> beesBeingEaten;
        internal Vector3 characterRotationInGame = Vector3.zero;
        internal Vector3 characterScaleInGame = Vector3.zero;
        public float characterIrisMovement = .05f;
        private LineRenderer tongue;
        /// <summary>
        /// flowers holds the current trial's flowers; previousFlowers are slid off screen and
        /// destroyed by MoveGrounds.
        /// </summary>
        internal List<GameObject> flowers, previousFlowers;
        internal float characterYInGame;
        internal float frogYInGame;
        /// <summary>
        /// Keeps the boing from replaying on consecutive frames while the frog is still at or below
        /// the floor.
        /// </summary>
        private bool soundPlaying;

        private Camera mainCam;

        /// <summary>
        /// Displacement shared by the front ground tween and every flower move, so flowers appear
        /// fixed to the ground.
        /// </summary>
        Vector3 frontGroundMove;
        public GameObject frontGround;
        public GameObject bgGrass;
        internal float frontGroundY, bgGrassY;
        
        /// <summary>
        /// Cached and reused on every croak step instead of allocating a new wait object each time.
        /// </summary>
        private WaitForSeconds croakWait = new WaitForSeconds(0.1f);

        /// <summary>
        /// Count of correct and wrong flower animations still running; GenerateTrial throws if it
        /// is not zero.
        /// </summary>
        private int flowerAnimationsRunning;
        
        private float frontSpeed = 2.5f;

        [Header("Sounds")]
        public AudioClip boingSound;
        public AudioClip croakSound;
        public AudioClip burb;
        public AudioClip munch;

        /// <summary>
        /// The delegate instance is stored so the same object that was attached can be detached in
        /// OnDestroy.
        /// </summary>
        private DefaultDelegate resolutionChangeDelegate;

        protected override void Start()
        {
            base.Start();

            if (cinematic == null)
            {
                cinematic = GetComponent<FrogGameCinematic>();
            }

            // mainCam must be assigned before Resized, which reads its orthographic size and
            // aspect.
            mainCam = Camera.main;
            Resized();
            characterStartX = character.transform.position.x;


            flowers = new List<GameObject>();
            previousFlowers = new List<GameObject>();
            beesBeingEaten = new List<Transform>();
            frogPosition = frog.transform.position;
            frogController = frog.GetComponent<CharacterController>();
            frogSpriteRenderer = frog.GetComponent<SpriteRenderer>();
            tongue = frog.GetComponent<LineRenderer>();

            frogMoveDirection = Vector3.zero;
            tongueOffset = new Vector3(0.03f, .06f, 0.2f);

            // Called with the same true argument MoveGrounds uses, so the ratio computed there is
            // trials left over this starting count.
            totalAmountOfTrials = trialCountBehaviour.GetTrialsLeft(true);

            resolutionChangeDelegate = Resized;
            ResolutionChange.Instance.AttachListener(resolutionChangeDelegate, true);

            StartCoroutine(StartFirstTrial());
        }
        /// <summary>
        /// The croak runs alongside the one-second wait, and then the instructions play and the
        /// trial starts.
        /// </summary>
        IEnumerator StartFirstTrial()
        {
            StartCoroutine(Croak());
            yield return new WaitForSeconds(1f);
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected override void OnDestroy()
        {
            // Detached before the base teardown so a resolution change cannot call Resized on a
            // destroyed object.
            ResolutionChange.DetachListener(resolutionChangeDelegate);
            StopAllCoroutines();
            base.OnDestroy();
        }

        /// <summary>
        /// Worked example with orthographic size 5 and a 16:9 aspect: width is about 8.89,
        /// groundMoveAmount is 17.78 and frontGroundMove is -44.44 on x. The spawn rectangle spans
        /// x 40 to 48.9 and y -1.25 to 3.75, so flowers shifted by -44.44 land between x -4.44 and
        /// 4.44, in the middle half of the view.
        /// </summary>
        void Resized()
        {
            float orthoSize = mainCam.orthographicSize;
            float width = orthoSize * mainCam.aspect;

            groundMoveAmount = width * 2f;
            frontGroundMove = Vector3.left * frontSpeed * groundMoveAmount;

            flowerSpawnArea = new Rect(groundMoveAmount * frontSpeed - width * .5f, -orthoSize * .25f, width * 1, orthoSize * 1);

            //Walls
            GameObject leftWall = GameObject.Find("LeftWall");
            GameObject rightWall = GameObject.Find("RightWall");
            GameObject leftSpawnWall = GameObject.Find("LeftSpawnWall");
            GameObject rightSpawnWall = GameObject.Find("RightSpawnWall");
            Vector3 wallPosLeft = leftWall.transform.position;
            wallPosLeft.x = -width;
            leftWall.transform.position = wallPosLeft;
            // Each spawn wall sits at the spawn rectangle's center offset by the screen wall's
            // position, so it flanks the spawn area the way the screen walls flank the view.
            leftSpawnWall.transform.position = new Vector3(flowerSpawnArea.center.x, flowerSpawnArea.center.y, 0) + wallPosLeft;

            Vector3 wallPosRight = rightWall.transform.position;
            wallPosRight.x = width;
            rightWall.transform.position = wallPosRight;
            rightSpawnWall.transform.position = new Vector3(flowerSpawnArea.center.x, flowerSpawnArea.center.y, 0) + wallPosRight;
        }
        
        internal IEnumerator Croak(float delay = 0, bool playSound = true)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            if (playSound)
            {
                SoundEngine.Instance.Play(croakSound);
            }

            // Two cycles of four 0.1-second frames take 0.8 seconds, after which the frog returns
            // to idle.
            for (int i = 0; i < 2; i++)
            {
                frogFrame = FrogFrames.HAPPY;
                yield return croakWait;
                frogFrame = FrogFrames.CROAK_1;
                yield return croakWait;
                frogFrame = FrogFrames.CROAK_2;
                yield return croakWait;
                frogFrame = FrogFrames.CROAK_1;
                yield return croakWait;
            }
            frogFrame = FrogFrames.IDLE;
        }

        protected override void Update()
        {
            base.Update();

            if (Game.Paused) return;

            // This is skipped while paused, so the sprite stays on its last frame until the game
            // resumes.
            frogSpriteRenderer.sprite = frogSprites[(byte)frogFrame];
            for (int i = 0; i < beesBeingEaten.Count; i++)
            {
                Transform beeTrans = beesBeingEaten[i];
                if (beeTrans != null)
                {
                    Transform parent = beesBeingEaten[i].parent;
                    if (parent != null)
                    {
                        // A target bee eases all the way to the mouth at tongueSpeed per second;
                        // with speed 8 at 60 fps it covers about 13% of the remaining gap each
                        // frame.
                        if (parent.GetComponent<ItemHolder>().item.isTarget)
                        {
                            beeTrans.position = Vector3.Lerp(beeTrans.position, frog.transform.position + tongueOffset, tongueSpeed * Time.deltaTime);
                        }
                        else
                        {
                            // A non-target bee aims at the mouth plus the mouth-to-flower vector
                            // divided by 4 + 1.5·sin. The divisor swings between 2.5 and 5.5, so
                            // the bee wobbles between 1/5.5 and 1/2.5 of the way back toward its
                            // flower.
                            float nn = Mathf.Sin(Time.timeSinceLevelLoad * beeStruggleSpeed);
                            beeTrans.position = Vector3.Lerp(beeTrans.position, frog.transform.position + tongueOffset + (parent.position - (frog.transform.position + tongueOffset)) / (4 + (nn *= 1.5f)), tongueSpeed * Time.deltaTime);
                        }
                    }
                    // Must be eaten by now, no parent = null
                }
            }
            if (beesBeingEaten.Count > 0)
            {
                tongue.enabled = true;
                frogFrame = FrogFrames.EAT;
                // The tongue runs from the mouth to the most recently added bee, nudged 0.1 along
                // z.
                tongue.SetPosition(0, frog.transform.position + tongueOffset);
                Transform beeTrans = beesBeingEaten[beesBeingEaten.Count - 1];
                if (beeTrans != null)
                {
                    tongue.SetPosition(1, beeTrans.position + Vector3.forward * .1f);
                    // The tongue thins as the bee gets farther away: at distance 1 the width is
                    // 0.03, and from about 1.875 onward it stays at the 0.0125 floor.
                    float wd = Mathf.Max(.0125f, (2.5f - Vector3.Distance(frog.transform.position, beeTrans.position)) * .02f);
                    tongue.startWidth = wd;
                    tongue.endWidth = wd;
                }
                else
                {
                    // Bee must be eaten by now
                    tongue.enabled = false;
                }
            }
            else
            {
                tongue.enabled = false;
            }

            if (frogHopping)
            {
                // At or below the rest height, the upward velocity is reset to jumpSpeed, which
                // produces repeated bounces for as long as frogHopping is true.
                if (frog.transform.position.y <= frogPosition.y)
                {
                    if (!soundPlaying)
                    {
                        SoundEngine.Instance.Play(boingSound);
                        soundPlaying = true;
                    }

                    frogMoveDirection.y = jumpSpeed;
                }
                else
                {
                    soundPlaying = false;
                }
                if (frogMoveDirection.y > frog.transform.position.y)
                {
                    frogFrame = FrogFrames.JUMP;
                }
                else
                {
                    frogFrame = FrogFrames.IDLE;
                }

                ApplyNextFrogPosition();
            }
            else if (frog.transform.position.y > frogPosition.y)
            {
                ApplyNextFrogPosition();

                if (frogMoveDirection.y > frog.transform.position.y)
                {
                    frogFrame = FrogFrames.JUMP;
                }
                else
                {
                    frogFrame = FrogFrames.IDLE;
                }
            }
        }
        private void ApplyNextFrogPosition()
        {
            frogMoveDirection.y -= hoppingGravity * Time.deltaTime;

            Vector3 moveVec = frogMoveDirection * Time.deltaTime;
            // Clamps the step so the frog lands exactly on its rest height: at 0.1 above rest with
            // a planned step of -0.3, the step becomes -0.1.
            float floatingMin = Mathf.Max(frogPosition.y - frog.transform.position.y, moveVec.y);   //Don't go below the flower level
            moveVec.y = floatingMin;
            // The move goes through the CharacterController, so colliders can block the frog.
            frogController.Move(moveVec);
        }
        protected internal override List<TrialItem> GenerateTrial()
        {
            if(flowerAnimationsRunning != 0)
            {
                // A new trial cannot start while a flower animation is still changing shared state
                // such as beesBeingEaten or trialAnimPlaying.
                throw new System.InvalidOperationException("There were "+ flowerAnimationsRunning +" animations running when tried to start a new trial!");
            }
            correctAnswersInTrial = 0;

            List<TrialItem> trialItemsForCurrentTrial = new List<TrialItem>();
            var trialTargets = activeTrial.GetTargets();
            var trialDistractors = activeTrial.GetDistractors();

            trialItemsForCurrentTrial.AddRange(trialTargets);

            int distractorCount = trialDistractors.Count;
            int maxItems = currentLevel.settings.moduleSettings.maxItemsOnScreen;
            // Targets are never trimmed; only distractors are cut to fit maxItemsOnScreen. For
            // example, with a limit of 6, 2 targets and 7 distractors, 4 distractors are kept. If
            // the targets alone exceed the limit, the count goes negative and no distractors are
            // added.
            if ((distractorCount + trialTargets.Count) > maxItems)
            {
                distractorCount = maxItems - trialTargets.Count;
                Debug.LogWarning(string.Format("FrogGame can only show {0} items, reducing distactor count from {1} to {2}", maxItems, trialDistractors.Count, distractorCount));
            }
            for (int i = 0; i < distractorCount; i++)
                trialItemsForCurrentTrial.Add(trialDistractors[i]);

            for (int i = 0; i < trialItemsForCurrentTrial.Count; i++)
            {
                // Each flower gets a uniformly random position inside the off-screen spawn
                // rectangle, at z 0.
                Vector3 spawnPos = new Vector3(Random.Range(flowerSpawnArea.x, flowerSpawnArea.x + flowerSpawnArea.width), Random.Range(flowerSpawnArea.y, flowerSpawnArea.y + flowerSpawnArea.height), 0);
                GameObject flower = Instantiate(prefabFlower, spawnPos, prefabFlower.transform.rotation);
                flowers.Add(flower);
                trialItemFactory.SetTrialItemParent(flower.transform, true, true);

                ItemHolder itemHolder = flower.AddComponent<ItemHolder>();
                itemHolder.item = trialItemsForCurrentTrial[i];
                flower.name = itemHolder.item.name;

                // Clicks are routed to the shared item behaviour, which receives the flower
                // object.
                flower.AddEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked);
            }

            //normalize text sizes
            List<TextMeshPro> itemTextsInTrial = new List<TextMeshPro>();
            for (int i = 0; i < flowers.Count; i++)
            {
                GameObject item = flowers[i];
                ItemHolder itemHolder = item.GetComponent<ItemHolder>();
                Transform center = item.transform.Find("Center");
                TextMeshPro textMesh = item.GetComponentInChildren<TextMeshPro>();
                itemTextsInTrial.Add(textMesh);
                textMesh.text = itemHolder.item.RichText;
                // The text child stays hidden while flowers slide in; SetFlowerTextVisible in
                // MoveInPlace reactivates this same child.
                center.GetChild(0).gameObject.SetActive(false);
            }
            // The texts are collected first so their sizes can be normalized together as one
            // group.
            ItemTextResizer.NormalizeTextSize(itemTextsInTrial);

            SetTrialInstruction();

            // The items are returned right away while the slide-in runs as a coroutine.
            StartCoroutine(MoveInPlace(0.25f));
            return trialItemsForCurrentTrial;
        }


        internal IEnumerator MoveInPlace(float timeBeforeStart)
        {
            // levelAnimPlaying stays true for the whole slide-in, and is cleared only if the level
            // is still running with an active trial.
            levelAnimPlaying = true;

            yield return new WaitForSeconds(timeBeforeStart);

            // Flower moves, frog hopping and ground movement start in the same frame and all last
            // frogHoppingTime, so they finish together.
            MoveFlowersInPlace();

            StartCoroutine(StartFrogHopping());

            MoveGrounds();

            yield return new WaitForSeconds(frogHoppingTime);

            for (int i = 0; i < flowers.Count; i++)
            {
                var flower = flowers[i];
                // A destroyed Unity object tests as false here, and the loop stops at the first
                // one it meets.
                if (!flower) break;
                SetFlowerTextVisible(flower, true);
                flower.GetComponent<Collider2D>().enabled = true;
            }

            if (!levelEnded && activeTrial != null)
            {
                levelAnimPlaying = false;
                while (trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
                {
                    //Wait to start
                    yield return null;
                }
            }
        }

        private void MoveGrounds()
        {
            bgGrass.GetComponent<MovingBackgroundMesh>().MoveGround(0.5f, frogHoppingTime);
            frontGround.GetComponent<GroundAnimScript>().MoveGround(frontSpeed * groundMoveAmount, frogHoppingTime);

            // The character's x is interpolated by the fraction of trials left. For example, with
            // start 2, end -1 and 5 of 10 trials left, it moves to -1 + 0.5·3 = 0.5, using a
            // linear tween over the hop time.
            var newCharPos = new Vector3(characterEndX + trialCountBehaviour.GetTrialsLeft(true) * 1f / totalAmountOfTrials * 1f * (characterStartX - characterEndX), character.transform.position.y, character.transform.position.z);
            GoKitLite.instance.positionTo(character.transform, frogHoppingTime, newCharPos).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            for (int i = 0; i < previousFlowers.Count; i++)
            {
                var flower = previousFlowers[i];
                if (!flower) break;
                ScriptFlower scrFlo = flower.GetComponent<ScriptFlower>();
                // Last round's flowers move by the same displacement as the ground, leaving the
                // view. Their colliders are disabled at once, and each flower is destroyed when
                // the move ends.
                scrFlo.MoveFlower(flower.transform.position + frontGroundMove, frogHoppingTime);
                flower.GetComponent<Collider2D>().enabled = false;
                Destroy(flower, frogHoppingTime);   //Destroy the flowers from the previous round after the movement is done
            }
        }

        private void MoveFlowersInPlace()
        {
            for (int i = 0; i < flowers.Count; i++)
            {
                var flower = flowers[i];
                if (!flower) break;
                ScriptFlower scrFlo = flower.GetComponent<ScriptFlower>();
                // The collider stays off during the move and is re-enabled by MoveInPlace after
                // frogHoppingTime.
                scrFlo.MoveFlower(flower.transform.position + frontGroundMove, frogHoppingTime);
                flower.GetComponent<Collider2D>().enabled = false;
            }
        }

        internal IEnumerator CorrectFlowerAnimRoutine(GameObject flower)
        {
            trialBehaviour.trialAnimPlaying = true;

            // Both counters rise before any wait, so GenerateTrial sees the animation running from
            // its first frame.
            flowerAnimationsRunning++;
            correctAnswersInTrial++;

            flower.GetComponent<Renderer>().enabled = false;
            // The explosion is placed 0.01 farther along z so it draws behind the hidden flower's
            // position, and it is removed after one second.
            GameObject flowerExplosion = Instantiate(flowerExplosionPrefab, flower.transform.position + Vector3.forward * .01f, flowerExplosionPrefab.transform.rotation);
            Destroy(flowerExplosion, 1);

            character.GetComponent<EyeFollower>().lookAt = flower.transform;
            yield return new WaitForSeconds(0.3f);

            // The flower may have been destroyed during the 0.3-second wait, so the bee is eaten
            // only if it still exists; it must have a child named Bee.
            if (flower != null)
            {
                SoundEngine.Instance.Play(munch);
                Transform beeTrans = flower.transform.Find("Bee");      //Kill the bee
                beeTrans.gameObject.SetActive(false);
                beesBeingEaten.Remove(beeTrans);
            }

            frogFrame = FrogFrames.HAPPY;

            // The croak is not awaited; the 0.5-second wait below overlaps it.
            StartCoroutine(Croak(playSound: false));

            yield return new WaitForSeconds(0.5f);

            // Only the last overlapping animation to finish clears trialAnimPlaying.
            if (--flowerAnimationsRunning == 0)
            {
                trialBehaviour.trialAnimPlaying = false;
            }

            character.GetComponent<EyeFollower>().lookAt = frog.transform;
        }
        internal IEnumerator WrongFlowerAnimRoutine(GameObject flower)
        {
            trialBehaviour.trialAnimPlaying = true;

            flowerAnimationsRunning++;

            character.GetComponent<EyeFollower>().lookAt = flower.transform;
            yield return new WaitForSeconds(1f);    //time the bee has to fly to the frog

            // Removing the bee stops Update from pulling it toward the mouth, which lets the
            // flower's escape movement take over.
            beesBeingEaten.Remove(flower.transform.Find("Bee"));    //Spare the bee
            flower.GetComponent<ScriptFlower>().BeeEscape();

            character.GetComponent<EyeFollower>().lookAt = frog.transform;
            frogFrame = FrogFrames.SAD;

            yield return new WaitForSeconds(.5f);               //Wait for the sad frog
            // Waits for the 0.25-second delay plus the 0.8-second croak before releasing the
            // counter.
            yield return StartCoroutine(Croak(0.25f));  //Frog croaks - and waits a little

            // With the EndShowCorrect wrong-answer feedback, trialAnimPlaying is left true here
            // even after the last animation ends.
            if (--flowerAnimationsRunning == 0 && trialBehaviour.feedback.wrong != TrialWrongFeedback.EndShowCorrect)
            {
                trialBehaviour.trialAnimPlaying = false;
            }
        }

        internal void SetFlowerTextVisible(GameObject flower, bool value)
        {
            Transform center = flower.transform.Find("Center");
            // This guard lets flowers without a text child pass through without error.
            if (center.childCount > 0)
            {
                center.GetChild(0).gameObject.SetActive(value);
            }
        }

        private IEnumerator StartFrogHopping()
        {
            // Update bounces the frog only while this flag is true; it is cleared after
            // frogHoppingTime.
            frogHopping = true;
            yield return new WaitForSeconds(frogHoppingTime);
            frogHopping = false;
        }

        public override GameLevel GetLevelForTesting()
        {
            // Builds a standalone level with default sounds and an item-occurrence adaptation
            // value of 2, for running the game without normal level data.
            GameLevel level = new GameLevel("FrogGame");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            if (cinematic != null)
            {
                // The end cinematic runs to completion when one is assigned, and is followed by a
                // fixed one-second pause.
                yield return StartCoroutine(cinematic.LevelEndCinematic());
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
