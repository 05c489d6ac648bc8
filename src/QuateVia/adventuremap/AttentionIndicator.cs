/*
 * Shows a speech bubble above a quest character's head according to the active quest's phase and
 * four per-phase flags, and blinks its dot text while it is visible. In play mode, Start checks
 * that the character belongs to the active quest. It then fills in default flags, subscribes to
 * quest-state and conversation-start events, builds and parents the bubble, and evaluates it once.
 * QuestStateChanged decides visibility. Talking to the character records the current phase in
 * talkedInPhase, which hides the bubble until the phase changes. talkedInPhase is the only saved
 * value, and loading it re-evaluates visibility.
 */
using UnityEngine;
using QuateVia.adventuremap.serialization;
using TMPro;

namespace QuateVia.adventuremap
{

    /// <summary>
    /// This script is attached to a character which has one or more quests and which should
    /// show icons of the current quest state above their head when talking with the player is
    /// possible.
    /// </summary>
    [ExecuteInEditMode]
    public class AttentionIndicator : SaveableScript
    {
        /// <summary>
        /// Instantiated once in Start. The prefab needs at least one child, because GetChild(0) is
        /// positioned using setHeight.
        /// </summary>
        [Tooltip("Speak to Me: [...]  or ? or !")]
        public GameObject AttentionObject;

        public Transform HeadTransform;

        /// <summary>
        /// Applied as the local Y of the bubble's first child. It is measured in the head's space
        /// when a head is found, otherwise in this object's space.
        /// </summary>
        [Tooltip("Set Bubble's Y-position offset\nfor 0.25-0.3 Scale Avatars use ~15")]
        [SerializeField] private float setHeight = 15f;

        [Tooltip("when quest is just about to start")]
        public bool NotifyReadyToStart;

        [Tooltip("when we need to collect the keys")]
        public bool NotifyInProgress;

        [Tooltip("when we need to visit the intro to return the keys")]
        public bool NotifyReadyToTurnIn;
        
        [Tooltip("when we need to visit the lock to open it")]
        public bool NotifyNeedToOpenLock;
        
        // NOT SERIALIZED
        private GameObject speechBubble;
        private float blinkTimer = 0;
        /// <summary>
        /// Holds default(QuestPhase) until a conversation or a load sets it. The bubble stays
        /// hidden while the current phase equals this value.
        /// </summary>
        private QuestState.QuestPhase talkedInPhase;
        /// <summary>
        /// The first TMP_Text in the bubble. Its maxVisibleCharacters is cycled to animate the
        /// dots.
        /// </summary>
        private TMP_Text dotText;

        /// <summary>
        /// ExecuteInEditMode makes this run in the editor too. It only looks up a child
        /// approximately named Head when none is assigned.
        /// </summary>
        void Awake()
        {
            if (HeadTransform == null)
                HeadTransform = transform.FindApproximate("Head")?.transform;
        }

