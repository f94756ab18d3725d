/*
 * Receives a text description each time an operation's state changes.
 */
namespace Commons{
    public interface IOperationProgressUIProvider {
        void OnChangeState(string newState);
    }
}
