/*
 * Remote contract offering a liveness ping and access to the forms provider.
 */
namespace Commons{
    public interface IRemoteOutlookService {
        void Ping();
        IFormsUIProvider GetFormsUIProvider();
    }
}
