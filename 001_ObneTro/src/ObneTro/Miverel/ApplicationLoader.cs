/*
 * Wraps a state machine that starts in the application init loading state with the given context;
 * each Handle call passes one step on to it.
 */
using ObneTro.Lib.Utility.Pattern.State;

namespace ObneTro.Miverel
{
    public class ApplicationLoader
    {
        private readonly StateMachine stateMachine;

        public ApplicationLoader(IStateEvents context)
        {
            stateMachine = new StateMachine(context, new LoadingStateInitApplication(), "ApplicationLoader");
        }

        public void Handle()
        {
            stateMachine.Handle();
        }
    }
}
