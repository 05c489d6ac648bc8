/*
 * Holds weak references to registered server connections. When its game object is destroyed, it
 * stops them in three passes: every queue is shut down first, then each connection is waited on
 * until its calls finish, then each is shut down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.connection {
    /// <summary>
    /// Shuts down all registered server connections when destroyed.
    /// </summary>
    public class ConnectionShutDown : MonoBehaviour {

        /// <summary>
        /// Weak references keep registration from holding a connection alive; entries whose target
        /// has been collected are skipped in every pass.
        /// </summary>
        private List<WeakReference> connections;

        private void Start() {
            // Surviving scene loads means OnDestroy runs only when this object itself is
            // destroyed.
            DontDestroyOnLoad(this);
        }

        public void RegisterConnection(GraphoServerConnection connection) {
            if (connections == null) {
                connections = new List<WeakReference>();
            }
            connections.Add(new WeakReference(connection));
        }

        private void OnDestroy() {
            if (connections != null) {
                foreach (WeakReference reference in connections) {
                    if (reference != null && reference.IsAlive && reference.Target != null) {
                        GraphoServerConnection connection = (GraphoServerConnection)reference.Target;
                        connection.ShutDownQueue();
                    }
                }
                // Stopping every queue before any wait means no connection takes new calls while
                // another is being waited on.
                foreach (WeakReference reference in connections) {
                    if (reference != null && reference.IsAlive && reference.Target != null) {
                        GraphoServerConnection connection = (GraphoServerConnection)reference.Target;
                        connection.WaitUntilAllCallsFinish();
                    }
                }
                foreach (WeakReference reference in connections) {
                    if (reference != null && reference.IsAlive && reference.Target != null) {
                        GraphoServerConnection connection = (GraphoServerConnection)reference.Target;
                        connection.ShutDown();
                    }
                }
                connections.Clear();
            }
        }
    }
}
