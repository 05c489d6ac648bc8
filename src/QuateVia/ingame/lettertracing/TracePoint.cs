/*
 * Shows one point of a traced shape. Setting Traced picks a target scale, AnimatePoint eases the
 * uniform scale toward it on each call and shows the renderer only above a tiny size, and Hide
 * collapses the point and switches it off at once.
 */
using UnityEngine;

namespace QuateVia.ingame.lettertracing
{
    public class TracePoint : MonoBehaviour
    {
        public float OrigScale { get; set; }
        public float TargetScale { get; set; }
        public float Radius { get; set; }

        private bool _traced;

        public bool Traced {
            get
            {
                return _traced;
            }            
            set {
                _traced = value;
                // Untraced points aim at 0.0001, which is below the 0.001 cutoff in AnimatePoint,
                // so they shrink out of sight without reaching exact zero.
                TargetScale = value ? OrigScale : 0.0001f;
            }
        }

        public float animTime = 0.1f;
        private Renderer rend;
        private float vel;

        void Awake()
        {
            rend = GetComponent<Renderer>();
        }
        public void Hide() {
            Traced = false;
            transform.localScale = Vector3.zero;
            rend.enabled = false;
            enabled = false;
        }

        internal void AnimatePoint()
        {
            Transform t = transform;
            float s = t.localScale.x;

            s = Mathf.SmoothDamp(s, TargetScale, ref vel, animTime);
            t.localScale = new Vector3(s,s,s);

            rend.enabled = s > 0.001f;
        }
    }
}
