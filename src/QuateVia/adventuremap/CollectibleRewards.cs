/*
 * Spawns reward gems that fly from a level position to spots around the avatar, hover there, and
 * are pulled in and picked up once the avatar walks away from where it stood. SpawnCollectibles
 * fills the collectibles list and enables the component. Update then drives a state machine from
 * Waiting through CollectingRewards, Finishing and Deactivating, and calls SimulateCollectibles
 * while collecting. Each pickup moves the coin counter from the previous balance toward the
 * player's real coin count and pops up a fading counter that hides after a timeout. Disabling the
 * component destroys all gem children.
 */
using QuateVia.sound;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    public class CollectibleRewards : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second applied to each gem's graphics child. A random multiple of it also
        /// sets the starting spin.
        /// </summary>
        [SerializeField] private Vector3 rotationSpeed = Vector3.zero;

        [SerializeField] private GameObject collectiblePrefab = default;
        /// <summary>
        /// Gems within collectDistance of the avatar are pulled in at up to collectPower units per
        /// second, and the pull is stronger the closer they are.
        /// </summary>
        [SerializeField] private float collectDistance = 5f;
        [SerializeField] private float collectPower = 3f;
        [SerializeField] private ParticleSystem avatarEffectPrefab = default;
        private ParticleSystem avatarEffect;

        [SerializeField] private LayerMask terrainLayer = default;
        [SerializeField] private float heightOffset = 0.5f;

        /// <summary>
        /// flightCurve adds height along the flight, scaled by each gem's flightHeight. hoverCurve
        /// maps the looping 0..1 hover timer to a vertical bob offset.
        /// </summary>
        [SerializeField] private AnimationCurve flightCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private AnimationCurve hoverCurve = AnimationCurve.Linear(0, 0, 1, 1);

        [Header("Coin counter")]
        [SerializeField] private CoinCounterNew coinCounter;
        [SerializeField] private Transform fadingCoinCounter;
        private TMP_Text fadingCounterText;
        private Animator fadingCounterAnimator;

        private Material fadingGemOutlineMat;
        private Material fadingGemMat;

        [Header("Sounds")]
        [SerializeField] private SoundSet collectSounds;
        [SerializeField] private SoundSet landingSounds;
        /// <summary>
        /// The pickup sound pitch ramps from startPitch toward endPitch over the gems of one burst.
        /// </summary>
        [SerializeField] private float startPitch = 1.0f;
        [SerializeField] private float endPitch = 2.0f;

        private const float COIN_COUNTER_TIME_TO_HIDE = 2f;
        private static readonly int ANIM_PARAM_VISIBLE = Animator.StringToHash("Visible");
        private static readonly int fadeParamID = Shader.PropertyToID("_Fade");

        private float lastSoundTime;
        private int soundPitchCounter;

        /// <summary>
        /// visualGems is clamped to this value. It is the divisor for counter and pitch
        /// interpolation.
        /// </summary>
        private const int MAX_GEM_OBJECTS = 150;

        /// <summary>
        /// Per-gem state. flightTimer counts up during flight. On landing it is reset to a random
        /// negative value, so the gem waits up to one second before it hovers or can be collected.
        /// After that it cycles through 0..1.
        /// </summary>
        private class Collectible
        {
            public Vector3 spawnPos;
            public Vector3 landingPos;
            public float flightTimer;
            public float flightDuration;
            public float flightHeight;
            public GameObject go;
            public Transform transform;
            public Transform graphicsTr;
            public TrailRenderer trails;
            public bool landed;
        }

        private List<Collectible> collectibles;

        /// <summary>
        /// Waiting holds everything until delayed gems are revealed. CollectingRewards simulates
        /// the gems. Finishing follows the last pickup and waits for the counter timeout.
        /// Deactivating waits one more timeout and then disables the component.
        /// </summary>
        private enum State
        {
            Waiting,
            CollectingRewards,
            Finishing,
            Deactivating
        }

        private int walkableMask;
        private AvatarNavigator avatarNav;
        /// <summary>
        /// Gems are not attracted until the avatar has moved more than 0.4 units from
        /// avatarStartPos, so rewards land around it before they can be picked up.
        /// </summary>
        private bool avatarHasMoved;
        private Vector3 avatarStartPos;
        private State currentState = State.Waiting;

        /// <summary>
        /// previousPlayerMoney is the balance before the reward, collectedRewards counts gems
        /// picked up so far, and visualGems is the expected total. Together they interpolate the
        /// displayed count.
        /// </summary>
        private int previousPlayerMoney;
        private int collectedRewards;
        private int visualGems;
        private Vector3 scaleAnimVel;
        /// <summary>
        /// Set to COIN_COUNTER_TIME_TO_HIDE after each pickup. When it reaches zero the counter
        /// hides, and Finishing advances to Deactivating.
        /// </summary>
        private float hideTimer;
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            // The NavMesh area index becomes a bit, and the extra bit adds area 4 to the sampling
            // mask.
            walkableMask = 1 << NavMesh.GetAreaFromName("Walkable") | 1 << MapPath.PATH_AREA_WALKABLE;
            // Starts disabled, so Update does nothing until SpawnCollectibles enables the
            // component.
            enabled = false;

            if (coinCounter != null)
            {
                coinCounter.counterType = CoinCounterNew.CounterType.Static;
                // Starts the counter at the last saved coin count, but only when an
                // AdventureMapLevelSelector exists.
                if (AdventureMapLevelSelector.HasInstance)
                {
                    coinCounter.CoinCount = serialization.AdventureState.Instance.LastCoinCount;
                }
            }
            if (fadingCoinCounter != null)
            {
                fadingCounterAnimator = fadingCoinCounter.GetComponent<Animator>();
                fadingCounterText = fadingCoinCounter.GetComponentInChildren<TMP_Text>();
                fadingCoinCounter.gameObject.SetActive(false);
                UpdateFadingCounter(false);

                canvasGroup = fadingCoinCounter.GetComponent<CanvasGroup>();

                // Expects a child named Gem with a renderer, whose first child also has one. Both
                // renderers move to the GUI sorting layer. Reading material gives per-renderer
                // instances, so the fade in Update affects only this counter.
                var gemTr = fadingCoinCounter.FindTransformInChildren("Gem");
                var rend = gemTr.GetComponent<Renderer>();
                rend.sortingLayerName = "GUI";
                fadingGemOutlineMat = rend.material;
                rend = gemTr.GetChild(0).GetComponent<Renderer>();
                rend.sortingLayerName = "GUI";
                fadingGemMat = rend.material;
            }
        }

        private void OnDisable()
        {
            DestroyCollectibles();
        }

        /// <summary>
        /// Clears the list and destroys every child of this object, which is where SpawnCollectible
        /// parents each gem.
        /// </summary>
        private void DestroyCollectibles()
        {
            if (collectibles != null)
            {
                collectibles.Clear();
            }
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// If the component was enabled, disabling it also runs OnDisable. The counter snaps to the
        /// player's actual coin count, and the cached avatar and effect references are dropped, so
        /// the next spawn fetches the avatar again and instantiates a new effect.
        /// </summary>
        internal void ResetCollectibles()
        {
            enabled = false;
            DestroyCollectibles();
            if (coinCounter != null)
            {
                coinCounter.CoinCount = player.PlayerHandler.CurrentPlayer.progress.CoinCount;
            }
            fadingCoinCounter.gameObject.SetActive(false);
            avatarNav = null;
            avatarEffect = null;
        }

        private void Update()
        {
            // Clamping the step to 0.1 s stops one long frame from throwing gems far along their
            // flight or pull.
            float deltaTime = Mathf.Min(Time.deltaTime, 0.1f);

            if (currentState == State.Waiting)
            {
                return;
            }

            // The counter eases back to scale 1 after the 1.333 pop, and its gem materials follow
            // the canvas group alpha. This stops only in Deactivating once the timer has run out.
            if (currentState != State.Deactivating || hideTimer > 0)
            {
                if (fadingCoinCounter != null && fadingCoinCounter.gameObject.activeSelf)
                {
                    fadingCoinCounter.localScale = Vector3.SmoothDamp(fadingCoinCounter.localScale, Vector3.one, ref scaleAnimVel, 0.25f, 1f, Time.unscaledDeltaTime);
                    if (fadingGemOutlineMat != null)
                    {
                        var col = fadingGemOutlineMat.color;
                        col.a = canvasGroup.alpha;
                        fadingGemOutlineMat.color = col;
                    }
                    if (fadingGemMat != null)
                    {
                        fadingGemMat.SetFloat(fadeParamID, canvasGroup.alpha);
                    }
                }
            }

            var avatarTr = avatarNav.transform;
            var avatarPos = avatarTr.position;
            var collectDistanceSq = collectDistance * collectDistance;
            // Once set, avatarHasMoved stays set until the next SpawnCollectibles call.
            if (!avatarHasMoved)
            {
                if ((avatarPos -avatarStartPos).sqrMagnitude > 0.4f * 0.4f)
                {
                    avatarHasMoved = true;
                }
            }
            if (currentState == State.CollectingRewards)
            {
                SimulateCollectibles(deltaTime, avatarPos, collectDistanceSq);
            }

            // Two timeouts chain here. In Finishing, expiry hides the counter and restarts the
            // timer as Deactivating. When that second timer ends, the component disables itself
            // and hides the effect and the counter. In CollectingRewards, expiry only hides the
            // counter.
            if (hideTimer > 0)
            {
                hideTimer -= deltaTime;
                if (hideTimer <= 0)
                {
                    fadingCounterAnimator.SetBool(ANIM_PARAM_VISIBLE, false);
                    if (currentState == State.Finishing)
                    {
                        currentState = State.Deactivating;
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }
                    else if (currentState == State.Deactivating)
                    {
                        enabled = false;
                        if (avatarEffect != null)
                        {
                            avatarEffect.gameObject.SetActive(false);
                        }
                        fadingCoinCounter.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void SimulateCollectibles(float deltaTime, Vector3 avatarPos, float collectDistanceSq)
        {
            // The loop runs backwards because AttractAndPickupCollectible may remove the current
            // entry. Inactive gems, such as those still hidden by a spawn delay, are skipped.
            for (int i = collectibles.Count - 1; i >= 0; i--)
            {
                var col = collectibles[i];
                if (!col.go.activeSelf)
                {
                    continue;
                }
                if (!col.landed)
                {
                    if (col.flightTimer < col.flightDuration)
                    {
                        col.flightTimer += deltaTime;
                        var timer = col.flightTimer;
                        if (timer >= col.flightDuration)
                        {
                            col.landed = true;
                            // A random value in [-1, 0] delays hovering and pickup, so landed gems
                            // don't bob in step.
                            col.flightTimer = -UnityEngine.Random.value;
                            // Landing sounds are limited to one per 0.1 s, so many gems landing
                            // together play only a few sounds.
                            if (Time.time - lastSoundTime > 0.1)
                            {
                                SoundEngine.Instance.Play(landingSounds, volume: 0.5f, pitch: UnityEngine.Random.Range(0.9f, 1.1f));
                                lastSoundTime = Time.time;
                            }
                        }
                        // timer / flightDuration gives the flight fraction. For example, 0.3 s
                        // into a 0.6 s flight the gem is halfway along the straight line and
                        // raised by flightCurve(0.5) times flightHeight. On the landing frame the
                        // clamp places it exactly at fraction 1.
                        var inverseLerp = Mathf.Clamp01(timer / col.flightDuration);
                        var pos = Vector3.Lerp(col.spawnPos, col.landingPos, inverseLerp);
                        pos.y += flightCurve.Evaluate(inverseLerp) * col.flightHeight;
                        col.transform.position = pos;
                    }
                }
                else
                {
                    var pos = col.transform.position;
                    // The hover timer wraps by subtracting 1 once it passes 1, so it loops through
                    // 0..1 as input to hoverCurve. While it is still negative, the gem only
                    // rotates.
                    col.flightTimer += deltaTime;
                    if (col.flightTimer > 1)
                    {
                        col.flightTimer--;
                    }
                    if (col.flightTimer >= 0)
                    {
                        var inverseLerp = hoverCurve.Evaluate(col.flightTimer);
                        // Only the graphics child bobs. The root stays at the landing position,
                        // and attraction measures from there.
                        col.graphicsTr.position = pos + new Vector3(0, inverseLerp, 0);
                        if (col.trails != null && col.trails.enabled)
                        {
                            col.trails.enabled = false;
                        }
                    }
                    col.graphicsTr.Rotate(rotationSpeed * deltaTime);

                    // A gem can be collected only after the avatar has moved and the gem's
                    // post-landing wait has ended.
                    if (!avatarHasMoved || col.flightTimer < 0)
                    {
                        continue;
                    }
                    AttractAndPickupCollectible(i, col, pos, deltaTime, avatarPos, collectDistanceSq);
                }
            }
        }

        /// <summary>
        /// Distances are compared squared, and the local collectDistance holds the squared
        /// distance. The pull factor f falls linearly from 1 at the avatar to 0 at the edge, in
        /// squared terms. With collectDistance 5 (25 squared) and a gem 3 units away (9), f = 1 -
        /// 9/25 = 0.64. Within 0.5 units the gem is picked up.
        /// </summary>
        private void AttractAndPickupCollectible(int i, Collectible col, Vector3 colPos, float deltaTime, Vector3 avatarPos, float collectDistanceSq)
        {
            var dirVec = avatarPos - colPos;
            var collectDistance = dirVec.sqrMagnitude;
            if (collectDistance < collectDistanceSq)
            {
                var f = 1f - collectDistance / collectDistanceSq;
                col.transform.position += dirVec.normalized * f * deltaTime * collectPower;
                if (collectDistance < 0.5f * 0.5f)
                {
                    col.go.SetActive(false);
                    collectibles.RemoveAt(i);
                    ++collectedRewards;
                    // Removing the last gem ends collection, and from then on Update only runs the
                    // hide timers.
                    if (collectibles.Count <= 0)
                    {
                        currentState = State.Finishing;
                    }
                    if (avatarEffect != null)
                    {
                        avatarEffect.Emit(1);
                    }
                    if (coinCounter != null)
                    {
                        var realMoney = player.PlayerHandler.CurrentPlayer.progress.CoinCount;
                        // The displayed count goes from previousPlayerMoney toward the real
                        // balance by the fraction of gems collected, rounded up. For example,
                        // previous 100, real 110 and 3 of 5 gems gives ceil(106) = 106. Any
                        // overshoot is clamped to the real balance.
                        var currentMoney = Mathf.CeilToInt(Mathf.Lerp(previousPlayerMoney, realMoney, collectedRewards / (float)visualGems));
                        if (currentMoney > realMoney)
                        {
                            Debug.LogError("Something wrong with gem counting? currentMoney: " + currentMoney + " vs real: " + realMoney);
                            currentMoney = realMoney;
                        }
                        if (realMoney <= previousPlayerMoney)
                        {
                            Debug.LogError("Something wrong with gem counting? realMoney: " + realMoney + " vs previous: " + previousPlayerMoney);
                        }
                        coinCounter.CoinCount = currentMoney;
                        UpdateFadingCounter(true);
                        hideTimer = COIN_COUNTER_TIME_TO_HIDE;
                    }

                    // Pickup sounds are throttled to one per 0.1 s, and after a gap of more than 1
                    // s the pitch ramp restarts. soundPitchCounter still advances on throttled
                    // pickups, so the pitch keeps climbing.
                    var soundDelay = Time.time - lastSoundTime;
                    if (soundDelay > 0.1f)
                    {
                        if (soundDelay > 1f)
                        {
                            soundPitchCounter = 0;
                        }
                        SoundEngine.Instance.Play(
                            collectSounds,
                            pitch: Mathf.Lerp(startPitch, endPitch, soundPitchCounter / (float)visualGems));
                        lastSoundTime = Time.time;
                    }

                    ++soundPitchCounter;
                }
            }
        }

        /// <summary>
        /// AvatarNavigator.Instance must exist. The number of gem objects is count times
        /// CollectibleGemsMultiplier, rounded up. When the list is empty, the call starts a fresh
        /// burst and resets the counting state. A call while gems remain adds to the same burst and
        /// keeps the earlier previousPlayerMoney. With a positive delay the gems spawn inactive,
        /// and MakeGemsVisible is scheduled to reveal them.
        /// </summary>
        public void SpawnCollectibles(int previousPlayerMoney, int count, Vector3 levelPos, Vector3 avatarPos, float delay = 0.0f)
        {
            if (collectibles == null)
            {
                collectibles = new List<Collectible>();
            }
            if (collectibles.Count == 0)
            {
                collectedRewards = 0;
                visualGems = 0;
                soundPitchCounter = 0;
                this.previousPlayerMoney = previousPlayerMoney;
                currentState = delay > 0 ? State.Waiting : State.CollectingRewards;
            }
            else
            {
                currentState = State.CollectingRewards;
            }

            var visualCount = Mathf.CeilToInt(count * game.GameSettings.adventureMapSettings.CollectibleGemsMultiplier);
            visualGems += visualCount;
            visualGems = Mathf.Min(MAX_GEM_OBJECTS, visualGems);

            avatarNav = AvatarNavigator.Instance;
            // Every call resets the movement gate, so the avatar has to move again before any gem
            // can be collected.
            avatarHasMoved = false;

            var avatarTr = avatarNav.transform;
            avatarStartPos = avatarTr.position;

            if (avatarEffect == null && avatarEffectPrefab != null)
            {
                avatarEffect = Instantiate(avatarEffectPrefab, avatarTr.position + avatarEffectPrefab.transform.position, avatarEffectPrefab.transform.rotation, avatarTr);
            }
            if (avatarEffect != null)
            {
                avatarEffect.gameObject.SetActive(true);
            }

            for (int i = 0; i < visualCount; ++i)
            {
                SpawnCollectible(levelPos, avatarPos, delay);
            }

            enabled = true;
            if (delay > 0f)
            {
                EventScheduler.Instance.ScheduleEvent(MakeGemsVisible, delay);
            }
        }

        /// <summary>
        /// Does nothing if the component was disabled in the meantime, for example by
        /// ResetCollectibles, so a reset cancels a pending reveal.
        /// </summary>
        private void MakeGemsVisible()
        {
            if (collectibles != null && enabled)
            {
                foreach (var item in collectibles)
                {
                    if (item.go != null)
                    {
                        item.go.SetActive(true);
                    }
                }
                currentState = State.CollectingRewards;
            }
        }

        /// <summary>
        /// The landing spot is a random point within 6 units of the avatar at its height. It is
        /// snapped to walkable NavMesh within 7 units, lifted by heightOffset, then jittered up to
        /// 2 units horizontally. If sampling fails, the point is dropped onto the terrain by
        /// raycast instead.
        /// </summary>
        private void SpawnCollectible(Vector3 levelPos, Vector3 avatarPos, float delay)
        {
            var targetPos = avatarPos + UnityEngine.Random.insideUnitSphere * 3 * 2;
            targetPos.y = avatarPos.y;
            NavMeshHit navMeshHit;
            if (NavMesh.SamplePosition(targetPos, out navMeshHit, 7f, walkableMask))
            {
                targetPos = navMeshHit.position + Vector3.up * heightOffset;
                var altPos = targetPos + UnityEngine.Random.insideUnitSphere * 2;
                targetPos.x = altPos.x;
                targetPos.z = altPos.z;
            }
            else
            {
                targetPos = SampleTerrain(targetPos) + Vector3.up * heightOffset;
            }

            var obj = Instantiate(collectiblePrefab, levelPos, collectiblePrefab.transform.rotation, transform);
            var collect = new Collectible
            {
                go = obj,
                transform = obj.transform,
                graphicsTr = obj.transform.GetChild(0),
                spawnPos = levelPos,
                landingPos = targetPos,
                flightHeight = UnityEngine.Random.Range(0.75f, 1.5f),
                trails = obj.GetComponentInChildren<TrailRenderer>(),
            };
            if (delay > 0)
            {
                obj.SetActive(false);
            }
            // The random initial spin, up to twice rotationSpeed, keeps gems from lining up. The
            // sorting orders draw the gem graphics over its first child.
            collect.graphicsTr.Rotate(rotationSpeed * UnityEngine.Random.value * 2f);
            collect.graphicsTr.GetComponent<MeshRenderer>().sortingOrder = 1000;
            collect.graphicsTr.GetChild(0).GetComponent<MeshRenderer>().sortingOrder = 900;

            var toLanding = targetPos - levelPos;
            toLanding.y = 0;
            var directDist = toLanding.magnitude;
            // Flight time grows with arc height and horizontal distance. With flightHeight 1, a
            // distance of 4 units and a factor of 0.075, it is 0.5 + 0.3 = 0.8 s.
            collect.flightDuration = 0.5f * collect.flightHeight + directDist * UnityEngine.Random.Range(0.05f, 0.1f);

            collectibles.Add(collect);
        }

        /// <summary>
        /// With animate set, the counter is reopened with a pop to scale 1.333 and zero velocity,
        /// so the SmoothDamp in Update eases it back to 1.
        /// </summary>
        private void UpdateFadingCounter(bool animate = false, bool updateText = true)
        {
            if (fadingCounterText != null && coinCounter != null)
            {
                if (updateText)
                {
                    fadingCounterText.SetText("{0}", coinCounter.CoinCount);
                }
                if (animate)
                {
                    fadingCoinCounter.gameObject.SetActive(true);
                    fadingCounterAnimator.SetBool(ANIM_PARAM_VISIBLE, true);
                    fadingCoinCounter.localScale = new Vector3(1.333f, 1.333f, 1.333f);
                    scaleAnimVel = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Casts from 10 units above pos down 50 units. Without a hit, pos is returned unchanged.
        /// </summary>
        private Vector3 SampleTerrain(Vector3 pos)
        {
            RaycastHit hit;
            if (Physics.Raycast(pos + new Vector3(0, 10, 0), Vector3.down, out hit, 50f, terrainLayer))
            {
                pos = hit.point;
            }
            return pos;
        }
    }
}
