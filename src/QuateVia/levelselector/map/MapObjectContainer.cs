using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Holds a group of map objects under this object and fades them through the alpha that
    /// the subclass reads and writes.
    /// </summary>
    public abstract class MapObjectContainer<T> : MonoBehaviour where T : Component
    {
        private const float DEFAULT_FADE_DURATION = 1.0f;

        protected List<T> containerObjects = new List<T>();

        /// <summary>
        /// The objects of the fade under way.
        /// </summary>
        protected List<T> alphaTargets = new List<T>();

        /// <summary>
        /// Whether the objects of the fade under way are destroyed when it ends.
        /// </summary>
        protected bool destroyAlphaTargetsAfterFading;

        public int Count
        {
            get { return containerObjects.Count; }
        }

        public T this[int index]
        {
            get { return containerObjects[index]; }
        }

        /// <summary>
        /// Reads the alpha of the first object (0 when empty); setting it sets every object.
        /// </summary>
        public float Alpha
        {
            get { return containerObjects.Count > 0 ? GetAlpha(containerObjects[0]) : 0.0f; }
            set
            {
                for (int i = 0; i < containerObjects.Count; i++)
                {
                    SetAlpha(containerObjects[i], value);
                }
            }
        }

        protected abstract float GetAlpha(T containerObject);

        protected abstract void SetAlpha(T containerObject, float alpha);

        public void AddObject(T containerObject)
        {
            containerObjects.Add(containerObject);
            containerObject.transform.SetParent(transform, true);
        }

        /// <summary>
        /// Removes and destroys every object.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < containerObjects.Count; i++)
            {
                if (containerObjects[i] != null)
                {
                    Destroy(containerObjects[i].gameObject);
                }
            }
            containerObjects.Clear();
        }

        public IEnumerator FadeInAll(float duration = DEFAULT_FADE_DURATION)
        {
            return Fade(new List<T>(containerObjects), 1.0f, duration, false);
        }

        public IEnumerator FadeOutAll(float duration = DEFAULT_FADE_DURATION, bool destroyAfter = false)
        {
            return Fade(new List<T>(containerObjects), 0.0f, duration, destroyAfter);
        }

        public IEnumerator FadeInOnly(IList<T> targets, float duration = DEFAULT_FADE_DURATION)
        {
            return Fade(new List<T>(targets), 1.0f, duration, false);
        }

        public IEnumerator FadeOutOnly(IList<T> targets, float duration = DEFAULT_FADE_DURATION, bool destroyAfter = false)
        {
            return Fade(new List<T>(targets), 0.0f, duration, destroyAfter);
        }

        public IEnumerator FadeOutExcept(IList<T> exceptions, float duration = DEFAULT_FADE_DURATION, bool destroyAfter = false)
        {
            var targets = new List<T>();
            foreach (var containerObject in containerObjects)
            {
                if (!exceptions.Contains(containerObject))
                {
                    targets.Add(containerObject);
                }
            }
            return Fade(targets, 0.0f, duration, destroyAfter);
        }

        /// <summary>
        /// Moves the targets' alpha linearly from their current values to the given one. Objects
        /// destroyed during the fade are skipped.
        /// </summary>
        private IEnumerator Fade(List<T> targets, float alpha, float duration, bool destroyAfter)
        {
            alphaTargets = targets;
            destroyAlphaTargetsAfterFading = destroyAfter;

            var startAlphas = new float[targets.Count];
            for (int i = 0; i < targets.Count; i++)
            {
                startAlphas[i] = targets[i] != null ? GetAlpha(targets[i]) : alpha;
            }

            float time = 0.0f;
            while (time < duration)
            {
                float t = time / duration;
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i] != null)
                    {
                        SetAlpha(targets[i], Mathf.Lerp(startAlphas[i], alpha, t));
                    }
                }
                yield return null;
                time += Time.deltaTime;
            }

            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] != null)
                {
                    SetAlpha(targets[i], alpha);
                    if (destroyAfter)
                    {
                        containerObjects.Remove(targets[i]);
                        Destroy(targets[i].gameObject);
                    }
                }
            }

            // A newer fade may have taken over the targets meanwhile.
            if (alphaTargets == targets)
            {
                alphaTargets = new List<T>();
                destroyAlphaTargetsAfterFading = false;
            }
        }
    }
}
