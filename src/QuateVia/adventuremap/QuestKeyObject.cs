/*
 * Represents one collectible quest key on the map. Activating it shows the key's text, and when
 * that conversation ends it records the key as collected, opens the path, and advances the quest
 * once every key is done. Its saved state adds the key ID and the collected flag after the base
 * quest-object data. Loading resolves that ID back to key info on the active quest.
 */
using System;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class QuestKeyObject : QuestObject
    {
        /// <summary>
        /// Restored from save data; Start replays onKeyCollected when it is set, so listeners see a
        /// key that was collected before.
        /// </summary>
        private bool keyCollected = false;
        public QuestKeyInfo KeyInfo { get; set; }

        protected override void Start()
        {
            if (keyCollected)
                if(onKeyCollected != null)
                    onKeyCollected.Invoke();
            base.Start();
        }

        public override void OnActivate()
        {
            if (!SanityCheck())
                return;
            if(KeyInfo == null)
            {
                Debug.LogError("KeyInfo not set for key object " + gameObject);
                return;
            }
            // Both the local flag and the quest's key state are checked, so a key is not collected
            // twice.
            if (keyCollected || ActiveQuest.IsKeyCompleted(KeyInfo.keyID))
                return;

            DisplayQuestText(KeyInfo.completionText, null, gameObject, OnConversationDone);
        }

        private void OnConversationDone()
        {
            // The key state is written before AreAllKeysCompleted is checked below, so the last
            // key counts toward the total.
            ActiveQuest.keyStates[KeyInfo.keyID] = true;
            keyCollected = true;
            OpenPath();
            ActiveQuest.NotifyKeyCollected();

            if (KeyInfo.hideAfterCompletion)
                gameObject.SetActive(false);

            // Once all keys are done, a non-fetch quest goes on to NeedToOpenLock or ends here; a
            // fetch quest stays ReadyToTurnIn until the intro is visited.
            if (ActiveQuest.AreAllKeysCompleted())
            {
                ActiveQuest.CurrentPhase = QuestState.QuestPhase.ReadyToTurnIn;
                if (!ActiveQuest.asset.isFetchQuest) // If not fetch-quest, we can show completion text right away
                {
                    if(ActiveQuest.asset.lockMustBeVisited)
                        ActiveQuest.CurrentPhase = QuestState.QuestPhase.NeedToOpenLock;
                    else
                        AdventureState.Instance.QuestState.EndQuest(gameObject);
                }
            }
        }

        /// <summary>
        /// The field order is base data, then key ID, then collected flag, and it must match what
        /// DeserializeBytes reads.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            using(var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                byte[] baseData = base.SerializeBytes();
                MapSerialization.WriteBytesOrZero(bw, baseData);
                bw.Write(KeyInfo.keyID);
                bw.Write(keyCollected);
                return ms.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using(var ms = new MemoryStream(bytes))
            using(var br = new BinaryReader(ms))
                try
                {
                    // Any failure, including no active quest or an unknown key ID, is logged and
                    // sets QuestInError instead of propagating.
                    var baseData = MapSerialization.ReadBytesOrNull(br);
                    base.DeserializeBytes(baseData);
                    var keyId = br.ReadString();
                    var qz = ActiveQuest;
                    if(qz == null)
                        throw new NullReferenceException("Active quest is null, can't get quest key data for key object " + gameObject);
                    KeyInfo = ActiveQuest.GetQuestKeyInfo(keyId);
                    if (KeyInfo == null)
                        throw new InvalidOperationException("Didn't find key info with ID " + keyId);
                    keyCollected = br.ReadBoolean();
                }
                catch(Exception e)
                {
                    Debug.LogError("Unable to deserialize quest key object, exception: " + e);
                    QuestInError = true;
                }
        }
    }
}
