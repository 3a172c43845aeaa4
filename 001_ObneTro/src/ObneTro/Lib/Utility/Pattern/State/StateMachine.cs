/*
 * Holds the current State and switches between states, calling each state's hooks and, when a
 * context is given, the matching IStateEvents methods after them. A switch runs the old state's
 * OnExit, then the context exit, then the new state's OnEnter and the context enter with the
 * previous state, so both sides of a change see each other.
 */
using ObneTro.Lib.Unity.Log;

namespace ObneTro.Lib.Utility.Pattern.State
{
    public class StateMachine
    {
        string stateMachineName;
        State state;
        IStateEvents context;


        public StateMachine(IStateEvents context, State startState, string stateMachineName)
        {
            this.state = startState;
            this.stateMachineName = stateMachineName;
            this.context = context;

            // The start state is entered with a null previous state, and no exit is reported.
            this.state.OnEnter(this, null);
            if (context != null)
            {
                this.context.OnStateEnter(this.state, null);
            }

        }


        public IStateEvents Context { get => context;  }
        public State State 
        { 
            get => state;
            set {
                if (value == null)
                {
                    Logging.LogWarning(stateMachineName + ": Can not change State, because a null state was given.");
                    return;
                }
 

                // Once a final state is current, every later assignment is ignored with a warning.
                if (state.Final)
                {
                    Logging.LogWarning(stateMachineName + ": Can not switch to state: " + value.GetType().Name + ", because " + state.GetType().Name + " is a final state.");
                    return;
                }

                // Assigning the current state again still runs its exit and enter hooks.
                ChangeState(value);

            } 
        }


        public void Handle()
        {

            state.Handle(this);
            if (context != null)
            {
                // The field is read after Handle, so if Handle switched state, the context
                // receives the new one.
                this.context.OnStateHandle(state);

            }

        }

        void ChangeState(State newState)
        {
            state.OnExit(this, newState);
            if (context != null)
            {
                this.context.OnStateExit(state, newState);

            }

            Logging.Log(stateMachineName + ": Switch to state " + newState.GetType().Name + " from state " + state.GetType().Name);

            State previousState = state;

            this.state = newState;
            this.state.OnEnter(this, previousState);
            if (context != null)
            {
                this.context.OnStateEnter(this.state, previousState);

            }
        }


    }

}
