/*
 * Holds two selection events that ingame code raises internally: one reports a trial outcome by
 * logging name and correctness, the other passes the selected trial object. Subscriptions go
 * through DelegateHelper.RegisterEvent, and removals use plain delegate subtraction.
 */
using UnityEngine;

namespace QuateVia.ingame
{
    public class ItemEvents
    {
        public delegate void TrialSelectedDelegate(string itemLoggingName, bool correct);
        private TrialSelectedDelegate _trialSelectedEvent;
        public event TrialSelectedDelegate TrialSelectedEvent
        {
            // Stores whatever combined delegate DelegateHelper.RegisterEvent returns; the cast
            // expects it to be a TrialSelectedDelegate.
            add => _trialSelectedEvent = (TrialSelectedDelegate)DelegateHelper.RegisterEvent(_trialSelectedEvent, value);
            remove => _trialSelectedEvent -= value;
        }

        public delegate void ItemSelectedDelegate(BaseTrialObject trialObject);
        private ItemSelectedDelegate _itemSelectedEvent;
        public event ItemSelectedDelegate ItemSelectedEvent
        {
            add => _itemSelectedEvent = (ItemSelectedDelegate)DelegateHelper.RegisterEvent(_itemSelectedEvent, value);
            remove => _itemSelectedEvent -= value;
        }

        internal void InvokeItemSelectedEvent(BaseTrialObject trialObject)
        {
            // The null check makes raising the event with no subscribers a no-op.
            if (_itemSelectedEvent != null)
            {
                _itemSelectedEvent(trialObject);
            }
        }
        internal void InvokeTrialSelectedEvent(string itemLoggingName, bool correct)
        {
            if (_trialSelectedEvent != null)
            {
                _trialSelectedEvent(itemLoggingName, correct);
            }
        }
    }
}
