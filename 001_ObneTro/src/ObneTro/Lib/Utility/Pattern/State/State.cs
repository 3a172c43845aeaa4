/*
 * Base class for StateMachine states. Subclasses implement the enter, handle and exit hooks, and
 * may arm a one-shot timer whose expiry sets timeoutError from a timer thread.
 */
using System.Timers;
using UnityEngine;
using ObneTro.Lib.Unity.Log;

namespace ObneTro.Lib.Utility.Pattern.State
{
    public abstract class State
    {
        private bool isFinal;
        private Timer loadingTimeoutTimer;
        protected bool timeoutError;

        public State(bool isFinal)
        {
            // A final state cannot be left: StateMachine's State setter refuses any change while
            // such a state is current.
            this.isFinal = isFinal;

        }

        public bool Final { get => isFinal; }

        public abstract void Handle(StateMachine stateMachine);

        public abstract void OnEnter(StateMachine stateMachine, State previousState);

        public abstract void OnExit(StateMachine stateMachine, State nextState);

        protected void InitTimeoutTimer(long time)
        {
            this.loadingTimeoutTimer = new Timer(time);

            this.loadingTimeoutTimer.Elapsed += (source, e) =>
            {

                Logging.LogError(this.GetType().Name + " timed out.");

                // Stopping here makes the timer fire only once, even though AutoReset is on by
                // default.
                this.loadingTimeoutTimer.Stop();
                this.timeoutError = true;
 
            };

            this.loadingTimeoutTimer.Enabled = true;
        }

        protected void CancelTimer()
        {
            if (this.loadingTimeoutTimer != null)
            {
                this.loadingTimeoutTimer.Stop();
            }
        }

    }
}
