/*
 * Marks a spot on the map that spawns quest objects there on its first activation. A gate begins a
 * quest and spawns its intro, or spawns the lock if a quest is already active; a key trigger
 * spawns the next key of the active quest. Each trigger fires only once, and the used flag is
 * saved as a single byte. Gates come in pairs, and IsQuestTriggerBlockingPath tells whether a
 * trigger should currently be shown as blocking.
 */
using QuateVia.adventuremap.serialization;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.adventuremap
{
    /* Triggers quest intro, lock and other objects */
    [DisallowMultipleComponent]
    public class QuestTrigger : SaveableScript
    {
        public enum QuestTriggerType
        {
            /// <summary>
            /// Either a quest intro or lock.
            /// </summary>
            QuestGate,
            QuestKey
        }

        /// <summary>
        /// Awake checks that the pair is a gate and points back here, and fills in a missing
        /// back-link.
        /// </summary>
        [Tooltip("For quest gate triggers, end gate pair should be provided, i.e. the gate that closes this quest region.")]
        public QuestTrigger questGatePair;

        [Header("Quest Trigger")]
        [SerializeField]
        private QuestTriggerType triggerType = QuestTriggerType.QuestKey;
        public QuestTriggerType TriggerType
        {
            get { return triggerType; }
        }

        /// <summary>
        /// Set at the start of OnActivate, before the other checks, so a trigger whose activation
        /// fails is still spent.
        /// </summary>
        public bool TriggerUsed { get; set; }

        private void Awake()
        { 
            // Only gates check their pairing; a one-sided pair is completed with a warning, and a
            // pair that points to some other trigger is only logged.
            if (TriggerType == QuestTriggerType.QuestGate && questGatePair != null)
            {
                if (questGatePair.TriggerType != QuestTriggerType.QuestGate)
                    Debug.LogError("Quest gate pair " + questGatePair + " for " + gameObject + " is not a gate!", gameObject);
                if (questGatePair.questGatePair == null)
                {
                    questGatePair.questGatePair = this;
                    Debug.LogWarning("Quest gate pair should be set for both quest gates, begin and end! Set pair on " + questGatePair.name + " to " + name + "!", questGatePair.gameObject);
                }
                else if (questGatePair.questGatePair != this)
                    Debug.LogError("Inconsistent quest gate pairing: " + questGatePair + " <-> " + gameObject + ", check the map structure!", gameObject);
            }
        }

        // Returns false on error
        internal bool OnActivate()
        {
            // Returns false for a used trigger, for a key trigger with no active quest, and when
            // beginning the quest, finding the next key or spawning fails; a caught exception is
            // logged and also gives false.
            if (TriggerUsed)
                return false;
            try
            {
                var state = AdventureState.Instance.QuestState;
                TriggerUsed = true;

                // Shouldn't happen but just to be sure normal adventures works fine
                if (TriggerType == QuestTriggerType.QuestKey && !state.HasActiveQuest)
                    return false;

                if (TriggerType == QuestTriggerType.QuestGate)
                {
                    if (!state.HasActiveQuest)
                    {
                        // With no active quest, a gate starts a new one through BeginQuest and
                        // spawns that quest's intro at this trigger.
                        var q = state.BeginQuest(this);
                        if (!q)
                            return false;
                        state.ActiveQuest.SpawnIntro(transform, AdventureMap.Instance);
                        state.ActiveQuest.NotifyReadyToStart();
                        return true;
                    }
                    else
                        return SpawnQuestLock();
                }
                else if (TriggerType == QuestTriggerType.QuestKey && state.HasActiveQuest)
                {
                    // GetNextKey decides which key, if any, belongs at this trigger; null means no
                    // key is spawned here.
                    var k = state.GetNextKey(this);
                    if (k == null)
                        return false;
                    GameObject keyObject = state.ActiveQuest.SpawnQuestObject(k.keyPrefab, transform, AdventureMap.Instance); 
                    QuestKeyObject keyObjectComponent = keyObject.GetComponent<QuestKeyObject>();
                    if(keyObjectComponent == null)
                        throw new MissingComponentException("Quest key object " + keyObject + " needs to have 'QuestKeyObject' component!");
                    // The spawned key gets its info here, which QuestKeyObject needs before it can
                    // be activated or saved.
                    keyObjectComponent.KeyInfo = k;
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error while triggering " + TriggerType + " " + gameObject.name + ": " + e);
            }

            return false;
        }

        internal bool SpawnQuestLock()
        {
            var state = AdventureState.Instance.QuestState;
            // GetLock decides whether this gate gets the lock for the active quest; the lock is
            // spawned from the quest asset's lock prefab.
            bool q = state.GetLock(this);
            if (!q)
                return false;
            var lockObject = state.ActiveQuest.SpawnQuestObject(state.ActiveQuest.asset.questLockPrefab, transform, AdventureMap.Instance);
            var questObject = lockObject.GetComponent<QuestLockObject>();
            if (questObject == null)
                throw new MissingComponentException("Quest lock object " + lockObject + " needs to have 'QuestLockObject' component!");
            return true;
        }

        public override byte[] SerializeBytes()
        {
            // One byte: 1 for used, 0 otherwise.
            return new[] { (byte)(TriggerUsed ? 1 : 0) };
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Only the first byte is read, and any value other than 1 leaves the trigger unused.
            TriggerUsed = (bytes[0] == 1);
        }

        // Used to determine if triggers should be shown as blocked and doing some animations to indicate a key has been collected.
        public bool IsQuestTriggerBlockingPath()
        {
            // With no quest active, only gates that QueryQuestAvailable approves block. With a
            // quest active, every gate blocks, and a key trigger blocks only while the quest is
            // InProgress and a key will spawn here.
            if (!AdventureState.Instance.QuestState.HasActiveQuest)
                return TriggerType == QuestTriggerType.QuestGate && AdventureState.Instance.QuestState.QueryQuestAvailable(this);
            else
            {
                if (TriggerType == QuestTriggerType.QuestGate)
                    return true; // Quest gates always blocking after first visit if some quest is active

                if (TriggerType == QuestTriggerType.QuestKey)
                {
                    var quest = AdventureState.Instance.QuestState.ActiveQuest;
                    if (quest == null || quest.asset == null)
                        return false;
                    bool b = (quest.CurrentPhase == QuestState.QuestPhase.InProgress &&
                           AdventureState.Instance.QuestState.WillSpawnKeyHere(this));
                    return b;
                }
            }
            return false;
        }
    }
}
