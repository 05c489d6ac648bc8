using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace QuateVia {
    /// <summary>
    /// Runs actions queued from other threads on the main thread, in its Update, in the order they
    /// were queued.
    /// </summary>
    public class Loom : MonoBehaviour {

        private static Loom current;

        private static readonly List<Action> queued = new List<Action>();

        private static readonly List<KeyValuePair<DateTime, Action>> delayed = new List<KeyValuePair<DateTime, Action>>();

        private readonly List<Action> running = new List<Action>();

        public static Loom Current {
            get {
                Initialize();
                return current;
            }
        }

        /// <summary>
        /// Creates the object that runs the queue. Must be called on the main thread; later calls
        /// do nothing while the object exists.
        /// </summary>
        public static void Initialize() {
            if (current == null) {
                GameObject loomObject = new GameObject("Loom");
                DontDestroyOnLoad(loomObject);
                current = loomObject.AddComponent<Loom>();
            }
        }

        /// <summary>
        /// The action runs in the next Update of the main thread, even when queued on the main
        /// thread itself.
        /// </summary>
        public static void QueueOnMainThread(Action action) {
            lock (queued) {
                queued.Add(action);
            }
        }

        /// <summary>
        /// The action runs in the first Update of the main thread once the delay has passed
        /// (measured in real time, so it can be queued from any thread).
        /// </summary>
        public static void QueueOnMainThread(Action action, float delaySeconds) {
            lock (queued) {
                delayed.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddSeconds(delaySeconds), action));
            }
        }

        /// <summary>
        /// Runs the action on a new background thread, which is returned already started.
        /// </summary>
        public static Thread RunAsync(Action action) {
            Thread thread = new Thread(() => action());
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        private void Update() {
            lock (queued) {
                running.AddRange(queued);
                queued.Clear();
                DateTime now = DateTime.UtcNow;
                for (int i = 0; i < delayed.Count; i++) {
                    if (delayed[i].Key <= now) {
                        running.Add(delayed[i].Value);
                        delayed.RemoveAt(i);
                        i--;
                    }
                }
            }
            // The actions run outside the lock, so an action may queue more; those run in the
            // next Update.
            foreach (Action action in running) {
                try {
                    action();
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
            running.Clear();
        }

        private void OnDestroy() {
            if (current == this) {
                current = null;
            }
        }
    }
}
