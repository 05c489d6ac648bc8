/*
 * Moves a floating sprite toward a target supplied by the trial module, with hovering, capped
 * following and a side-to-side sway. A coroutine polls every half second until FindTargetAnswer
 * returns a target. Trial start and item selection events restart that search, and trial end stops
 * it. Without a target, the sprite keeps hovering around the last known position. Expire shrinks
 * the object, replays a burst effect and destroys both.
 */
using UnityEngine;
using System.Collections;
using Prime31.GoKitLite;

namespace QuateVia.ingame
{
    public class Wisp : MonoBehaviour
    {
        private const float TARGET_SEARCH_INTERVAL = 0.5f;

        public GameObject starPrefab;
        public float hoverMinDistance = 0.05f;
        public float hoverMaxDistance = 0.2f;
        public float hoverSpeed = 5;
        public float followSpeed = 1;
        public float maxDistance = 1.25f;
        public int maxStars = 5;

        /// <summary>
        /// Cached once and reused for every wait between polls.
        /// </summary>
        WaitForSeconds wait = new WaitForSeconds(TARGET_SEARCH_INTERVAL);
        GameObject[] stars;
        public GameObject starBurstEffect;
        GameObject burst;
        float hoverDistance;
        float hoverSpeedX;
        float hoverSpeedY;
        float hoverCounterX;
        float hoverCounterY;
        float swayCounter;
        int activeStars;
        /// <summary>
        /// Stays -1 until Expire starts its tween.
        /// </summary>
        int expireTweenId = -1;

        public WispTarget target;
        public Vector3 targetOffset;
        bool searchingForTarget;
        Vector3 lastTargetPos;
        bool isExpiring;

        BaseTrialBehaviour trialBehaviour;
        BaseItemBehaviour itemBehaviour;


        #region accessors

        /// <summary>
        /// Clamps to the star count and shows only the first N stars. With 5 stars, setting 7
        /// stores 5, and setting 3 shows stars 0 to 2. This needs the stars array that Awake
        /// creates.
        /// </summary>
        public int ActiveStars
        {
            get
            {
                return this.activeStars;
            }
            set
            {
                this.activeStars = Mathf.Clamp(value, 0, this.stars.Length);

                for (int i = 0; i < this.stars.Length; i++)
                {
                    this.stars[i].SetActive(i < this.activeStars);
                }
            }
        }

        /// <summary>
        /// Written values become the point Update follows while there is no target.
        /// </summary>
        public Vector3 TargetPosOverride
        {
            get { return this.lastTargetPos;  }
            set { this.lastTargetPos = value; }
        }

        #endregion


        #region mono

        Transform _transform;
        void Awake()
        {
            this._transform = transform;
            this.lastTargetPos = this._transform.position;

            // Random radius, speeds between half and full hoverSpeed with random signs, and random
            // phases make each instance hover differently.
            this.hoverDistance = Random.Range(hoverMinDistance, hoverMaxDistance);
            this.hoverSpeedX = Random.Range(hoverSpeed * 0.5f, hoverSpeed);
            this.hoverSpeedY = Random.Range(hoverSpeed * 0.5f, hoverSpeed);
            if (Random.value < 0.5f)
            {
                hoverSpeedX = -hoverSpeedX;
            }
            if (Random.value < 0.5f)
            {
                hoverSpeedY = -hoverSpeedY;
            }
            this.hoverCounterX = Random.value;
            this.hoverCounterY = Random.value;

            if (this.starPrefab != null)
            {
                this.stars = new GameObject[this.maxStars];
                for (int i = 0; i < this.maxStars; i++)
                {
                    // Stars are parented to the sprite and use its layer, so they move and render
                    // with it.
                    this.stars[i] = Instantiate(starPrefab, this._transform.position, Quaternion.identity);
                    this.stars[i].transform.parent = this._transform;
                    this.stars[i].layer = this.gameObject.layer;
                }

                this.ActiveStars = this.maxStars;
            }
        }

