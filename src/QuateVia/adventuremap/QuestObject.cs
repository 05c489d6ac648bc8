/*
 * Serves as the base for the intro, key and lock objects of a quest, tying each one to a quest ID
 * and a path node on the map. Subclasses implement OnActivate, call SanityCheck first to confirm
 * that their quest is the active one, show text through DisplayQuestText, and call OpenPath to
 * queue creation of the connected map node. The saved state is a version byte, the quest ID, the
 * completed flag and the path node ID, and subclasses embed it in their own data.
 */
using System.IO;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MapObjectClickable))]
    public abstract class QuestObject : SaveableScript
    {
        [Tooltip("If true, quest object will remain in the world after the associated quest has been completed.")]
        public bool persistAfterQuestCompletion = false;

        public string QuestID { get; set; }
        public int QuestPathNodeID { get; internal set; }

        public bool QuestCompleted { get; set; }

        public abstract void OnActivate();

        protected virtual void Start()
        {

        }

        public bool HasActiveQuest { get { return AdventureState.Instance.QuestState.HasActiveQuest; } }
        /// <summary>
        /// Reads the shared quest state on each call, so it returns whatever quest is active at
        /// that moment, which need not be this object's quest.
        /// </summary>
        public QuestState.Quest ActiveQuest { get { return AdventureState.Instance.QuestState.ActiveQuest; } }

        public bool QuestInError { get; protected set; }

        [Header("Quest Events")]
        public UnityEvent onQuestCompleted = new UnityEvent();
        public UnityEvent onQuestReadyToStart = new UnityEvent();
        public UnityEvent onNeedToOpenLock = new UnityEvent();
        public UnityEvent onKeyCollected = new UnityEvent();
        public UnityEvent onAllKeysCollected = new UnityEvent();

        protected void DisplayQuestText(string text, GameObject leftPortraitTarget, GameObject rightPortraitTarget, DefaultDelegate conversationEndCallback = null)
        {
            QuestState.DisplayQuestText(text, leftPortraitTarget, rightPortraitTarget, conversationEndCallback);
        }

        /// <summary>
        /// Looks up the map object with QuestPathNodeID and queues level creation from it; an
        /// unknown ID is logged and nothing is queued.
        /// </summary>
        internal void OpenPath()
        {
            var targetObject = AdventureMap.Instance.FindMapObjectByID(QuestPathNodeID);
            if (targetObject == null)
            {
                Debug.LogError("Did't find path node with ID " + QuestPathNodeID + " connected to quest object " + gameObject, gameObject);
                return;
            }
            AdventureState.Instance.QueueLevelCreation(targetObject);
        }

        /// <summary>
        /// Returns false for a completed object, and also when no quest is active or a different
        /// quest is active; in those last two cases it logs an error and still opens the path.
        /// </summary>
        protected bool SanityCheck()
        {
            if(QuestCompleted)
                return false;
            var state = AdventureState.Instance.QuestState;
            if (!HasActiveQuest)
            {
                Debug.LogError("No active quest when activating " + gameObject);
                OpenPath();
                return false;
            }
            if (ActiveQuest.asset.questId != QuestID)
            {
                Debug.LogError("Active quest is " + ActiveQuest.asset.questId + ", but activated quested object " + gameObject + " expects " + QuestID);
                OpenPath();
                return false;
            }
            return true;
        }

        public override byte[] SerializeBytes()
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                // DeserializeBytes reads version byte 0 and skips it.
                bw.Write((byte)0); // Save state version
                if (string.IsNullOrEmpty(QuestID))
                {
                    Debug.LogError("QuestID is null for quest object " + name + ", this should not happen!?");
                    // Writing an empty string keeps the layout intact, so DeserializeBytes can
                    // still read the fields that follow.
                    bw.Write(string.Empty);
                }
                else
                    bw.Write(QuestID);
                bw.Write(QuestCompleted);
                bw.Write(QuestPathNodeID);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads in the order SerializeBytes writes: version byte, ID, completed flag, then the
        /// path node ID as a 32-bit int.
        /// </summary>
        public override void DeserializeBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            using (var br = new BinaryReader(ms))
            {
                br.ReadByte(); // State version
                QuestID = br.ReadString();
                QuestCompleted = br.ReadBoolean();
                QuestPathNodeID = br.ReadInt32();
            }
        }
    }
}
