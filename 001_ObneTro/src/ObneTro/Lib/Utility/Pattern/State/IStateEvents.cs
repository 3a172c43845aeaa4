/*
 * State callbacks: enter receives the previous state, exit the next one.
 */
namespace ObneTro.Lib.Utility.Pattern.State
{
    public interface IStateEvents
    {
        void OnStateEnter(State state, State previousState);
        void OnStateExit(State state, State nextState);
        void OnStateHandle(State state);
    }
}
