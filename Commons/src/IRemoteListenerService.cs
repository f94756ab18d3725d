/*
 * Remote contract for a liveness ping, raising and clearing error messages, and reporting newly
 * placed calls.
 */
namespace Commons{
    public interface IRemoteListenerService {
        void Ping();
        void NotifyError(string message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons);
        void ClearError(string message);
        void NotifyAboutNewPlacedCall(PhoneCall call);
    }
}
