/*
 * Inspector data for one quest key: its ID for saving, its completion text, its prefab, and
 * whether it hides after completion.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [Serializable]
    public class QuestKeyInfo
    {
        [Tooltip("Key serialization ID. Should not change!")]
        public string keyID;
        [Multiline]
        [Tooltip("Text shown when player earns the key")]
        public string completionText;
        public GameObject keyPrefab;
        [Tooltip("If true, the key object is hidden after player has interacted with it / completed the key")]
        public bool hideAfterCompletion = true;
    }
}
