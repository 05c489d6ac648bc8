/*
 * Stores one private delegate for each trial phase (starting, active, ending, finished,
 * post-finished and time-out), plus one delegate that carries a bool for item clickability. Each
 * is exposed through a custom event accessor. Adding a handler replaces the stored delegate with
 * whatever DelegateHelper.RegisterEvent returns, and removing one uses plain delegate subtraction.
 * Each Invoke method runs its handlers only when at least one is attached. Outside code can
 * subscribe only to TrialStartingEvent and ItemsClickableEvent, and all raising stays inside the
 * assembly.
 */
using QuateVia.adaptation;

namespace QuateVia.ingame
{
    using System.Collections.Generic;

    public class TrialEvents
    {
        /// <summary>
        /// Each field is null while it has no handlers, and every invoker checks for that.
        /// </summary>
        private DefaultDelegate _trialStartingEvent;
        private DefaultDelegate _trialActiveEvent;
        private DefaultDelegate _trialEndingEvent;
        private DefaultDelegate _trialFinishedEvent;
        private DefaultDelegate _postTrialFinishedEvent;
        private DefaultDelegate _trialTimeOutEvent;
        private BoolDelegate _itemsClickableEvent;

        public event DefaultDelegate TrialStartingEvent
        {
            // The cast assumes RegisterEvent hands back a delegate of the same type, and its
            // result overwrites the field.
            add { _trialStartingEvent = (DefaultDelegate) DelegateHelper.RegisterEvent(_trialStartingEvent, value); }
            // Removing a handler that was never added leaves the field unchanged, and removing the
            // last one sets it back to null.
            remove { _trialStartingEvent -= value; }
        }
        internal void InvokeTrialStartingEvent()
        {
            // Without this check, raising a phase that has no subscribers would throw a
            // NullReferenceException.
            if (_trialStartingEvent != null)
            {
                _trialStartingEvent();
            }
        }
        internal event DefaultDelegate TrialActiveEvent
        {
            add { _trialActiveEvent = (DefaultDelegate) DelegateHelper.RegisterEvent(_trialActiveEvent, value); }
            remove { _trialActiveEvent -= value; }
        }
        internal void InvokeTrialActiveEvent(Trial activeTrial, List<TrialItem> trialItems)
        {
            if (_trialActiveEvent != null)
            {
                _trialActiveEvent();
            }
        }
        internal event DefaultDelegate TrialEndingEvent
        {
            add { _trialEndingEvent = (DefaultDelegate) DelegateHelper.RegisterEvent(_trialEndingEvent, value); }
            remove { _trialEndingEvent -= value; }
        }
        internal void InvokeTrialEndingEvent()
        {
            if (_trialEndingEvent != null)
            {
                _trialEndingEvent();
            }
        }
        internal event DefaultDelegate TrialFinishedEvent
        {
            add { _trialFinishedEvent = (DefaultDelegate) DelegateHelper.RegisterEvent(_trialFinishedEvent, value); }
            remove { _trialFinishedEvent -= value; }
        }
        internal void InvokeTrialFinishedEvent()
        {
            if (_trialFinishedEvent != null)
            {
                _trialFinishedEvent();
            }
        }
        internal event DefaultDelegate PostTrialFinishedEvent
        {
            add { _postTrialFinishedEvent = (DefaultDelegate) DelegateHelper.RegisterEvent(_postTrialFinishedEvent, value); }
            remove { _postTrialFinishedEvent -= value; }
        }
        internal void InvokePostTrialFinishedEvent()
        {
            if (_postTrialFinishedEvent != null)
            {
                _postTrialFinishedEvent();
            }
        }
        internal event DefaultDelegate TrialTimeOutEvent
        {
            add { _trialTimeOutEvent = (DefaultDelegate) DelegateHelper.RegisterEvent(_trialTimeOutEvent, value); }
            remove { _trialTimeOutEvent -= value; }
        }
        internal void InvokeTrialTimeOutEvent()
        {
            if (_trialTimeOutEvent != null)
            {
                _trialTimeOutEvent();
            }
        }
        public event BoolDelegate ItemsClickableEvent
        {
            add { _itemsClickableEvent = (BoolDelegate) DelegateHelper.RegisterEvent(_itemsClickableEvent, value); }
            remove { _itemsClickableEvent -= value; }
        }
        /// <summary>
        /// The given flag is passed unchanged to every attached handler.
        /// </summary>
        internal void InvokeItemsClickableEvent(bool value)
        {
            if (_itemsClickableEvent != null)
            {
                _itemsClickableEvent(value);
            }
        }

    }


}
