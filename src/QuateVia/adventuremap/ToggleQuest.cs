using QuateVia.adventuremap.serialization;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Some sort of "quest" that triggers unity events (like play animation etc.) in array order
    /// Meant to easily toggle (for example by a dialoguer) to the next state, like the progression of a simple quest
    /// Helps replacing a lot of multiple switch objects interface :D
    /// </summary>
    [DisallowMultipleComponent]
    public class ToggleQuest : SaveableScript
    {
        public int CurrentState { get; private set; }

        [SerializeField] bool loopEvents;
        public bool allowBackTracking = true;

        public UnityEvent[] questStateEvents = new UnityEvent[0];

        private void Start()
        {
            questStateEvents[this.CurrentState].Invoke();
        }

        public void SetQuestState(int value)
        {
            // With backtracking off, setting the same state again is ignored too.
            if (!allowBackTracking && CurrentState >= value) return;

            // The state is stored before the events run. There is no bounds check, so an index
            // outside the array throws.
            ErrorLog.LogWithoutConsole($"Set toggle quest {this.name} state to {value}", this);
            this.CurrentState = value;
            questStateEvents[this.CurrentState].Invoke();
        }

        /// <summary>
        /// Set quest state to the next one based on the wether loop is set or not.
        /// </summary>
        public void AdvanceQuest()
        {
            if (!loopEvents) //Only advance to a certain point and just stop...
            {
                if (CurrentState < questStateEvents.Length - 1)
                {
                    SetQuestState(CurrentState + 1);
                }
            }
            else // Loop around 
            {
                // Example: with 3 states, from state 2 the next state is (2+1)%3 = 0.
                SetQuestState((CurrentState + 1) % questStateEvents.Length);
            }
        }

        #region Serializing


        public override byte[] SerializeBytes()
        {
            // Always stored as 4 bytes, little-endian, on any platform.
            byte[] retval = BitConverter.GetBytes(CurrentState);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(retval);
            }
            return retval;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            int state = BitConverter.ToInt32(bytes, 0);
            // Without looping, an out-of-range saved state is ignored and the state set in Start
            // stays.
            if (!loopEvents)
            {
                if (state >= 0 && state < questStateEvents.Length)
                {
                    SetQuestState(state);
                }
            }
            else
            {
                // A negative saved state gives a negative remainder here.
                SetQuestState(state % questStateEvents.Length);
            }
        }

        #endregion
    }
}
