using UnityEngine;

/// <summary>
/// Component with from to numbers, for serialization..
/// </summary>
public class MapPathID : MonoBehaviour
    {
        // Level Paths Serialization
        public int from;
        /// <summary>
        /// Pair of level numbers identifying a path for serialization.
        /// </summary>
        public int to;
    }