        void OnEnable()
        {
            // burst wisp particle
            if (this.starBurstEffect != null)
            {
                // The burst is kept so Expire can detach it and play it again.
                this.burst = Instantiate(starBurstEffect, _transform.position + targetOffset, Quaternion.identity);
                this.burst.transform.SetParent(this._transform, true);
                this.burst.layer = this.gameObject.layer;
                burst.GetComponent<ParticleSystem>().Play();
            }

            this.FindBehaviourComponents();

            // searchingForTarget is only set inside the coroutine, which runs its first step right
            // away.
            StartCoroutine(TryToFindTargetAnswer());
        }

        void FindBehaviourComponents()
        {
            if (this.trialBehaviour == null)
            {
                this.trialBehaviour = GameModule.FindModule().GetComponent<BaseTrialBehaviour>();
                if (this.trialBehaviour != null)
                {
                    this.trialBehaviour.trialEvents.TrialActiveEvent += this.TrialStarted;
                    this.trialBehaviour.trialEvents.TrialEndingEvent += this.TrialEnd;
                }
            }

            if (this.itemBehaviour == null)
            {
                this.itemBehaviour = GameModule.FindModule().GetComponent<BaseItemBehaviour>();
                if (this.itemBehaviour != null)
                {
                    this.itemBehaviour.itemEvents.ItemSelectedEvent += ItemSelected;
                }
            }
        }

        void ItemSelected(BaseTrialObject trialObject)
        {
            this.UpdateWispTarget();
        }

        /// <summary>
        /// Drops the current target while keeping its position, and starts a search unless one is
        /// already running, so two polling loops never overlap.
        /// </summary>
        public void UpdateWispTarget()
        {
            this.ResetTarget();

            if(!this.searchingForTarget)
            {
                StartCoroutine(TryToFindTargetAnswer());
            }
        }

        void OnDisable()
        {
            if (this.trialBehaviour)
            {
                this.trialBehaviour.trialEvents.TrialActiveEvent -= this.TrialStarted;
                this.trialBehaviour.trialEvents.TrialEndingEvent -= this.TrialEnd;
            }

            if (this.itemBehaviour)
            {
               this.itemBehaviour.itemEvents.ItemSelectedEvent -= ItemSelected;
            }
        }

        #endregion

        public void TrialStarted()
        {
            if(this.searchingForTarget == false)
            {
                StartCoroutine(TryToFindTargetAnswer());
            }
        }

        /// <summary>
        /// Stops the polling coroutine and clears the flag so a later TrialStarted can start a new
        /// search.
        /// </summary>
        public void TrialEnd()
        {
            this.StopAllCoroutines();
            this.searchingForTarget = false;

            this.ResetTarget();
        }
        
        /// <summary>
        /// Remembers the target's last position so the sprite keeps hovering there after losing it.
        /// </summary>
        public void ResetTarget()
        {
            if (this.target)
            {
                this.lastTargetPos = target.transform.position;
            }

            this.target = null;
        }


        #region Wisp expire effect

        /// <summary>
        /// Only the first call has any effect. After a 0.25 s delay, the object scales to 0.1 over
        /// 1 s. On completion it is hidden and the burst is detached so it outlives the object. The
        /// burst replays and is destroyed after 1.75 s, and the object itself after 0.1 s.
        /// </summary>
        public void Expire()
        {
            if (this.isExpiring)
            {
                return;
            }

            this.isExpiring = true;
            this.ResetTarget();

            
            var tween = GoKitLite.instance.scaleTo(this._transform, 1, new Vector3(0.1f, 0.1f, 0.1f), false);
            tween.setDelay(0.25f).setEaseFunction(GoKitLiteEasing.Back.EaseIn);

            tween.setCompletionHandler(delegate(Transform t)
            {
                gameObject.SetActive(false);
                if (this.burst != null)
                {
                    this.burst.transform.parent = null;

                    this.burst.GetComponent<ParticleSystem>().Play();
                    Destroy(this.burst, 1.75f);
                }
                Destroy(this.gameObject, 0.1f);
            });

            this.expireTweenId = tween.getId();
        }

