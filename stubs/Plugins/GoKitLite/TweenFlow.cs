// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// A timeline of tweens: each added action starts its tween at its time (seconds after start),
    /// and the completion handler runs when the last tween has ended. start() is a coroutine.
    /// </summary>
    public class TweenFlow
    {
        readonly List<KeyValuePair<float, Func<GoKitLite.Tween>>> _items = new List<KeyValuePair<float, Func<GoKitLite.Tween>>>();
        Action _completionHandler;

        public TweenFlow add(float startTime, Func<GoKitLite.Tween> startTween)
        {
            _items.Add(new KeyValuePair<float, Func<GoKitLite.Tween>>(startTime, startTween));
            return this;
        }

        public TweenFlow setCompletionHandler(Action completionHandler)
        {
            _completionHandler = completionHandler;
            return this;
        }

        public IEnumerator start()
        {
            var items = new List<KeyValuePair<float, Func<GoKitLite.Tween>>>(_items);
            items.Sort((a, b) => a.Key.CompareTo(b.Key));
            var ids = new List<int>();
            float elapsed = 0f;
            int next = 0;
            while (next < items.Count)
            {
                while (next < items.Count && items[next].Key <= elapsed)
                {
                    ids.Add(items[next].Value().getId());
                    next++;
                }
                if (next < items.Count)
                {
                    yield return null;
                    elapsed += Time.deltaTime;
                }
            }

            while (ids.Exists(id => GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(id)))
                yield return null;

            if (_completionHandler != null)
                _completionHandler();
        }
    }
}
