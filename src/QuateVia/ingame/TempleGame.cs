/*
 * Runs a trial game in which the avatar stands on a square grid of generated floor tiles and picks
 * item symbols placed on nearby tiles. Start builds the grid, applies a random theme, places the
 * player and a distant goal tile, then randomly marks some tiles unusable. Each trial,
 * GenerateTrial searches outward from the player's tile in a square spiral for usable, on-screen
 * tiles and attaches one symbol per tile, usually moving the target nearer the goal. It also fills
 * the hint banner. The correct-answer routine walks or jumps the avatar onto the chosen tile and
 * re-rolls the tiles. The wrong-answer routine drops the tile and hops the avatar back. The shared
 * state is the tile list, which is indexed row by row, along with the current and previous player
 * tile and the levelAnimPlaying and trialAnimPlaying flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuateVia.game;
using QuateVia.adaptation;
using QuateVia.avatar;
using TMPro;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.levels;
using Prime31.GoKitLite;
using QuateVia.sound;

namespace QuateVia.ingame
{
    public class TempleGame : BaseTrialGame
    {
        #region static constants

        /// <summary>
        /// Bounds for newGoalTimer; RandomGoalPosition passes MAX + 1 to the integer Random.Range,
        /// so the timer is drawn from 2 to 4 inclusive.
        /// </summary>
        private const int NEW_GOAL_BETWEEN_TRIALS_MIN = 2;
        private const int NEW_GOAL_BETWEEN_TRIALS_MAX = 4;
        /// <summary>
        /// Compared against the squared tile distance in IsJumpRequired. Straight and diagonal
        /// neighbours (1 or 2) are walked to, and anything further needs a jump. For example, dx =
        /// 2, dy = 0 gives 4 &gt; 2, so the avatar jumps.
        /// </summary>
        private const int MIN_TILE_DISTANCE_FOR_JUMP = 2;

        /// <summary>
        /// Hashed once so SetTrigger can use the integer overload instead of a string lookup on
        /// every call.
        /// </summary>
        private static readonly int TRIGGER_WRONG_ANSWER = Animator.StringToHash("WrongAnswer");
        private static readonly int TRIGGER_JUMP = Animator.StringToHash("JumpTrigger");

        /// <summary>
        /// Bit flags for the map edges the spiral in FindNearTiles has stepped past. Once all four
        /// are set, every remaining spiral position lies outside the map.
        /// </summary>
        private enum MapBorders : byte
        {
            NONE = 0,
            UP = 1 << 0,
            DOWN = 1 << 1,
            LEFT = 1 << 2,
            RIGHT = 1 << 3,
            ALL = UP | DOWN | LEFT | RIGHT
        }

        #endregion

        #region editor exposed fields

        [Header("TempleGame")]
        [SerializeField] private TempleGameTheme[] themes;
        /// <summary>
        /// Picked at random from themes in Start and applied to the walls and every tile.
        /// </summary>
        private TempleGameTheme theme;

        [SerializeField] private Transform playerWrapper;
        private Animator avatarAnimator;
        private AvatarAnimationAdjuster avatarAdjuster;
        [SerializeField] private float jumpDuration = 1f;
        [SerializeField] private float jumpHeight = 2f;

        /// <summary>
        /// Sampled in MakeSomeTilesUnusable with a relative distance in 0..1. The result is the
        /// chance that a tile is unusable, or, in the usable-only-near-player mode, a tile stays
        /// usable only when the value is below 0.1.
        /// </summary>
        [SerializeField] private AnimationCurve unusableTilesSpread;

        [SerializeField] private GameObject banner;
        [SerializeField] private TMP_Text bannerText;

        /// <summary>
        /// Handed to the adaptation object in Start.
        /// </summary>
        [SerializeField] private AnimationCurve adaptationDistractorCurve;
        public GameObject smokePuffPrefab;
        [SerializeField] private Sprite missingSymbolSprite;

        [Header("Avatar Animation")]
        [SerializeField] private AnimationCurve playerJumpCurve;
        [SerializeField] private float idleRotationDelay = 1f;
        [SerializeField] private TempleGameLadder ladder;
        [SerializeField] private Light torchLight;
        [SerializeField] private Transform avatarForwardPoint;
        [SerializeField] private float avatarHeadTrackingSpeed = 1f;
        private Transform torch;

        [Header("Sounds")]
        [SerializeField] private SoundSet jumpSound;
        [SerializeField] private SoundSet landingSound;
        [SerializeField] private SoundSet footstepSounds;
        [SerializeField] private SoundSet tileFallSound;
        public AudioClip smokePuffSound;

        [Header("Dynamic Light")]
        [SerializeField] private Light dynamicLight;
        [SerializeField] private float lightFadeDelay;
        [SerializeField] private Color lightColorCorrect = Color.green;
        [SerializeField] private Color lightColorWrong = Color.red;
        [SerializeField] private float lightFadeDuration = 1f;

        [Header("Camera")]
        [SerializeField] private Camera movingCamera;
        /// <summary>
        /// The x component clamps camera world x and the y component clamps camera world z; camera
        /// height is never clamped.
        /// </summary>
        [SerializeField] private Vector2 cameraExtentsMin = Vector2.zero;
        [SerializeField] private Vector2 cameraExtentsMax = Vector2.zero;
        /// <summary>
        /// Added to cameraTargetPos. The Vector2.zero default converts to a Vector3 with zero z.
        /// </summary>
        [SerializeField] private Vector3 cameraOffsetFromPlayer = Vector2.zero;
        [SerializeField] private float cameraTrackingSmooth = 0.3f;
        /// <summary>
        /// Velocity state carried between SmoothDamp calls; UpdateCamera zeroes it when snapping so
        /// a later smooth move starts from rest.
        /// </summary>
        private Vector3 cameraVelocity = Vector3.zero;
        /// <summary>
        /// Point the camera follows. It is set when the player is placed and when a correct answer
        /// moves the avatar.
        /// </summary>
        private Vector3 cameraTargetPos;

        [Header("Tiles")]
        [SerializeField] private GameObject[] tilePrefabs;
        [SerializeField] private Transform tileHolder;
        /// <summary>
        /// The grid is mapSizeInTiles by mapSizeInTiles tiles, one world unit apart, starting at
        /// -mapSizeInTiles / 2 (integer division) on x and z.
        /// </summary>
        [SerializeField] private int mapSizeInTiles = 16;
        [SerializeField] private float heightNoiseScale = 1f;
        /// <summary>
        /// Scales the Perlin noise value into a downward offset, so tiles sit between 0 and about
        /// heightVariation below zero.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float heightVariation;
        [SerializeField] private float rotationVariation = 5f;
        [SerializeField, Range(0f, 2f)] private float floorTileAnimDuration = 1f;

        [Header("Walls")]
        [SerializeField] private MeshRenderer[] wallRenderers;

        #endregion

        #region fields

        private AnimatorLookAtTarget avatarIKTarget;
        private TempleGameAdaptation templeAdaptation;
        /// <summary>
        /// Row-major order: the tile at (x, y) is at index y * mapSizeInTiles + x. This matches the
        /// loop order in GenerateTileMap and the lookup in GetTile.
        /// </summary>
        private List<TempleTile> tiles = new List<TempleTile>();
        /// <summary>
        /// Reused buffer that FindNearTiles clears and refills.
        /// </summary>
        private List<TempleTile> nearTiles = new List<TempleTile>();
        /// <summary>
        /// Symbols of the current trial. LateUpdate billboards them, and OnSetTrialItemsVisible
        /// toggles them.
        /// </summary>
        private List<TempleTrialObject> trialSymbols = new List<TempleTrialObject>();
        /// <summary>
        /// Counts down in Update only while no level or trial animation plays. When it crosses
        /// zero, the avatar turns toward the camera side once.
        /// </summary>
        private float idleRotationTimer;
        private int currentPlayerX, currentPlayerY;
        /// <summary>
        /// The tile the player stood on before the last move. FindNearTiles never offers it, so no
        /// symbol lands on the tile just left.
        /// </summary>
        private int lastPlayerX, lastPlayerY;
        /// <summary>
        /// Goal tile the target symbol is biased toward. It is re-rolled when newGoalTimer runs
        /// out.
        /// </summary>
        private int goalTileX, goalTileY;
        /// <summary>
        /// Correct answers left before a new goal is chosen. Because it is post-decremented, a
        /// value of n gives a new goal on the (n + 1)th correct answer.
        /// </summary>
        private int newGoalTimer;
        /// <summary>
        /// Id of the running dynamic light fade tween, or -1 when none is running.
        /// </summary>
        private int lightTweenID = -1;
        /// <summary>
        /// Intensity captured in Start. Each light burst restores it, because the previous fade
        /// left the light at zero.
        /// </summary>
        private float dynamicLightIntensity;
        /// <summary>
        /// Set by Escape once the level has ended. The ending routine checks it after each wait and
        /// stops early.
        /// </summary>
        private bool abortEndAnimation;

        #endregion

        #region properties

        public List<TempleTrialObject> TrialSymbols { get { return trialSymbols; } }

        #endregion

        /// <summary>
        /// Builds a standalone level with the content file and difficulty parameters, 10 trials,
        /// and a fixed list of 18 item words as raw content.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("TempleGame");

            level.settings.adaptationSettings.AddAdaptationParam<string>(TempleGameAdaptation.AdaptationParams.contentFile, "levels/TempleGameContent.txt");
            level.settings.adaptationSettings.AddAdaptationParam<float>(TempleGameAdaptation.AdaptationParams.difficultyAdvanceMul, 1f);
            level.settings.adaptationSettings.AddAdaptationParam<float>(TempleGameAdaptation.AdaptationParams.globalDifficultyAdvanceMul, 1f);

            level.settings.adaptationSettings.trialCount = 10;
            level.settings.itemSettings.allowChangeItemCase = true;
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

            level.contentRawData.Add("worm");
            level.contentRawData.Add("apple");
            level.contentRawData.Add("umbrella");
            level.contentRawData.Add("ball");
            level.contentRawData.Add("sun");
            level.contentRawData.Add("hammer");
            level.contentRawData.Add("tree");
            level.contentRawData.Add("butterfly");
            level.contentRawData.Add("bat");
            level.contentRawData.Add("bird");
            level.contentRawData.Add("bee");
            level.contentRawData.Add("shovel");
            level.contentRawData.Add("crown");
            level.contentRawData.Add("flower");
            level.contentRawData.Add("octopus");
            level.contentRawData.Add("lizard");
            level.contentRawData.Add("snail");
            level.contentRawData.Add("car");

            return level;
        }

        /// <summary>
        /// The order matters. Tiles must exist before ApplyTheme and before the floor animation
        /// runs MakeSomeTilesUnusable, and the player must be placed before the goal, because the
        /// goal's distance is measured from the player.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Setup
            playerWrapper.gameObject.SetActive(true);

            // Get adaptation and override some settings
            templeAdaptation = this.adaptation as TempleGameAdaptation;
            // Assumes the adaptation is a TempleGameAdaptation; any other type gives null here and
            // this line throws.
            templeAdaptation.DistractorCurve = adaptationDistractorCurve;

            // Finalize UI setup
            SetBannerVisible(false);
            HideDynamicLight();
            // Read after hiding the light; deactivating the GameObject leaves the intensity value
            // as it was.
            dynamicLightIntensity = dynamicLight.intensity;

            // Find character components
            avatarAdjuster = playerWrapper.GetComponentInChildren<AvatarAnimationAdjuster>();
            avatarAnimator = playerWrapper.GetComponentInChildren<Animator> ();
            // The IK component is added at runtime. It starts with no head target and holds the
            // left hand at 0.75 weight on the scene object named "Torch IK Target", which keeps
            // the torch hand posed.
            avatarIKTarget = avatarAnimator.gameObject.AddComponent<AnimatorLookAtTarget>();
            avatarIKTarget.animator = avatarAnimator;
            avatarIKTarget.lookAtTarget = null;
            avatarIKTarget.leftHandIKTarget = GameObject.Find("Torch IK Target").transform;
            avatarIKTarget.leftHandIKWeight = .75f;
            // Kept so DropTorch and PutOutTorch can move the torch and stop its particles during
            // the ending.
            torch = playerAvatar.GetEquippedVisibleItem(AvatarSlot.leftHandItem).transform;

            // Make tiles and set some of them as unusable
            GenerateTileMap();

            // Apply theme
            theme = themes[UnityEngine.Random.Range(0, themes.Length)];
            // Must run after GenerateTileMap, since it themes each tile in the list.
            ApplyTheme(theme);

            // Place player and animate floor tiles
            RandomPlayerPosition();
            RandomGoalPosition();
            // Runs as a coroutine alongside the instructions; it marks some tiles unusable around
            // the new player tile.
            StartCoroutine(AnimateFloorTiles());

            // Play instructions and start the trial..
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stop the dynamic light
            HideDynamicLight();
        }

        /// <summary>
        /// Holds levelAnimPlaying true while the floor is re-rolled. If the level ended during the
        /// optional delay, it stops before touching any tile.
        /// </summary>
        internal IEnumerator AnimateFloorTiles(float delay = 0f)
        {
            levelAnimPlaying = true;

            if (delay > 0f) {
                yield return new WaitForSeconds(delay);
            }

            if (levelEnded) {
                yield break;
            }

            // Make some tiles unusable..
            MakeSomeTilesUnusable(true);

            // Animate the map falling into place..
            yield return new WaitForSeconds(floorTileAnimDuration);

            levelAnimPlaying = false;
        }

        /// <summary>
        /// Works on a shuffled copy of the trial items. Only min(item count, near-tile count)
        /// symbols are created, but the full shuffled list is returned.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            // Generate list of trial items
            List<TrialItem> trialItems = new List<TrialItem>(activeTrial.Items);
            trialItems.Shuffle();

            // Clear previous trial symbols
            trialSymbols.Clear();

            // Find near tiles for the items
            int hintTargetTileX = -1;
            int hintTargetTileY = -1;
            // Searches a radius of 4 for usable, viewport-visible tiles sorted by distance. With
            // more than four items, vertical distance is weighted 1.5 so the symbols spread
            // sideways.
            FindNearTiles(currentPlayerX, currentPlayerY, ref nearTiles, 4, true, true, trialItems.Count > 4);
            if (nearTiles.Count > 0) {

                // Create symbols
                int itemCount = Mathf.Min(trialItems.Count, nearTiles.Count);

                // 80% chance to try placing the target item on the tile closest to the goal
                if (UnityEngine.Random.value < .8) {

                    Vector3 targetPos = GetWorldPosForTile(goalTileX, goalTileY, 0f);
                    int targetIdx = trialItems.IndexOf(activeTrial.firstTarget);
                    float minDistSqr = float.MaxValue;
                    int minDistIdx = 0;
                    // Only the first itemCount tiles get symbols, so only they are candidates. Any
                    // target shuffled past itemCount is swapped onto a visible tile.
                    for (int j = 0; j < itemCount; j++) {

                        Vector3 dx = nearTiles[j].OriginalPos - targetPos;
                        // Height is ignored so the noise-based tile height does not affect which
                        // tile counts as nearest.
                        dx.y = 0f;
                        float distSqr = dx.sqrMagnitude;
                        if (distSqr < minDistSqr) {
                            minDistSqr = distSqr;
                            minDistIdx = j;
                        }
                    }

                    // Swap closest item with target item
                    if (targetIdx != minDistIdx && UnityEngine.Random.value < .9f) {
                        var temp = trialItems[minDistIdx];
                        trialItems[minDistIdx] = trialItems[targetIdx];
                        trialItems[targetIdx] = temp;
                        // Debug line from the goal to the chosen tile, drawn for 2 seconds in the
                        // scene view only.
                        Debug.DrawLine(targetPos, nearTiles[minDistIdx].OriginalPos, Color.red, 2f);
                    }
                }

                for (int iTile = 0; iTile < itemCount; iTile++) {
                    TrialItem item = trialItems[iTile];
                    TempleTile tile = nearTiles[iTile];

                    // Find sprite for item
                    Sprite symbolSprite = ResourceList.Instance.GetSprite(item.Image);
                    // Falls back to the placeholder sprite so a missing image still shows a
                    // clickable symbol.
                    if (symbolSprite == null) {
                        Debug.LogWarning("Did't find sprite for symbol " + item);
                        symbolSprite = missingSymbolSprite;
                    }

                    // Create symbol object
                    TempleTrialObject trialObject = trialItemFactory.CreateItem(item) as TempleTrialObject;
                    trialObject.Item = item;
                    trialObject.AddClickHandler(new GameEventListener<MouseClickedEvent>(ItemClicked));
                    trialObject.SetSymbol(symbolSprite, this);

                    // Attach symbol to the tile
                    trialObject.Tile = tile;
                    tile.Item = trialObject;
                    trialSymbols.Add(trialObject);

                    // Records the tile of the first target placed, converted back to grid indices
                    // by rounding, so FormatHintText can choose the close or far wording.
                    if (item.isTarget && hintTargetTileX < 0) {
                        GetTileForWorldPos(tile.OriginalPos, out hintTargetTileX, out hintTargetTileY);
                    }
                }

                if (nearTiles.Count < trialItems.Count) {
                    Debug.LogError("Didn't find usable tiles for all trial items: " + nearTiles.Count + " vs " + trialItems.Count + "!");
                }
            }
            else {
                Debug.LogError("Didn't find any usable tiles near player, pos: " + currentPlayerX + "," + currentPlayerY);
            }

            // Show instructions
            TrialItem targetItem = null;
            List<TrialItem> distractors = new List<TrialItem>();
            foreach (TempleTrialObject trialObject in trialSymbols) {
                if (trialObject.Item.isTarget && targetItem == null) {
                    targetItem = trialObject.Item;
                    continue;
                }
                distractors.Add(trialObject.Item);
            }

            string hintText = templeAdaptation.GetCurrentHintText(targetItem, distractors);
            // Replaces the "(near / far)" part of the adaptation hint with one option, based on
            // whether reaching the target needs a jump.
            FormatHintText(hintTargetTileX, hintTargetTileY, ref hintText);
            bannerText.text = hintText;

            // Activate banner..
            SetBannerVisible(true);

            return trialItems;
        }

        /// <summary>
        /// Also usable from the inspector's context menu. The current and previous tiles are set
        /// together so FindNearTiles does not exclude a stale tile.
        /// </summary>
        [ContextMenu("Randomize Player Position")]
        private void RandomPlayerPosition()
        {
            currentPlayerX = lastPlayerX = UnityEngine.Random.Range(0, mapSizeInTiles);
            currentPlayerY = lastPlayerY = UnityEngine.Random.Range(0, mapSizeInTiles);

            // Keeps the wrapper's height and snaps the avatar target and camera straight to the
            // new tile, without smoothing.
            playerWrapper.position = GetWorldPosForTile(currentPlayerX, currentPlayerY, playerWrapper.position.y);
            avatarAdjuster.targetPosition = playerWrapper.position;
            cameraTargetPos = playerWrapper.position;
            UpdateCamera(false);
        }

        /// <summary>
        /// Re-draws the goal until it lies far enough from the player, giving up after 100 tries
        /// and keeping the last draw.
        /// </summary>
        private void RandomGoalPosition()
        {
            int iterations = 0;
            int distSqr = 0, dx, dy;
            // Minimum distance is 40% of the map side, squared. For a 16-tile map that is
            // round(6.4) = 6, so the distance squared must reach 36.
            int minDistSqr = Mathf.RoundToInt(mapSizeInTiles * 0.4f);
            minDistSqr *= minDistSqr;
            do {
                goalTileX = UnityEngine.Random.Range(0, mapSizeInTiles);
                goalTileY = UnityEngine.Random.Range(0, mapSizeInTiles);
                dx = currentPlayerX - goalTileX;
                dy = currentPlayerY - goalTileY;
                distSqr = dx * dx + dy * dy;
            } while (++iterations < 100 && distSqr < minDistSqr);

            newGoalTimer = UnityEngine.Random.Range(NEW_GOAL_BETWEEN_TRIALS_MIN, NEW_GOAL_BETWEEN_TRIALS_MAX + 1);
        }

        /// <summary>
        /// Hiding is immediate; showing goes through a coroutine so the banner can fade in over one
        /// frame.
        /// </summary>
        public void SetBannerVisible(bool visible)
        {
            if (!visible) {
                banner.SetActive(false);
                return;
            }

            StartCoroutine(ActivateBannerRoutine());
        }

        /// <summary>
        /// Expects a CanvasGroup on the banner. The alpha stays at 0 for one frame and then jumps
        /// to 1.
        /// </summary>
        private IEnumerator ActivateBannerRoutine()
        {
            banner.SetActive(true);

            // Quick fade without animation
            CanvasGroup canvasGroup = banner.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            yield return null;
            canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Escape works here only after the level ended. It cuts the ending routine short and
        /// clears the level animation flag.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            // Check for level skipping..
            if (GInput.GetKeyDown(KeyCode.Escape) && levelEnded) {
                abortEndAnimation = true;
                levelAnimPlaying = false;
            }

            // Update avatar rotation when idle
            if (idleRotationTimer > 0f && !levelAnimPlaying && !trialBehaviour.trialAnimPlaying)
            {
                // Runs only while the timer is positive, so the turn fires once per reset. The
                // target is half a unit up and one unit toward -z from the avatar.
                idleRotationTimer -= Time.deltaTime;
                if(idleRotationTimer <= 0f) {
                    FacePlayer(playerWrapper.position + new Vector3(0f, 0.5f, -1f));
                }
            }

            // Update tiles
            foreach (TempleTile tile in tiles) {
                // Every tile is stepped each frame so its usable state, height and delay
                // animations progress.
                tile.UpdateTile();
            }
        }

        /// <summary>
        /// Camera tracking and billboard turning run after Update has moved and rotated the avatar,
        /// so symbols face the camera's final pose for the frame.
        /// </summary>
        private void LateUpdate()
        {
            // Apply camera tracking after rotations and movements have been resolved in Update()
            UpdateCamera();

            // Update billboards 
            Transform cameraTr = movingCamera.transform;
            foreach (TempleTrialObject trialSymbol in trialSymbols) {
                trialSymbol.UpdateBillboard(cameraTr);
            }
        }

        /// <summary>
        /// Moves the camera to the tracked point plus the offset, clamped on x and z to the
        /// configured extents. It either smooth-damps there or snaps and resets the velocity.
        /// </summary>
        private void UpdateCamera(bool smoothly = true)
        {
            Transform cameraTr = movingCamera.transform;
            Vector3 cameraTarget = cameraTargetPos + cameraOffsetFromPlayer;

            // Clamp horizontal (x,z) positions
            Vector3 extentsMin = new Vector3(
                cameraExtentsMin.x,
                0f,
                cameraExtentsMin.y);
            Vector3 extentsMax = new Vector3(
                cameraExtentsMax.x,
                0f,
                cameraExtentsMax.y);

            cameraTarget.x = Mathf.Clamp(cameraTarget.x, extentsMin.x, extentsMax.x);
            cameraTarget.z = Mathf.Clamp(cameraTarget.z, extentsMin.z, extentsMax.z);

            if (smoothly) {
                // Move current position towards the camera target position
                cameraTr.position = Vector3.SmoothDamp(
                    cameraTr.position,  // current
                    cameraTarget,       // target
                    ref cameraVelocity, // smooted velocity
                    cameraTrackingSmooth);
            }
            else {
                cameraVelocity = Vector3.zero;
                cameraTr.position = cameraTarget;
            }
        }

        /// <summary>
        /// Walks a square spiral out from (tileX, tileY). Segment lengths run 1, 1, 2, 2, 3, 3 and
        /// so on, and the walk stops at the first step outside the search square. With radius 1, it
        /// visits all eight neighbours and stops at (+2, -1). Out-of-map starts return an empty
        /// list.
        /// </summary>
        private void FindNearTiles(int tileX, int tileY, ref List<TempleTile> nearTiles, int searchRadius, bool sortByDistance = true, bool includeOnlyUsableTiles = true,
            bool preferHorizontalLayout = true)
        {
            nearTiles.Clear();
            if (tileX < 0 || tileX >= mapSizeInTiles || tileY < 0 || tileY >= mapSizeInTiles) {
                return;
            }

            // Find tiles along a square spiral
            MapBorders mapBorders = MapBorders.NONE;
            // Starts by heading right (+x). The turn below maps the direction (dx, dy) to (-dy,
            // dx), so the spiral goes right, up, left, then down.
            int
                dx = 1, dy = 0,
                segmentLength = 1,
                tx = tileX, ty = tileY,
                segmentStepCount = 0,
                i = 0;

            while(true) {
                // Move to next position on the spiral
                tx += dx;
                ty += dy;
                i++;

                // The spiral only leaves the square of side 2 * radius + 1 after covering it, so
                // this is the normal exit.
                if (Mathf.Abs(tx - tileX) > searchRadius || Mathf.Abs(ty - tileY) > searchRadius) {
                    break;
                }

                TempleTile tile = GetTile(tx, ty);

                // Start a new segment?
                if (++segmentStepCount == segmentLength)
                {
                    segmentStepCount = 0;

                    // 'rotate' 90 degrees
                    int buffer = dx;
                    dx = -dy;
                    dy = buffer;

                    // Increment segment length if necessary
                    if (dy == 0) {
                        segmentLength++;
                    }
                }

                // Remember any reached map borders
                if (tx < 0) { mapBorders |= MapBorders.LEFT; }
                else if (tx >= mapSizeInTiles) { mapBorders |= MapBorders.RIGHT; }

                if (ty < 0) { mapBorders |= MapBorders.DOWN; }
                else if (ty >= mapSizeInTiles) { mapBorders |= MapBorders.UP; }

                // All four borders are crossed only when the radius exceeds the map. After that,
                // no further position can be inside the map.
                if ((byte)(mapBorders & MapBorders.ALL) == (byte)MapBorders.ALL) {
                    break;
                }

                // Don't accept illegal tiles
                if (tx == tileX && ty == tileY || tx == lastPlayerX && ty == lastPlayerY) { // don't allow current nor previous position
                    continue;
                }

                // Skip repeated layer of tiles above us, items will look kinda funny..
                if (tx == tileX && ty > tileY) {
                    continue;
                }

                // Positions off the map come back as null from GetTile and are skipped here.
                if (tile == null || (includeOnlyUsableTiles && !tile.Usable)) {
                    continue;
                }

                Vector3 tilePos = tile.transform.position;
                // Checks a point 0.6 units above the tile. The Vector2 conversion drops the
                // viewport depth.
                Vector2 tilePosScreen = movingCamera.WorldToViewportPoint(tilePos + new Vector3(0, 0.6f, 0f));

                // Must be inside view..
                if (tilePosScreen.x < .1f || tilePosScreen.x > .9f || tilePosScreen.y < .1f || tilePosScreen.y > .9f) {
                    continue;
                }

                nearTiles.Add(tile);
            }

            // Sort results by distance..
            if (sortByDistance) {
                // Shuffled first so that tiles at equal distance come out in random order after
                // the sort.
                nearTiles.Shuffle(); // secondary sorting order is random

                float verticalPenalty = preferHorizontalLayout ? 1.5f : 1f;
                nearTiles.Sort(delegate (TempleTile a, TempleTile b)
                {
                    int tx1, ty1, tx2, ty2;
                    GetTileForWorldPos(a.transform.position, out tx1, out ty1);
                    GetTileForWorldPos(b.transform.position, out tx2, out ty2);
                    // Distance is the larger of |dx| and |dy| times the penalty. With a penalty of
                    // 1.5, a tile at (1, 1) scores 1.5, placing it after (1, 0) at 1 but before
                    // (2, 0) at 2.
                    var d1 = Mathf.Max(Mathf.Abs(tx1 - tileX), Mathf.Abs(ty1 - tileY) * verticalPenalty);
                    var d2 = Mathf.Max(Mathf.Abs(tx2 - tileX), Mathf.Abs(ty2 - tileY) * verticalPenalty);
                    return d1.CompareTo(d2);
                });
            }
        }

        /// <summary>
        /// Can be run from the inspector. DestroyImmediate clears old children back to front so
        /// that child indices stay valid during removal.
        /// </summary>
        [ContextMenu("Rebuild Tilemap")]
        private void GenerateTileMap()
        {
            tiles.Clear();

            // Clear old tiles..
            for (int i = tileHolder.childCount - 1; i >= 0; --i)
            {
                DestroyImmediate(tileHolder.GetChild(i).gameObject);
            }

            // Create new tiles..
            float heightNoiseOffsetX = UnityEngine.Random.Range(-10, 10);
            float heightNoiseOffsetY = UnityEngine.Random.Range(-10, 10);
            // Integer division comes before the float conversion, so this start value matches the
            // half used in GetWorldPosForTile. For a 16-tile map, tiles run from -8 to 7.
            float worldZ = -mapSizeInTiles / 2;
            for (int ty = 0; ty < mapSizeInTiles; ++ty)
            {
                float worldX = -mapSizeInTiles / 2;
                for (int tx = 0; tx < mapSizeInTiles; ++tx)
                {
                    // "Randomly" select one of the tile variations..
                    GameObject tileGo = Instantiate(GetTilePrefab());
                    TempleTile tile = tileGo.GetComponent<TempleTile>();
                    tileGo.name = String.Format("Tile_{0},{1}", tx, ty);

                    // Calculate height from noise..
                    float heightNoise = Mathf.PerlinNoise(heightNoiseOffsetX + worldX * heightNoiseScale, heightNoiseOffsetY + worldZ * heightNoiseScale);
                    float heightOffset = heightVariation * heightNoise;

                    // Setup position
                    tileGo.transform.position = new Vector3(worldX, -heightOffset, worldZ);
                    // Stored separately from the transform so the tile keeps its resting height
                    // while its position animates.
                    tile.TileHeight = -heightOffset;

                    // Setup parenting
                    tileGo.transform.SetParent(tileHolder, true);

                    // Setup mesh rotation to pick one of four different..
                    tile.tileMesh.localEulerAngles = new Vector3(0f, 90f * UnityEngine.Random.Range(0, 4), 0f);

                    // Setup tile rotation to make grid look slightly irregular..
                    if (rotationVariation > 0f) {
                        // The small random yaw leaves the tile centre on the grid, so
                        // GetTileForWorldPos can still round positions back to indices.
                        tileGo.transform.eulerAngles = new Vector3(0f, UnityEngine.Random.Range(-rotationVariation, rotationVariation), 0f);
                    }

                    // Set tile usable
                    tile.Usable = true;

                    // Remember 
                    tiles.Add(tile);

                    worldX += 1;
                }
                worldZ += 1;
            }
        }

        /// <summary>
        /// Re-rolls every tile's usable flag and animation delay, then always keeps the player's
        /// own tile usable with no delay.
        /// </summary>
        void MakeSomeTilesUnusable(bool avoidNearPlayer = false, bool usableOnlyNearPlayer = false)
        {
            Vector3 currentPos = GetWorldPosForTile(currentPlayerX, currentPlayerY);

            // Randomize unusable tiles
            foreach (TempleTile tile in tiles)
            {
                if (avoidNearPlayer) {
                    Vector3 tilePos = tile.transform.position - currentPos;
                    tilePos.y = 0f;
                    // Squared distance divided by the map side, clamped. On a 16-tile map, a tile
                    // 3 units away gives 9 / 16 = 0.5625, and one 4 or more units away gives 1.
                    float relDist = Mathf.Clamp01(tilePos.sqrMagnitude / mapSizeInTiles);
                    float usableFactor = unusableTilesSpread.Evaluate(relDist);
                    if (usableOnlyNearPlayer) {
                        // Ending mode: only tiles where the curve is below 0.1 stay up, so the
                        // floor shrinks to the area the curve keeps near the player.
                        tile.Usable = usableFactor < .1f;
                    }
                    else {
                        tile.Usable = UnityEngine.Random.value >= usableFactor;
                    }

                    // Calculate & setup tile animation delay
                    relDist = tilePos.magnitude;
                    // The delay grows by 0.1 s per unit of flat distance plus up to 0.05 s of
                    // jitter. A tile 5 units away waits 0.5 to 0.55 s.
                    tile.AnimationDelay = relDist * 0.1f + UnityEngine.Random.value * 0.05f;
                }
                else {
                    // Without distance shaping, each tile is usable with an 80% chance and
                    // animates at once.
                    tile.Usable = UnityEngine.Random.value > 0.2f;
                    tile.AnimationDelay = 0f;
                }
            }

            // Ensure that current tile is usable, and has no delay!
            TempleTile currentTile = GetTile(currentPlayerX, currentPlayerY);
            if (currentTile != null) {
                currentTile.Usable = true;
                currentTile.AnimationDelay = 0f;
            }
        }

        /// <summary>
        /// A click may come from a child collider, so the sender is replaced with the symbol's root
        /// object before the item behaviour sees it.
        /// </summary>
        void ItemClicked(MouseClickedEvent e)
        {
            TempleTrialObject trialObject = e.sender.GetComponentInParent<TempleTrialObject>();
            e.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(e);
        }

        public void PlayCorrectAnswerAnim(TempleTrialObject item, Vector3 targetPos)
        {
            StartCoroutine(CorrectAnswerAnimRoutine(item, targetPos));
        }

        /// <summary>
        /// Correct answer sequence: turn and flash, record the move, then jump or walk onto the
        /// item's tile. After that it may pick a new goal and re-rolls the floor. levelAnimPlaying
        /// stays true for the whole routine.
        /// </summary>
        IEnumerator CorrectAnswerAnimRoutine(TempleTrialObject item, Vector3 targetPos)
        {
            // Make avatar turn towards the item
            FacePlayer(targetPos + new Vector3(0f, 0.5f, 0f));

            // Play burst of light at the target position
            ShowDynamicLightAt(
                targetPos + new Vector3(0f, 0.5f, 0f), 
                lightColorCorrect,
                lightFadeDuration, lightFadeDelay);

            // Animation part 1, hold still and wait for up to a second..
            levelAnimPlaying = true;
            yield return new WaitForSeconds(0.5f);

            // Animation part 2, jump to the new position, lerp camera, scale sprites as the player is up and down..

            // Check if we need to jump
            int tx, ty;
            GetTileForWorldPos(targetPos, out tx, out ty);
            // Computed from the old tile before the current position is overwritten below.
            bool shouldJump = IsJumpRequired(currentPlayerX, currentPlayerY, tx, ty);

            // Update current tile position
            lastPlayerX = currentPlayerX;
            lastPlayerY = currentPlayerY;
            GetTileForWorldPos(targetPos, out currentPlayerX, out currentPlayerY);

            // Update movement and look targets
            avatarAdjuster.targetPosition = new Vector3(targetPos.x, playerWrapper.position.y, targetPos.z);
            cameraTargetPos = avatarAdjuster.targetPosition;

            // Let the things be a bit..
            yield return new WaitForSeconds(0.3f);

            if (shouldJump) {
                // Tell animator to play jump..
                Vector3 jumpTargetPos = avatarAdjuster.targetPosition;
                avatarAnimator.SetTrigger(TRIGGER_JUMP);
                // The adjuster is disabled so it does not fight the tween over the wrapper
                // position while in the air.
                avatarAdjuster.enabled = false;

                // Start jumping..
                int tweenId = GoKitLite.instance.positionTo(playerWrapper, jumpDuration, jumpTargetPos, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
                SoundEngine.Instance.Play(jumpSound, 1f, UnityEngine.Random.Range(.9f, 1.1f));

                float timer = 0f;
                float origY = avatarAdjuster.targetPosition.y;
                // The tween moves the wrapper linearly. Each frame this loop overwrites y with the
                // starting height plus the jump curve sampled at elapsed / jumpDuration, times
                // jumpHeight.
                while (GoKitLite.instance.isTweenActive(tweenId)) {

                    // Animate jump height
                    float height = playerJumpCurve.Evaluate(Mathf.Clamp01(timer / jumpDuration)) * jumpHeight;
                    Vector3 pos = playerWrapper.position;
                    playerWrapper.position = new Vector3(pos.x, origY + height, pos.z);

                    timer += Time.deltaTime;

                    yield return null;
                }

                // Fix exact position
                playerWrapper.position = jumpTargetPos;
                avatarAdjuster.enabled = true;

                // Play foot thud sound and schedule a footstep sound
                SoundEngine.Instance.Play(landingSound, 1f, UnityEngine.Random.Range(.9f, 1.1f));
                // Scheduled without holding this object, so it checks that the sound engine still
                // exists when it fires.
                EventScheduler.Instance.ScheduleEvent(() =>
                {
                    if (SoundEngine.HasInstance)
                        SoundEngine.Instance.Play(footstepSounds, 1f, UnityEngine.Random.Range(.9f, 1.1f));
                }, 0.15f);
            }
            else {
                // When walking, the adjuster moves the avatar; this wait gives it the same time a
                // jump would take.
                yield return new WaitForSeconds(jumpDuration);
            }

            // Make new goal?
            if (newGoalTimer-- <= 0) {
                RandomGoalPosition();
            }

            // New floor tiles to bring back..
            yield return StartCoroutine(AnimateFloorTiles(0.5f));
            levelAnimPlaying = false;
            // Starts the idle countdown, so the avatar turns back to its default facing once no
            // animation is playing.
            idleRotationTimer = idleRotationDelay;
        }

        public void PlayWrongAnswerAnim(TempleTrialObject item, Vector3 targetPos, TempleTile tile)
        {
            // Get the ball rolling..
            StartCoroutine(WrongAnswerAnimRoutine(item, targetPos, tile));
        }

        /// <summary>
        /// Wrong answer sequence: step toward the clicked tile, drop it, then hop back to the
        /// player's tile. trialAnimPlaying blocks further guesses until the end.
        /// </summary>
        IEnumerator WrongAnswerAnimRoutine(TempleTrialObject item, Vector3 targetPos, TempleTile tile)
        {
            // Set anim playing flag to prevent interactions during animation
            trialBehaviour.trialAnimPlaying = true;

            // Make avatar turn towards the item
            FacePlayer(targetPos + new Vector3(0f, 0.5f, 0f));

            // Play burst of light at the target position
            ShowDynamicLightAt(
                targetPos + new Vector3(0f, 0.5f, 0f),
                lightColorWrong,
                lightFadeDuration, lightFadeDelay);

            // Animation part 1, hold still and wait for up to a second..
            yield return new WaitForSeconds(0.5f);

            // Animation part 2, jump back to original position..

            // Update body and head targets, remember original position and height..
            Vector3 currentPos = GetWorldPosForTile(currentPlayerX, currentPlayerY, 0f);
            avatarAdjuster.targetPosition = new Vector3(targetPos.x, playerWrapper.position.y, targetPos.z);

            // Wait for a little bit before acting on the decision.
            yield return new WaitForSeconds(0.35f);

            // The tile should fall now..
            tile.Usable = false;
            SoundEngine.Instance.Play(tileFallSound, 0.3f, UnityEngine.Random.Range(.8f, 1f));

            // Tell animator to play jump..
            avatarAnimator.SetTrigger(TRIGGER_WRONG_ANSWER);

            // Update body and head targets.. make avatar jump back..
            avatarAdjuster.targetPosition = currentPos;
            // Rotation is switched off so the avatar keeps facing the fallen tile while it moves
            // back.
            avatarAdjuster.AllowRotationWhileMoving = false;

            // Play some foot sounds in the air
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                if (SoundEngine.HasInstance)
                    SoundEngine.Instance.Play(footstepSounds, 1f, UnityEngine.Random.Range(.9f, 1.1f));
            }, 0.15f);

            // Play a landing sound a bit later after landing
            EventScheduler.Instance.ScheduleEvent(() =>
            {
                if (SoundEngine.HasInstance)
                    SoundEngine.Instance.Play(landingSound, 0.8f, UnityEngine.Random.Range(.9f, 1.1f));
            }, 0.25f);

            // Waits one second longer than the game-wide pause after a wrong answer before
            // re-enabling input.
            float jumpAwayDelay = GameSettings.generalSettings.defaultWaitAfterWrong + 1f;
            yield return new WaitForSeconds(jumpAwayDelay);

            avatarAdjuster.AllowRotationWhileMoving = true;

            // Allow making guesses now
            trialBehaviour.trialAnimPlaying = false;

            // Rotate avatar towards default direction, or the current goal position..
            idleRotationTimer = idleRotationDelay;
        }

        /// <summary>
        /// Ending sequence, run only if the level was not skipped. After each wait it checks
        /// abortEndAnimation, which Escape sets in Update, and returns early when set.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            abortEndAnimation = false;
            if (levelWasSkipped) {
                yield break;
            }

            // A short idle delay makes the avatar turn toward the camera side soon after the floor
            // settles.
            idleRotationTimer = 0.25f;
            yield return new WaitForSeconds(floorTileAnimDuration);

            if (abortEndAnimation) {
                yield break;
            }

            // Little victory dance first
            PlayVictorySequence(true, avatarAnimator, "Dance", false);

            // Place ladder at the correct place..
            int ladderX = currentPlayerX < mapSizeInTiles / 2 ? currentPlayerX + 1 : currentPlayerX - 1;
            Vector3 ladderPos = GetWorldPosForTile(ladderX, currentPlayerY, 0f);
            ladder.DropLadderAt(ladderPos, ladderX < currentPlayerX ? -15f : 15f);
            // Keeps only the tiles near the player, based on the curve, before the rest are pushed
            // down below.
            MakeSomeTilesUnusable(true, true);

            // Push tiles down..
            foreach (TempleTile tile in tiles)
            {
                if (!tile.Usable) {
                    // Sinks every unusable tile out of sight, leaving an island around the player
                    // and the ladder.
                    tile.TargetY = -4.2f;
                }
            }

            // Wait for animation being done..
            yield return new WaitForSeconds(2.5f); // avatar dance and wait

            if (abortEndAnimation) {
                yield break;
            }

            // End dance, turn to camera maybe..
            avatarAnimator.SetBool("Dance", false);
            yield return new WaitForSeconds(0.5f);

            // Avatar will look at the player instead of the ladder
            avatarIKTarget.lookAtWeight = 0.75f;
            // The head turns toward the forward point while the body is turned toward the ladder
            // in the next steps.
            avatarIKTarget.StartLookingAt(avatarForwardPoint, avatarHeadTrackingSpeed);

            if (abortEndAnimation) {
                yield break;
            }

            // Turn character to face ladder
            FacePlayer(ladderPos);
            // Only the eyes follow the ladder attach point here; the body turn comes from
            // FacePlayer.
            FacePlayerAndFollow(ladder.avatarAttachPointFront, true);
            yield return new WaitForSeconds(0.5f);

            if (abortEndAnimation) {
                yield break;
            }

            // Walk towards the ladder.. look at the ladder again a moment
            avatarIKTarget.StartLookingAt(ladder.avatarAttachPointFront, avatarHeadTrackingSpeed);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));

            if (abortEndAnimation) {
                yield break;
            }

            // Start walking to towards the ladder
            avatarAdjuster.targetPosition = new Vector3(ladderPos.x, playerWrapper.position.y, ladderPos.z);
            idleRotationTimer = 0.5f;

            // Wait little bit more
            yield return new WaitForSeconds(2f);

            if (abortEndAnimation) {
                yield break;
            }

            // Find out if we're facing left or right side of the ladder
            bool facingRight;
            // Tests whether the ladder side marker lies behind the avatar on the ground plane, to
            // pick which side of the ladder the avatar faces.
            if (IsBehindTransform(playerAvatar.transform, ladder.ladderSideMarker)) {
                FacePlayer(ladderPos + new Vector3(-1f, 0f, 0f));
                facingRight = false;
            }
            else {
                FacePlayer(ladderPos + new Vector3(1f, 0f, 0f));
                facingRight = true;
            }

            // Make avatar stop rotating (alternatively could disable the adjuster)
            idleRotationDelay = -1f;

            // Bring out the torch..
            DropTorch(ladderX);
            yield return new WaitForSeconds(0.5f);

            if (abortEndAnimation) {
                yield break;
            }

            // Tell ladder to attach avatar to itself..
            avatarAdjuster.enabled = false;
            avatarIKTarget.leftHandIKTarget = null;
            ladder.AttachAvatar(playerAvatar, avatarAnimator, facingRight);
            ladder.ReelLadderUp(0.1f, 3f);
            // The expression is held at a high happiness value while climbing.
            PlayerAvatarExpressions.Happiness = +2f; // force smile when going up..
            PlayerAvatarExpressions.holdExpression = true;

            yield return new WaitForSeconds(0.1f);
            // The right hand grabs the attach point on the side opposite to where the avatar
            // stands.
            avatarIKTarget.rightHandIKTarget = facingRight ? ladder.avatarAttachPointBack : ladder.avatarAttachPointFront;
            avatarIKTarget.rightHandIKWeight = 1f;

            if (abortEndAnimation) {
                yield break;
            }

            // Look at camera..
            Transform cam = Camera.main.transform;

            avatarIKTarget.StartLookingAt(cam, avatarHeadTrackingSpeed);
            playerAvatar.GetComponentInChildren<EyeFollower>().lookAt = ladder.transform;

            // Wait for ladder to disappear somewhere..
            while (ladder.Animating) {
                if (abortEndAnimation) {
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Moves the torch and its light onto the ladder's tile so they stay behind, dims the
        /// light's range to 70%, and schedules the torch going out after one second.
        /// </summary>
        void DropTorch(int ladderX)
        {
            torch.parent = GetTile(ladderX, currentPlayerY).transform;
            torch.localPosition = new Vector3(.2f, .15f, -.2f);
            torch.localEulerAngles = new Vector3(-3f, 152f, -38f);
            torchLight.transform.parent = torch.parent;
            torchLight.range *= .7f;

            // Put torch out in a second..
            EventScheduler.Instance.ScheduleEvent(PutOutTorch, 1f);
        }

        /// <summary>
        /// Stops new particles while letting existing ones fade out. After one more second, it
        /// eases the torch light down to 0.1 over 1.5 s; the tween id is not kept.
        /// </summary>
        void PutOutTorch()
        {
            // Stop particle emission
            ParticleSystem[] torchParticles = torch.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in torchParticles) {
                p.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            // Tween light intensity down for a brief moment
            FloatTweenProperty tweenProperty = new FloatTweenProperty(torchLight, "intensity", 0.1f);
            GoKitLite.instance.propertyTween(torchLight.transform, tweenProperty, 1.5f).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).setDelay(1f).getId();
        }

        /// <summary>
        /// Both vectors are flattened onto the ground plane. A negative dot product means the
        /// second transform is behind the first one's forward direction.
        /// </summary>
        private static bool IsBehindTransform(Transform first, Transform second)
        {
            var fwd = first.TransformDirection(Vector3.forward);
            var vectorToOther = second.position - first.position;
            fwd.y = vectorToOther.y = 0f;
            float dot = Vector3.Dot(fwd, vectorToOther);
            return dot < 0;
        }

        /// <summary>
        /// Sets the eyes and the body-facing target to a fixed point by moving the adjuster's
        /// existing facing transform.
        /// </summary>
        void FacePlayer(Vector3 target)
        {
            playerAvatar.GetComponentInChildren<EyeFollower>().lookAtPosition = target;
            avatarAdjuster.facingTarget.position = target;
        }

        /// <summary>
        /// Makes the eyes, and unless eyesOnly is set also the body, follow a moving transform.
        /// </summary>
        void FacePlayerAndFollow(Transform target, bool eyesOnly = false)
        {
            playerAvatar.GetComponentInChildren<EyeFollower>().lookAt = target;
            if (!eyesOnly) {
                avatarAdjuster.facingTarget = target;
            }
        }

        GameObject GetTilePrefab()
        {
            return tilePrefabs[UnityEngine.Random.Range(0, tilePrefabs.Length)];
        }

        /// <summary>
        /// Grid-to-world mapping with the same half offset as GenerateTileMap. On a 16-tile map,
        /// (0, 0) maps to (-8, h, -8), and (15, 15) maps to (7, h, 7).
        /// </summary>
        Vector3 GetWorldPosForTile(int tileX, int tileY, float height = 0f)
        {
            int half = mapSizeInTiles / 2;
            return new Vector3((float)(-half + tileX), height, (float)(-half + tileY));
        }

        /// <summary>
        /// Inverse of GetWorldPosForTile by rounding. For example, (7.3, _, -7.6) on a 16-tile map
        /// gives (15, 0). The out values are set even when the result says the position is off the
        /// map.
        /// </summary>
        bool GetTileForWorldPos(Vector3 pos, out int tileX, out int tileY)
        {
            int half = mapSizeInTiles / 2;
            tileX = Mathf.RoundToInt(pos.x) + half;
            tileY = Mathf.RoundToInt(pos.z) + half;

            return (tileX >= 0 && tileX < mapSizeInTiles && tileY >= 0 && tileY < mapSizeInTiles);
        }

        TempleTile GetTile(int tileX, int tileY)
        {
            // Returns null for off-map indices, and also before GenerateTileMap has filled the
            // whole grid.
            if (tiles != null && tiles.Count >= mapSizeInTiles * mapSizeInTiles && tileX >= 0 && tileX < mapSizeInTiles && tileY >= 0 && tileY < mapSizeInTiles) {
                return tiles[tileY * mapSizeInTiles + tileX];
            }

            return null;
        }

        static bool IsJumpRequired(int playerX, int playerY, int targetX, int targetY)
        {
            int dx = playerX - targetX, dy = playerY - targetY;
            return dx * dx + dy * dy > MIN_TILE_DISTANCE_FOR_JUMP;
        }

        /// <summary>
        /// Cancels any running burst, then shows a coloured light that fades to zero. Below quality
        /// level 2, the light stays hidden.
        /// </summary>
        void ShowDynamicLightAt(Vector3 pos, Color color, float fadeDuration, float delay = 0f)
        {
            HideDynamicLight();

            if (QualitySettings.GetQualityLevel() < 2) {
                return;
            }

            // Position & set up
            dynamicLight.gameObject.SetActive(true);
            dynamicLight.transform.position = pos;
            dynamicLight.intensity = dynamicLightIntensity;
            dynamicLight.color = color;

            // Tween intensity to zero..
            FloatTweenProperty tweenProperty = new FloatTweenProperty(dynamicLight, "intensity", 0f);
            GoKitLite.Tween tween = GoKitLite.instance.propertyTween(dynamicLight.transform, tweenProperty, fadeDuration).setDelay(delay).setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);
            lightTweenID = tween.getId();
            // When the fade completes, the light object is deactivated and the id is cleared, so
            // HideDynamicLight will not stop a finished tween.
            tween.setCompletionHandler(tr =>
            {
                tr.gameObject.SetActive(false);
                lightTweenID = -1;
            });
        }

        void HideDynamicLight()
        {
            // GoKitLite may already be gone during OnDestroy, hence the instance check before
            // stopping the tween.
            if (lightTweenID >= 0 && GoKitLite.HasInstance) {
                GoKitLite.instance.stopTween(lightTweenID);
                lightTweenID = -1;
            }
            if (dynamicLight != null) {
                dynamicLight.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Rewrites the hint in place. It picks the text before the slash when the target is within
        /// walking range, or after it when a jump is needed, and splits that part into options with
        /// TempleGameAdaptation.COMMA_SEPARATED. One option at random replaces the whole bracket.
        /// "Go (here / there) now" with a jump becomes "Go there now".
        /// </summary>
        void FormatHintText(int targetX, int targetY, ref string hintText)
        {
            // Pattern is: "[line] (<close up text / far away text>) [line]"
            int openIdx = hintText.IndexOf('(');
            // When there is no '(', the searches start from 0. The check below then rejects the
            // text and leaves it unchanged.
            int slashIdx = hintText.IndexOf('/', Mathf.Max(0, openIdx));
            int closeIdx = hintText.IndexOf(')', Mathf.Max(0, slashIdx));

            // We have a valid pattern?
            if (openIdx >= 0 && slashIdx > openIdx && closeIdx > slashIdx) {

                bool needsJump = false;
                // An unknown target tile (-1) keeps needsJump false, so the close-up wording is
                // used.
                if (targetX >= 0 && targetY >= 0) {
                    needsJump = IsJumpRequired(currentPlayerX, currentPlayerY, targetX, targetY);
                }

                string mid;
                if (needsJump) {
                    mid = hintText.Substring(slashIdx + 1, closeIdx - slashIdx - 1).Trim();
                }
                else {
                    mid = hintText.Substring(openIdx + 1, slashIdx - openIdx - 1).Trim();
                }
                string[] options = mid.Split(TempleGameAdaptation.COMMA_SEPARATED, System.StringSplitOptions.RemoveEmptyEntries);

                StringBuilder sb = new StringBuilder(hintText.Length);
                sb.Append(hintText.Substring(0, openIdx));
                sb.Append(options[UnityEngine.Random.Range(0, options.Length)].Trim());
                sb.Append(hintText.Substring(closeIdx + 1));

                hintText = sb.ToString();
            }
        }

        public override void PlayVictorySequence(bool playMusic, Animator avatarAnimator = null, string animationTriggerName = "Dance", bool showLevelSummary = true)
        {
            // Victory dance is more fun with torch in other hand..
            avatarIKTarget.leftHandIKWeight = 0.5f;

            base.PlayVictorySequence(playMusic, avatarAnimator, animationTriggerName, showLevelSummary);
        }

        /// <summary>
        /// The parameters are not used; every symbol of the current trial is shown or hidden.
        /// </summary>
        public void OnSetTrialItemsVisible(List<BaseTrialObject> itemObjects, bool visible)
        {
            foreach (TempleTrialObject symbol in trialSymbols) {
                symbol.IsVisible = visible;
            }
        }

        /// <summary>
        /// Makes the item unclickable and plays the fade animation only on distractors. The target
        /// stays visible, and the destroy and timing arguments are not used.
        /// </summary>
        public override void FadeItem(GameObject go, bool destroy, float time, float wait)
        {
            // Make item not clickable
            go.SetClickable(false);

            // Start fade animation for distractors..
            TrialObject trialObject = go.GetComponent<TrialObject>();
            if (trialObject.Item.isTarget == false) {
                Animator anim = go.GetComponent<Animator>();
                anim.SetTrigger(TempleTrialObject.ANIM_FADE);
            }
        }

        /// <summary>
        /// Sets flat ambient light from the theme, then themes the walls and each tile. It needs
        /// the tile list to be filled first.
        /// </summary>
        void ApplyTheme(TempleGameTheme theme)
        {
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = theme.ambientLightColor;

            // Setup walls
            theme.ApplyWallTheme(wallRenderers);

            // Setup new theme..
            foreach (TempleTile tile in tiles) {
                theme.ApplyTheme(tile);
            }

            Debug.Log("Applied theme " + theme.name);
        }
    }
}