        void OnDestroy()
        {
            // Skipped when the game has exited or no tween manager exists.
            if (!Game.Exited && GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(expireTweenId, true);
            }
        }

        #endregion


        /// <summary>
        /// Waits one frame, then retries FindTargetAnswer every TARGET_SEARCH_INTERVAL seconds
        /// until it succeeds.
        /// </summary>
        IEnumerator TryToFindTargetAnswer(float delay = 0)
        {
            this.searchingForTarget = true;

            yield return null;

            while (this.searchingForTarget)
            {
                if (this.FindTargetAnswer())
                {
                    this.searchingForTarget = false;
                }
                else
                {
                    yield return wait;
                }
            }
        }


        /// <summary>
        /// A true result ends the search. While expiring, the search ends with no target. Missing
        /// module components are looked up again on each attempt. On success, the target's hover
        /// range and offset are adopted and the hover radius is rolled again.
        /// </summary>
        bool FindTargetAnswer()
        {
            if (isExpiring)
            {
                target = null;
                return true;
            }

            if (this.trialBehaviour == null || this.itemBehaviour == null)
            {
                this.FindBehaviourComponents();
            }

            if (this.trialBehaviour == null || this.itemBehaviour == null)
            {
                return false;
            }

            target = this.trialBehaviour.GetWispTarget();
            if (target != null)
            {
                this.hoverMaxDistance = this.target.wispHoverMaxDistance;
                this.hoverMinDistance = this.target.wispHoverMinDistance;

                this.hoverDistance = Random.Range(this.hoverMinDistance, this.hoverMaxDistance);
                this.targetOffset = target.positionOffset;

                return true;
            }

            return false;
        }

        void Update()
        {
            // reset if the target gets deactivated during animation
            if(this.target && !this.target.gameObject.activeSelf)
            {
                this.ResetTarget();
                return;
            }

            Vector3 targetPos = this.target ?
                                    this.target.transform.position :
                                    this.lastTargetPos;
            this.lastTargetPos = targetPos;
            targetPos += this.targetOffset;

            Vector3 pos = this._transform.position;

            // Separate cosine and sine counters with their own speeds trace a looping path within
            // hoverDistance on each axis. For example, with hoverDistance 0.1 and counterX 0, x is
            // 0.1.
            float x = this.hoverDistance * Mathf.Cos(this.hoverCounterX);
            float y = this.hoverDistance * Mathf.Sin(this.hoverCounterY);
            this.hoverCounterX += Time.deltaTime * this.hoverSpeedX;
            this.hoverCounterY += Time.deltaTime * this.hoverSpeedY;

            targetPos.x += x;
            targetPos.y += y;

            Vector3 diff = targetPos - pos;

            // Each frame's step is proportional to the distance, capped at maxDistance. A 5-unit
            // gap counts as 1.25, so with followSpeed 1 and a 0.02 s frame the step is 0.025.
            // Closer targets are approached ever more slowly.
            if (diff.sqrMagnitude > this.maxDistance * this.maxDistance)
            {
                diff = diff.normalized * this.maxDistance;
            }
            this._transform.position = pos + diff * this.followSpeed * Time.deltaTime;

            // sway
            this.swayCounter += Time.deltaTime * 2.5f;
            // Rocks ±30 degrees around z, with a full cycle about every 2.5 s.
            this._transform.localEulerAngles = new Vector3(0, 0, Mathf.Sin(this.swayCounter) * 30);
        }
        
        void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            // Marks the followed point, including targetOffset but without the hover motion.
            Gizmos.DrawWireSphere(this.lastTargetPos + this.targetOffset, 0.075f);
        }
    }
}
