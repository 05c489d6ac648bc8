/*
 * Keeps a cached internet reachability flag on a component attached to the persistent game object.
 * Init adds the component once. Start launches a coroutine that refreshes the flag every second
 * until the game exits, and the static InternetReachable reads it.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.connection {
    /// <summary>
    /// Checks once a second whether the internet is reachable.
    /// </summary>
    internal class CheckConnection : MonoBehaviour {

        private static CheckConnection connectionChecker;

        private WaitForSeconds waitFor;

        /// <summary>
        /// Starts true, so reads before the first poll report reachable.
        /// </summary>
        private bool internetReachable = true;

        private void Start() {
            waitFor = new WaitForSeconds(1f);
            StartCoroutine(verifyConnection());
        }

        private IEnumerator verifyConnection() {
            while (!Game.Exited) {
                internetReachable = Ekapeli.EkapeliInstance.InternetReachable();
                yield return waitFor;
            }
        }

        internal static bool InternetReachable {
            get {
                if (connectionChecker != null) {
                    return connectionChecker.internetReachable;
                }
                // Before Init has run, reachability is assumed.
                return true;
            }
        }

        internal static void Init() {
            if (connectionChecker == null) {
                connectionChecker = Game.PersistentObject.AddComponent<CheckConnection>();
            }
        }
    }
}
