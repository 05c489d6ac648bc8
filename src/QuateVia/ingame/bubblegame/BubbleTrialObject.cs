/*
 * Moves a physics bubble through its lifecycle with GoKitLite tweens. AppearAt places it and grows
 * it from nothing, and Highlight changes its look and slows its fall. VacuumToFunnel pulls it into
 * a point and reports it to the owning BubbleGame, Explode pops it and reports the explosion, and
 * ResetTrialObject restores physics for reuse. The scale and move tween IDs are shared state,
 * where 0 means nothing is tracked, so StopTweens can cancel running animations before a new one
 * starts or on destroy. The SortingGroup is switched on while animations run.
 */
using UnityEngine;
using Prime31.GoKitLite;
using UnityEngine.Rendering;

namespace QuateVia.ingame.bubblegame
{
    /// <summary>
    /// A Rigidbody2D component that gets thrown around in a bubble level.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(SortingGroup))]
    public class BubbleTrialObject : SpriteTrialObject
    {
        [Header("BubbleTrialObject")]
        [SerializeField]
        private float appearAnimDuration = 0.5f;

        public float Scale
        {
            get; private set;
        }

        public Rigidbody2D Body
        {
            get; private set;
        }

        public BubbleGame GameModule
        {
            get; set;
        }

        public bool Hilighted
        {
            get; set;
        }

        private int scaleTweenID;
        private SortingGroup sortingGroup;
        private float defaultGravity;
        private int moveTweenID;

        protected override void Awake()
        {
            base.Awake();
            sortingGroup = GetComponent<SortingGroup>();
            Body = GetComponent<Rigidbody2D>();
            // Stored so Highlight can scale gravity relative to it and ResetTrialObject can
            // restore it.
            defaultGravity = Body.gravityScale;
        }

        private void OnDestroy()
        {
            StopTweens();
        }

        private void StopTweens()
        {
            if (GoKitLite.HasInstance)
            {
                // IDs are zeroed after stopping so a later call does not stop the same tween
                // again.
                if (scaleTweenID != 0)
                {
                    GoKitLite.instance.stopTween(scaleTweenID, false);
                    scaleTweenID = 0;
                }
                if (moveTweenID != 0)
                {
                    GoKitLite.instance.stopTween(moveTweenID, false);
                    moveTweenID = 0;
                }
            }
        }

        public void AppearAt(Vector3 position, float scale)
        {
            transform.position = position;
            transform.localScale = new Vector3(scale, scale, scale);
            Scale = scale;
            // Mass follows scale: scale 1.5 gives mass 3.
            Body.mass = 2 * scale;

            // Larger bubbles take longer to grow in: with the default 0.5 s, scale 1.5 animates
            // over 0.75 s.
            var tween = GoKitLite.instance.scaleFrom(transform, appearAnimDuration * scale, new Vector3(0.001f, 0.001f, 0.001f), false);
            tween.setEaseFunction(GoKitLiteEasing.Back.EaseOut);

            scaleTweenID = tween.getId();

            // enable the sorting group so that sprite renderers are ordered correctly and move on top of other trial objects during animation
            sortingGroup.enabled = true;
            tween.setCompletionHandler((tr) =>
            {
                // and disable it once bubble reaches its position
                sortingGroup.enabled = false;
            });
        }

        public void VacuumToFunnel(Vector3 funnelPos)
        {
            StopTweens();

            // enable sorting group while animation is happening so that sprite renderers have their order explicitly set
            sortingGroup.enabled = true;

            // Kinematic mode keeps physics forces from acting on the body while the position tween
            // moves it.
            Body.isKinematic = true;

            var dist = (transform.position - funnelPos).sqrMagnitude;
            // The squared distance is clamped to 0..4 and scaled to 0..1. A bubble 1 unit away
            // gets 0.25 and a 1.25 s move, and one 2 or more units away gets 1 and a 2 s move.
            var delay = Mathf.Clamp(dist, 0, 4) / 4;
            // The animation duration (2nd parameter) is a variable, so that increase in speed with reduced distance is softer than linear
            var tween = GoKitLite.instance.positionTo(transform, 1 + delay, funnelPos, false);
            tween.setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
            tween.setCompletionHandler((tr) =>
            {
                GameModule.BubbleVacuumed(this);
            });
            moveTweenID = tween.getId();

            // The shrink starts 0.5 s before the move ends and lasts 0.5 s, so both finish
            // together at 1 + delay.
            tween = GoKitLite.instance.scaleTo(transform, 0.5f, new Vector3(0.001f, 0.001f, 0.001f), false);
            tween.setDelay(.5f + delay);
            tween.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            scaleTweenID = tween.getId();
        }

        public void Explode(bool correct, float delay)
        {
            sortingGroup.enabled = true;
            // Gravity is zeroed at once so the bubble stops falling during any scheduled wait
            // before it pops.
            Body.gravityScale = 0f;

            // Without an EventScheduler the delay is ignored and the bubble pops immediately.
            if (delay > 0f && EventScheduler.HasInstance)
            {
                EventScheduler.Instance.ScheduleEvent(() => ExplodeInternal(correct), delay);
            }
            else
            {
                ExplodeInternal(correct);
            }
        }

        private void ExplodeInternal(bool correct)
        {
            BackSprite = GameModule.burstingBubbleSprite;
            // Turning off simulation freezes the body so the burst animation plays in place.
            Body.simulated = false;

            if (!correct)
            {
                //pop the bubble with wrong letter
                text.gameObject.SetActive(false);
                BackSpriteColor = GameModule.wrongBubbleColor;
            }
            StopTweens();

            scaleTweenID = GoKitLite.instance.scaleTo(transform, 0.25f, transform.localScale * 1.25f, false)
                                              .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
                                              .getId();
            // The module is notified at once, while the 0.25 s swell to 1.25 times the size is
            // still running.
            GameModule.HandleBubbleExplosion(this);
        }

        internal void Highlight(Sprite highlightedBubbleSprite)
        {
            // The flag makes repeat calls do nothing, so the gravity reduction is not applied
            // twice.
            if (Hilighted)
            {
                return;
            }
            BackSprite = highlightedBubbleSprite;
            Body.gravityScale = defaultGravity * .75f;
            var pulse = GetComponent<PulseAnimation>();
            if (pulse != null)
            {
                pulse.enabled = true;
            }
            text.color = Color.white;
            text.enableVertexGradient = false;
            Hilighted = true;
        }

        /// <summary>
        /// Undoes the physics, highlight and tween changes made by Highlight, VacuumToFunnel and
        /// Explode, so the bubble falls with its stored gravity again and stops pulsing.
        /// </summary>
        public override void ResetTrialObject()
        {
            base.ResetTrialObject();
            StopTweens();
            Body.simulated = true;
            Body.gravityScale = defaultGravity;
            Body.isKinematic = false;
            Hilighted = false;
            var pulse = GetComponent<PulseAnimation>();
            if (pulse != null)
            {
                pulse.enabled = false;
            }
        }
    }
}