        void Start()
        {
            // Start also runs in the editor. Returning here keeps the editor from subscribing to
            // events or spawning bubbles into the scene.
            if (!Application.isPlaying)
            {
                // Not useful for editor
                return;
            }
            
            var quest = GetComponentInChildren<QuestObject>();
            if (quest == null)
            {
                Debug.LogError("AttentionIndicator should be placed on an object that belongs to a quest.");
                Disable();
                return;
            }

            if (AttentionObject == null)
            {
                Debug.LogWarning("Someone forgot to assign the speech bubble prefab.");
                Disable();
                return;
            }

            // Characters of any other quest are disabled here and never subscribe, so later quest
            // changes do not bring their bubble back.
            if (AdventureState.Instance.QuestState.ActiveQuest == null ||
                AdventureState.Instance.QuestState.ActiveQuest.asset.questId != quest.QuestID)
            {
                Disable();
                return;
            }

            // Defaults are filled before the first QuestStateChanged call reads the flags.
            FindDefaults();

            AdventureState.Instance.QuestState.ActiveQuest.questStateChangedEvent += QuestStateChanged;
            ConversationSystem.Instance.conversationStartCallback += ConversationStarted;

            if (speechBubble == null)
                speechBubble = Instantiate(AttentionObject);
            // Retries the head lookup and falls back to this object's own transform when no head
            // exists.
            if (HeadTransform == null)
                HeadTransform = transform.FindApproximate("Head")?.transform;
            if (HeadTransform != null)
                speechBubble.transform.SetParent(HeadTransform, false);
            else
            {
                speechBubble.transform.SetParent(transform, false);
            }
            speechBubble.transform.GetChild(0).localPosition = new Vector3(0, setHeight, 0);

            // Make the sprite always render on top of the world
            speechBubble.GetComponentInChildrenRecursive<Renderer>().sortingOrder = 1;

            if (speechBubble != null)
            {
                dotText = speechBubble.GetComponentInChildren<TMP_Text>();
            }

            // Sets the initial visibility from the current phase, without waiting for a change
            // event.
            QuestStateChanged();
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op in C#, so indicators that were
        /// disabled early pass through without effect.
        /// </summary>
        public void OnDestroy()
        {
            if (AdventureState.Instance.QuestState.ActiveQuest != null)
            {
                AdventureState.Instance.QuestState.ActiveQuest.questStateChangedEvent -= QuestStateChanged;
            }

            if (ConversationSystem.Instance != null)
            {
                ConversationSystem.Instance.conversationStartCallback -= ConversationStarted;
            }
        }

        /// <summary>
        /// Dismiss this speech bubble
        /// </summary>
        /// <param name="talkingWith"></param>
        public void ConversationStarted(GameObject talkingWith)
        {
            // Every subscribed indicator hears every conversation start. Each one checks that it
            // belongs to the active quest and that talkingWith carries this indicator.
            if (GetComponentInChildren<QuestObject>() == null) return;
            if (AdventureState.Instance.QuestState.ActiveQuest == null ||
                AdventureState.Instance.QuestState.ActiveQuest.asset.questId != GetComponentInChildren<QuestObject>().QuestID) return;
            
            if (talkingWith.GetComponentInChildren<AttentionIndicator>() == this)
            {
                // Remembering the phase keeps the bubble hidden for the rest of the phase. The
                // next phase change runs the switch again.
                talkedInPhase = AdventureState.Instance.QuestState.ActiveQuest.CurrentPhase;
                Disable();
            }
        }

        /// <summary>
        /// Also stops Update and so the blinking. QuestStateChanged can turn both back on.
        /// </summary>
        public void Disable()
        {
            enabled = false;
            if (speechBubble != null)
            {
                speechBubble.SetActive(false);
            }
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // attachment blink
            if (dotText != null && speechBubble != null && speechBubble.activeSelf)
            {
                // The dots advance one step every half second.
                DotTimer(.5f);
            }
        }
        
        public enum AttentionIndicatorType
        {
            introIndicator = 0,
            keyIndicator = 1,
            lockIndicator = 2,
        }
        
        /// <summary>
        /// Subtracting the interval instead of resetting keeps the leftover time, so the rhythm
        /// does not drift. The visible count cycles 1→2→3→1; for example, 3 % 3 + 1 = 1. A long
        /// frame still advances only one step.
        /// </summary>
        private void DotTimer(float interval)
        {
            blinkTimer += Time.deltaTime;
            if (blinkTimer > interval)
            {
                blinkTimer -= interval;
                dotText.maxVisibleCharacters = (dotText.maxVisibleCharacters % 3) + 1;
            }
        }

        public void QuestStateChanged()
        {
            try
            {
                if (speechBubble == null)
                    return;

                var show = false;

                // A matching phase leaves show false, so the bubble is hidden.
                if (AdventureState.Instance.QuestState.ActiveQuest.CurrentPhase == talkedInPhase)
                {
                    // we have talked with this character during the current quest phase
                } else
                {
                    // Phases not listed also leave show false.
                    switch (AdventureState.Instance.QuestState.ActiveQuest.CurrentPhase)
                    {
                        case QuestState.QuestPhase.ReadyToStart:
                            if (NotifyReadyToStart) {
                                show = true;
                            }
                            break;
                        case QuestState.QuestPhase.ReadyToTurnIn:
                            if (NotifyReadyToTurnIn) {
                                show = true;
                            }
                            break;
                        case QuestState.QuestPhase.InProgress:
                            if (NotifyInProgress) {
                                show = true;
                            }
                            break;
                        case QuestState.QuestPhase.NeedToOpenLock:
                            if (NotifyNeedToOpenLock) {
                                show = true;
                            }
                            break;
                    }
                }
                
                Debug.Log("Phase " + AdventureState.Instance.QuestState.ActiveQuest.CurrentPhase);
                Debug.Log(gameObject.name + " " + show);

                // enabled follows visibility, so Update and the blinking run only while the bubble
                // is shown.
                if (show)
                {
                    enabled = true;
                    speechBubble.SetActive(true);
                }
                else
                {
                    enabled = false;
                    speechBubble.SetActive(false);
                }
            }
            catch (System.Exception ex)
            {
                // Failures here, such as a null ActiveQuest during a load, are logged and do not
                // propagate.
                Debug.LogException(ex);
            }
        }
        
        /// <summary>
        /// Reports the bubble's own active state, not whether this component is enabled.
        /// </summary>
        public bool isActive(){
            return speechBubble != null && speechBubble.activeSelf;
        }

        /// <summary>
        /// Writes 8 bytes: an Int32 version of 0, then the phase as an Int32.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            using (var stream = new System.IO.MemoryStream())
            using (var writer = new System.IO.BinaryWriter(stream))
            {
                //always start with 4 byte version
                writer.Write(0);
                writer.Write((int)talkedInPhase);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The version is read but not checked. If the bubble does not exist yet, QuestStateChanged
        /// returns early, and Start's own call shows the restored state later.
        /// </summary>
        public override void DeserializeBytes(byte[] bytes)
        {
            using (var stream = new System.IO.MemoryStream(bytes))
            using (var reader = new System.IO.BinaryReader(stream))
            {
                try
                {
                    var version = reader.ReadInt32();
                    talkedInPhase = (QuestState.QuestPhase) reader.ReadInt32();
                    QuestStateChanged();         
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

        }

        /// <summary>
        /// Acts only when all four flags are false, so setting any flag in the inspector keeps the
        /// whole set as configured. For example, an object with intro and lock components gets
        /// ReadyToStart, ReadyToTurnIn and NeedToOpenLock. Only this object is checked, not its
        /// children.
        /// </summary>
        public void FindDefaults()
        {
            if (!NotifyReadyToStart && !NotifyReadyToTurnIn && !NotifyInProgress && !NotifyNeedToOpenLock)
            {
                if (gameObject.GetComponent<QuestIntroObject>())
                {
                    NotifyReadyToStart = true;
                    NotifyReadyToTurnIn = true;
                }
                if (gameObject.GetComponent<QuestKeyObject>())
                {
                    NotifyInProgress = true;
                }
                if (gameObject.GetComponent<QuestLockObject>())
                {
                    NotifyNeedToOpenLock = true;
                }
            }
        }
    }
}
