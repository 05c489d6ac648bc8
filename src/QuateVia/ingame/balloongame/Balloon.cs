/*
 * Sizes a balloon and keeps its "Stub" child pointed toward the rope hinge on the active player
 * avatar. Awake picks a random color, records the base local scale and stub distance, then applies
 * the serialized scale. At runtime, every Scale change goes through SetScale, which multiplies
 * both stored bases by the same factor. Inflate tweens Scale by property name through GoKitLite,
 * and OnDestroy stops that tween. The Color setter tints both highlighters, while the getter keeps
 * returning the color chosen in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.GoKitLite;

using Candlelight;

using QuateVia.avatar;

namespace QuateVia.ingame.balloongame
{
    /**
     * Balloon is an instance of floatable item that may contain number of additional functions,
     * associated with balloon floating level of the game.
     **/
    public class Balloon : MonoBehaviour
    {

        /// <summary>
        /// Each frame Update moves this child to stubDistance from the balloon center, along the
        /// direction to ropePosition.
        /// </summary>
        private Transform stub;
        private Transform ropePosition;
        private float stubDistance;
        private Vector3 originalScale;
        private float originalStubDistance;

        public SpriteColorHighlighter hilighter;
        public SpriteColorHighlighter stubColor;

        [SerializeField]
        [PropertyBackingField("Scale")]
        private float _scale = 1.0f;


        /// <summary>
        /// Holds the id of the tween started by Inflate; -1 until Inflate runs.
        /// </summary>
        private int scaleTweenId = -1;

        /*
         * Current scale of the balloon
         */
        public float Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // In edit mode only the backing field is stored, because SetScale needs the bases
                // that Awake captures.
                if (Application.isPlaying == false)
                {
                    _scale = value;
                    return;
                }

                // Near-equal values are ignored, so setting 1.00005 when the scale is 1.0 changes
                // nothing.
                if (Mathf.Abs(value - _scale) > 0.0001f)
                {
                    SetScale(value);
                }
            }
        }

        public Color OriginalColor { get; set; }

        public Color Color
        {
            get
            {
                if (hilighter != null)
                {
                    // Returns the color from Awake rather than the current tint, so
                    // ChangeColors(color, time) restores that color.
                    return OriginalColor;
                }
                else
                {
                    return Color.white;
                }
            }
            set
            {
                if (hilighter != null)
                {
                    hilighter.SetSpriteColors(value);
                    stubColor.SetSpriteColors(value);
                }
            }
        }

        public IEnumerator Inflate(float fromScale, float toScale, float duration)
        {
            Scale = fromScale;
            // The tween writes "Scale" by name, so each step passes through the setter and
            // SetScale.
            scaleTweenId = GoKitLite.instance
                .propertyTween(new FloatTweenProperty(this, "Scale", toScale, false), duration)
                .setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
                .getId()
                ;

            // Checking HasInstance lets the coroutine end if the tween manager no longer exists.
            while (GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(scaleTweenId))
            {
                yield return null;
            }

            // we've finished...
        }

        void OnDestroy()
        {
            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(scaleTweenId, false);
            }
        }

        void Awake()
        {
            hilighter.baseColor = RandomItemColors.GetNiceRandomColor();
            hilighter.SetSpriteColors(hilighter.baseColor);
            // keep the original color
            this.OriginalColor = hilighter.baseColor;
            stub = this.transform.Find("Stub");
            GameObject playerAvatar = PlayerAvatar.FindActivePlayerAvatar();
            ropePosition = playerAvatar.GetComponentInChildren<CharacterHangerHinge>().transform;
            stubDistance = Vector3.Distance(transform.position, stub.position);
            originalStubDistance = stubDistance;
            originalScale = transform.localScale;

            // Applies the serialized scale once the bases are known; for example, _scale 2 doubles
            // localScale and stubDistance.
            SetScale(this._scale);
        }

        void Update()
        {
            Vector3 direction = (ropePosition.position - transform.position).normalized;
            // A rope straight below gives direction (0,-1), an angle of -90, and so a stub
            // rotation of 0.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            stub.position = transform.position + direction * stubDistance;
            stub.rotation = Quaternion.Euler(new Vector3(0, 0, angle + 90));
        }

        /*
         * downscaling animation when user submits the correct answer 
         **/
        public IEnumerator BalloonDownScaling()
        {
            var originalScale = this.Scale;
            // For example, Scale 2 drops to 1.7 for 0.15 s and then returns to 2.
            this.Scale = this.Scale * 0.85f;
            yield return new WaitForSeconds(0.15f);
            this.Scale = originalScale;
        }

        public IEnumerator ChangeColors(Color color, float time)
        {
            var originalColor = this.Color;
            this.Color = color;

            yield return new WaitForSeconds(time);
            this.Color = originalColor;
        }

        public void ChangeColors(Color color)
        {
            Color = color;
        }

        private void SetScale(float value)
        {

            // scale the grab distance
            stubDistance = originalStubDistance * value;
            // scale the balloon itself
            this.transform.localScale = originalScale * value;

            _scale = value;
        }
    }

}
