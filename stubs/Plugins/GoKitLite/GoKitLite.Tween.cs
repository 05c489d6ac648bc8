// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using System;
using UnityEngine;

namespace Prime31.GoKitLite
{
    public partial class GoKitLite
    {
        /// <summary>
        /// One running tween. The set* methods return the tween so that calls chain; getId gives
        /// the id that stopTween, isTweenActive and setTweenPauseState take.
        /// </summary>
        public class Tween
        {
            internal readonly int id;
            internal readonly Transform transform;
            internal readonly float duration;
            internal float delay;
            internal float elapsed;
            internal bool timeScaleIndependent;
            internal bool paused;
            internal bool removed;
            internal bool completed;
            internal Tween previous;
            internal GoKitLite owner;
            internal Func<float, float, float> easeFunction = GoKitLiteEasing.Quadratic.EaseInOut;
            internal Action<Transform> completionHandler;
            internal readonly Action<float> apply;
            readonly Action _begin;
            bool _begun;

            internal Tween(int id, Transform transform, float duration, Action begin, Action<float> apply)
            {
                this.id = id;
                this.transform = transform;
                this.duration = duration;
                this.apply = apply;
                _begin = begin;
            }

            /// <summary>True when the tween had a transform and it has been destroyed.</summary>
            internal bool TargetDestroyed
            {
                get { return !ReferenceEquals(transform, null) && transform == null; }
            }

            /// <summary>Reads the start value, once, when the delay has passed.</summary>
            internal void Begin()
            {
                if (_begun)
                    return;
                _begun = true;
                if (_begin != null)
                    _begin();
            }

            public int getId()
            {
                return id;
            }

            public Tween setDelay(float delay)
            {
                this.delay = delay;
                return this;
            }

            public Tween setEaseFunction(Func<float, float, float> easeFunction)
            {
                this.easeFunction = easeFunction;
                return this;
            }

            public Tween setCompletionHandler(Action<Transform> completionHandler)
            {
                this.completionHandler = completionHandler;
                return this;
            }

            /// <summary>Runs on unscaled time, so a paused game (timeScale 0) does not stop it.</summary>
            /// <summary>
            /// Chains a property tween that begins when this one ends (and is dropped if this one is
            /// stopped before its end). Returns the chained tween, which takes this one's time
            /// scale and transform.
            /// </summary>
            public Tween next(float duration, ITweenable property)
            {
                var chained = owner.propertyTween(transform, property, duration);
                chained.previous = this;
                chained.timeScaleIndependent = timeScaleIndependent;
                return chained;
            }

            public Tween setTimeScaleIndependent()
            {
                timeScaleIndependent = true;
                return this;
            }
        }
    }
}
