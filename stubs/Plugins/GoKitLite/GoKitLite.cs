// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// The tween engine: one component on a kept object, made on first use of instance. Each
    /// tween waits out its delay, reads its start value, then sets its eased value every Update
    /// (over Time.deltaTime, or Time.unscaledDeltaTime when time scale independent) and, on
    /// reaching its duration, sets the end value exactly and calls its completion handler with
    /// its transform. Ids start at 1, so 0 can mean "no tween".
    /// </summary>
    public partial class GoKitLite : MonoBehaviour
    {
        static GoKitLite _instance;
        static int _lastId;

        readonly List<Tween> _tweens = new List<Tween>();

        /// <summary>The engine, made (and kept across scene loads) on first use.</summary>
        public static GoKitLite instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("GoKitLite");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<GoKitLite>();
                }
                return _instance;
            }
        }

        /// <summary>True while an engine exists and has not been destroyed.</summary>
        public static bool HasInstance
        {
            get { return _instance != null; }
        }

        void Awake()
        {
            if (_instance == null)
                _instance = this;
        }

        void OnDestroy()
        {
            if (ReferenceEquals(_instance, this))
                _instance = null;
        }

        void Update()
        {
            if (_tweens.Count == 0)
                return;

            // Handlers may start or stop tweens, so the frame works on a copy.
            var frame = _tweens.ToArray();
            for (int i = 0; i < frame.Length; i++)
            {
                var tween = frame[i];
                if (tween.removed || tween.paused)
                    continue;

                if (tween.previous != null)
                {
                    if (!tween.previous.removed)
                        continue;
                    if (!tween.previous.completed)
                    {
                        Remove(tween);
                        continue;
                    }
                    tween.previous = null;
                }

                if (tween.TargetDestroyed)
                {
                    Remove(tween);
                    continue;
                }

                tween.elapsed += tween.timeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
                if (tween.elapsed < tween.delay)
                    continue;

                float t = tween.elapsed - tween.delay;
                if (t >= tween.duration)
                {
                    Complete(tween);
                    continue;
                }
                try
                {
                    tween.Begin();
                    tween.apply(tween.easeFunction(t, tween.duration));
                }
                catch (Exception e)
                {
                    // A tween whose target can no longer be read or set is dropped, once.
                    Remove(tween);
                    Debug.LogException(e);
                }
            }
        }

        void Complete(Tween tween)
        {
            tween.previous = null;
            tween.Begin();
            tween.apply(1f);
            tween.completed = true;
            Remove(tween);
            if (tween.completionHandler != null)
                tween.completionHandler(tween.transform);
        }

        void Remove(Tween tween)
        {
            tween.removed = true;
            _tweens.Remove(tween);
        }

        Tween Add(Transform trans, float duration, Action begin, Action<float> apply)
        {
            var tween = new Tween(++_lastId, trans, duration, begin, apply);
            tween.owner = this;
            _tweens.Add(tween);
            return tween;
        }

        Tween Find(int id)
        {
            for (int i = 0; i < _tweens.Count; i++)
            {
                if (_tweens[i].id == id)
                    return _tweens[i];
            }
            return null;
        }

        // ---- transform tweens ----

        public Tween positionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelative = false)
        {
            return VectorTween(trans, duration, () => trans.position, v => trans.position = v, targetPosition, isRelative, false);
        }

        public Tween positionFrom(Transform trans, float duration, Vector3 fromPosition, bool isRelative = false)
        {
            return VectorTween(trans, duration, () => trans.position, v => trans.position = v, fromPosition, isRelative, true);
        }

        public Tween localPositionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelative = false)
        {
            return VectorTween(trans, duration, () => trans.localPosition, v => trans.localPosition = v, targetPosition, isRelative, false);
        }

        public Tween rectTransformPositionTo(RectTransform trans, float duration, Vector3 targetPosition, bool isRelative = false)
        {
            return VectorTween(trans, duration, () => trans.anchoredPosition3D, v => trans.anchoredPosition3D = v, targetPosition, isRelative, false);
        }

        public Tween scaleTo(Transform trans, float duration, Vector3 targetScale, bool isRelative = false)
        {
            return VectorTween(trans, duration, () => trans.localScale, v => trans.localScale = v, targetScale, isRelative, false);
        }

        public Tween scaleFrom(Transform trans, float duration, Vector3 fromScale, bool isRelative = false)
        {
            return VectorTween(trans, duration, () => trans.localScale, v => trans.localScale = v, fromScale, isRelative, true);
        }

        public Tween rotationTo(Transform trans, float duration, Vector3 targetEulers, bool isRelative = false)
        {
            return EulerTween(trans, duration, () => trans.eulerAngles, v => trans.eulerAngles = v, targetEulers, isRelative);
        }

        public Tween localRotationTo(Transform trans, float duration, Vector3 targetEulers, bool isRelative = false)
        {
            return EulerTween(trans, duration, () => trans.localEulerAngles, v => trans.localEulerAngles = v, targetEulers, isRelative);
        }

        /// <summary>
        /// A "to" tween reads its start when it begins; a "from" tween puts the object at the given
        /// value at once and returns it to where it was.
        /// </summary>
        Tween VectorTween(Transform trans, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 value, bool isRelative, bool isFrom)
        {
            Vector3 start = Vector3.zero;
            Vector3 diff = Vector3.zero;
            if (isFrom)
            {
                Vector3 end = get();
                start = isRelative ? TweenMath.Step(end, value, 1f) : value;
                diff = TweenMath.Diff(start, end, false);
                set(start);
                return Add(trans, duration, null, t => set(TweenMath.Step(start, diff, t)));
            }
            return Add(trans, duration,
                () => { start = get(); diff = TweenMath.Diff(start, value, isRelative); },
                t => set(TweenMath.Step(start, diff, t)));
        }

        Tween EulerTween(Transform trans, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 value, bool isRelative)
        {
            Vector3 start = Vector3.zero;
            Vector3 diff = Vector3.zero;
            return Add(trans, duration,
                () => { start = get(); diff = TweenMath.EulerDiff(start, value, isRelative); },
                t => set(TweenMath.Step(start, diff, t)));
        }

        // ---- colour tweens ----

        /// <summary>Tweens a colour of the renderer's material (on trans or under it).</summary>
        public Tween colorTo(Transform trans, float duration, Color targetColor, string materialPropertyName = "_Color")
        {
            Renderer renderer = trans.GetComponent<Renderer>();
            if (renderer == null)
                renderer = trans.GetComponentInChildren<Renderer>();
            Material material = null;
            Color start = targetColor;
            return Add(trans, duration,
                () =>
                {
                    material = renderer != null ? renderer.material : null;
                    if (material != null)
                        start = material.GetColor(materialPropertyName);
                },
                t =>
                {
                    if (material != null)
                        material.SetColor(materialPropertyName, TweenMath.Lerp(start, targetColor, t));
                });
        }

        public Tween GraphicColorTo(Graphic graphic, float duration, Color targetColor)
        {
            Color start = targetColor;
            return Add(graphic.transform, duration,
                () => start = graphic.color,
                t => graphic.color = TweenMath.Lerp(start, targetColor, t));
        }

        public Tween GraphicColorFrom(Graphic graphic, float duration, Color fromColor)
        {
            Color end = graphic.color;
            graphic.color = fromColor;
            return Add(graphic.transform, duration, null, t => graphic.color = TweenMath.Lerp(fromColor, end, t));
        }

        // ---- property and custom tweens ----

        public Tween propertyTween(ITweenable property, float duration)
        {
            return propertyTween(null, property, duration);
        }

        /// <summary>A property tween whose completion handler gets trans.</summary>
        public Tween propertyTween(Transform trans, ITweenable property, float duration)
        {
            return Add(trans, duration, property.prepareForUse, property.tick);
        }

        /// <summary>Calls action every frame with the transform and the eased progress.</summary>
        public Tween customAction(Transform trans, float duration, Action<Transform, float> action)
        {
            return Add(trans, duration, null, t => action(trans, t));
        }

        // ---- control ----

        /// <summary>
        /// Stops the tween; with bringToCompletion it first takes its end value and calls its
        /// completion handler. False when no such tween runs.
        /// </summary>
        public bool stopTween(int id, bool bringToCompletion = false)
        {
            var tween = Find(id);
            if (tween == null)
                return false;
            if (bringToCompletion)
                Complete(tween);
            else
                Remove(tween);
            return true;
        }

        public void stopAllTweens(bool bringToCompletion = false)
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (tween.removed)
                    continue;
                if (bringToCompletion)
                    Complete(tween);
                else
                    Remove(tween);
            }
        }

        public bool isTweenActive(int id)
        {
            return Find(id) != null;
        }

        /// <summary>A paused tween keeps its place and time until unpaused.</summary>
        public void setTweenPauseState(int id, bool paused)
        {
            var tween = Find(id);
            if (tween != null)
                tween.paused = paused;
        }
    }
}
