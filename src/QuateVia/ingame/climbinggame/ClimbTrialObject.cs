/*
 * Animates one selectable stone: it picks its sprites, scales in and out with tweens, and on a
 * wrong answer splits into two physics-driven cracked halves. Awake caches the highlighter and
 * hides the halves, so SetGraphicsVariant and WrongAnswer rely on Awake having run first. The id
 * of the latest scale tween lives in one field, so OnDestroy and ResetTrialObject can stop that
 * tween. ResetTrialObject puts the halves back so the stone can be reused.
 */
using System;
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;

namespace QuateVia.ingame.climbinggame
{
    public class ClimbTrialObject : SpriteTrialObject
    {
        [Header("ClimbTrialObject")]
        public StoneGraphics[] graphics;

        [SerializeField]
        private SpriteRenderer crackedPart1;
        [SerializeField]
        private SpriteRenderer crackedPart2;
        [SerializeField]
        private ParticleSystem breakEffect;

        private SpriteItemHighlighter hilighter;

        /// <summary>
        /// Id of the latest scale tween; 0 means none is tracked, and StopTweens then does nothing.
        /// </summary>
        private int scaleTweenID = 0;


        [Serializable]
        public struct StoneGraphics
        {
            public Sprite normal;
            public Sprite hover;
            public Sprite pressed;
            public Sprite cracked1;
            public Sprite cracked2;
        }



        public ClimbingGame GameModule { get; set; }

        public bool Falling { get; private set; }


        protected override void Awake()
        {
            base.Awake();

            hilighter = GetComponent<SpriteItemHighlighter>();
            crackedPart1.gameObject.SetActive(false);
            crackedPart2.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            StopTweens();
        }

        private void StopTweens()
        {
            // Stops only when a GoKitLite instance exists and an id is recorded, then clears the
            // id so a repeat call is a no-op.
            if (Prime31.GoKitLite.GoKitLite.HasInstance && scaleTweenID != 0) {
                Prime31.GoKitLite.GoKitLite.instance.stopTween(scaleTweenID, false);
                scaleTweenID = 0;
            }
        }


        public void AppearAnimation(float duration = 1f)
        {
            // Full scale is set first because scaleFrom tweens from the given near-zero scale back
            // to the current one; Back ease-out overshoots before settling.
            transform.localScale = Vector3.one;
            Prime31.GoKitLite.GoKitLite.Tween tween = Prime31.GoKitLite.GoKitLite.instance
                .scaleFrom(transform, duration, new Vector3(0.001f, 0.001f, 0.001f))
                .setEaseFunction(GoKitLiteEasing.Back.EaseOut);
            scaleTweenID = tween.getId();
        }

        public void SetGraphicsVariant(int g)
        {
            // The variant index wraps: with 4 variants, g = 6 picks variant 2.
            StoneGraphics gr = graphics[g % graphics.Length];
            hilighter.baseSprite = gr.normal;
            hilighter.highlightSprite = gr.hover;
            hilighter.pressedSprite = gr.pressed;
            hilighter.disabledSprite = gr.normal;

            BackSprite = gr.normal;
            crackedPart1.sprite = gr.cracked1;
            crackedPart2.sprite = gr.cracked2;

            // Half the time this toggles the flip of the back sprite and both halves together, so
            // the pieces stay mirrored like the whole stone.
            if (UnityEngine.Random.value < 0.5f) {
                m_backSpriteRenderer.flipX = !m_backSpriteRenderer.flipX;
                crackedPart1.flipX = !crackedPart1.flipX;
                crackedPart2.flipX = !crackedPart2.flipX;
            }
        }


        public void CorrectAnswer()
        {
            // Shrinks to near zero over one second; Back ease-in swells slightly before shrinking.
            Prime31.GoKitLite.GoKitLite.Tween tween = Prime31.GoKitLite.GoKitLite.instance
                .scaleTo(transform, 1f, new Vector3(0.001f, 0.001f, 0.001f))
                .setEaseFunction(GoKitLiteEasing.Back.EaseIn);

            scaleTweenID = tween.getId();
        }

        public void WrongAnswer()
        {
            // Falling is set at once, while the break itself is deferred by 0.1 seconds.
            Falling = true;
            // GameModule must be set by the time this runs, since its rockBreakingSounds are
            // played.
            EventScheduler.Instance.ScheduleEvent((() => {
                crackedPart1.gameObject.SetActive(true);
                crackedPart2.gameObject.SetActive(true);
                m_backSpriteRenderer.enabled = false;
                hilighter.enabled = false;
                TextEnabled = false;

                breakEffect.gameObject.SetActive(true);
                breakEffect.Play();

                SoundEngine.Instance.Play(GameModule.rockBreakingSounds, 1f, UnityEngine.Random.Range(0.8f, 1.1f));

                // Chosen by flip so that a always gets the leftward push (x from -2 to -1) and
                // positive spin, and b the rightward push and negative spin, sending the halves
                // apart.
                SpriteRenderer a = m_backSpriteRenderer.flipX ? crackedPart1 : crackedPart2;
                SpriteRenderer b = m_backSpriteRenderer.flipX ? crackedPart2 : crackedPart1;
                Rigidbody2D rbA = a.GetComponent<Rigidbody2D>();
                Rigidbody2D rbB = b.GetComponent<Rigidbody2D>();

                rbA.AddForceAtPosition(new Vector2(UnityEngine.Random.Range(-2f, -1f), UnityEngine.Random.Range(-1f, 1f)), a.transform.position + new Vector3(-0.1f, UnityEngine.Random.Range(-0.2f, 0.2f)), ForceMode2D.Impulse);
                rbB.AddForceAtPosition(new Vector2(UnityEngine.Random.Range( 1f, 2f), UnityEngine.Random.Range(-1f, 1f)), b.transform.position + new Vector3( 0.1f, UnityEngine.Random.Range(-0.2f, 0.2f)), ForceMode2D.Impulse);
                rbA.AddTorque(UnityEngine.Random.value * 3f, ForceMode2D.Impulse);
                rbB.AddTorque(UnityEngine.Random.value * -3f, ForceMode2D.Impulse);
            }), 0.1f);
        }

        public float GetFallingPiecesY()
        {
            // Starts at float.MinValue so the result is the higher half's world y; halves at 3 and
            // -1 give 3.
            float ret = float.MinValue;
            if (crackedPart1.transform.position.y > ret) {
                ret = crackedPart1.transform.position.y;
            }
            if (crackedPart2.transform.position.y > ret) {
                ret = crackedPart2.transform.position.y;
            }
            return ret;
        }

        public override void ResetTrialObject()
        {
            base.ResetTrialObject();

            crackedPart1.gameObject.SetActive(false);
            crackedPart2.gameObject.SetActive(false);
            // Halves return to their parent-relative start pose hidden, so the stone can break
            // again.
            crackedPart1.transform.localPosition = Vector3.zero;
            crackedPart1.transform.localRotation = Quaternion.identity;
            crackedPart2.transform.localPosition = Vector3.zero;
            crackedPart2.transform.localRotation = Quaternion.identity;
            breakEffect.gameObject.SetActive(false);
            Falling = false;

            StopTweens();
        }
    }
}
