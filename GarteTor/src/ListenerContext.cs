/*
 * Acts as the listener process's application context. It builds the address-book helper and the
 * forms provider on first request and then reuses them, and passes error messages to an event
 * processor that is supplied after construction. It reaches a remote mail-client service over IPC
 * and publishes its own remoting service on a second IPC port. SetErrorEventProcessor must be
 * called before NotifyError or ClearError, since both use the processor directly.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Threading.Tasks;
using System.Runtime.Serialization.Formatters;
using log4net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Commons;

namespace GarteTor
{
    public class ListenerContext : AppContext
    {
        private Form m_MainForm = null;
        private IMapiHelper m_MapiHelper = null;
        private IFormsUIProvider m_FormsProvider = null;
        private IRemoteOutlookService m_OutlookService = null;

        /// <summary>
        /// Set through SetErrorEventProcessor rather than the constructor. ClearError also needs it
        /// to be an ErrorEventProcessor.
        /// </summary>
        private EventProcessor m_ErrorEventProcessor = null;
        private ListenerRemoteService m_RemoteService = null;
        private IpcServerChannel m_IpcChannel = null;
        private ILog m_Logger = LogManager.GetLogger(typeof(ListenerContext));

        public ListenerContext(Form mainForm) : base("Listener")
        {
            m_MainForm = mainForm;
        }

        public void SetErrorEventProcessor(EventProcessor processor)
        {
            m_ErrorEventProcessor = processor;
        }

        public Form GetMainForm()
        {
            return m_MainForm;
        }

        public override IMapiHelper GetMapiHelper()
        {
            // The helper is chosen and initialized once, on the first call. Later changes in
            // availability are not picked up.
            if (m_MapiHelper == null)
            {
                // The mail client's address book through its helper where that is installed,
                // else the internal contact book.
                m_MapiHelper = new MapiHelper(this);
                if (!m_MapiHelper.IsAvailable())
                {
                    m_MapiHelper = new InternalContactsProvider(this);
                }
                // Initialize runs only on the helper that was kept, whether that is the
                // mail-client helper or the internal fallback.
                m_MapiHelper.Initialize();
            }
            return m_MapiHelper;
        }

        public override IFormsUIProvider GetFormsUIProvider()
        {
            if (m_FormsProvider == null)
            {
                m_FormsProvider = new FormsProvider(this);
            }
            return m_FormsProvider;
        }

        public override void NotifyError(string message,
            ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
        {
            // With no buttons passed, the default NoButtons is used.
            m_ErrorEventProcessor.Process(new ErrorEventProcessor.ErrorEventArgs
            {
                ErrorMessage = message,
                Buttons = buttons
            });
        }

        public override void ClearError(string message)
        {
            // Only ErrorEventProcessor exposes ClearError here, so the stored processor is cast to
            // that type.
            var processor = m_ErrorEventProcessor as ErrorEventProcessor;
            processor.ClearError(message);
        }

        public IRemoteOutlookService GetOutlookService()
        {
            try
            {
                // A cached proxy is reused only if a ping still succeeds. If the ping fails, the
                // proxy is dropped and a new one is built below.
                if (m_OutlookService != null)
                {
                    try
                    {
                        m_OutlookService.Ping();
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Warn("Check Outlook provider failed.", ex);
                        m_OutlookService = null;
                    }
                }

                if (m_OutlookService == null)
                {
                    // Activator.GetObject only creates a remoting proxy and does not contact the
                    // server, so this existence check is what decides whether to connect.
                    if (SystemUtils.RemoteServiceExists("dorvilor:9091"))
                    {
                        m_OutlookService = (IRemoteOutlookService)Activator.GetObject(
                            typeof(IRemoteOutlookService), "ipc://dorvilor:9091/OutlookFormsUIProvider");
                    }
                    else
                    {
                        m_Logger.Warn("dorvilor:9091 not found");
                    }
                }
                return m_OutlookService;
            }
            catch (Exception ex)
            {
                m_Logger.Warn("Getting Outlook provider failed.", ex);
                m_OutlookService = null;
            }
            // Reached only after an exception, so callers get null both when the port is missing
            // and when any step fails.
            return null;
        }

        public void StartRemoteService()
        {
            // Registration runs on a thread-pool task, so this method returns before the channel
            // exists. Failures are only logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    IDictionary ipcprops = new Hashtable();
                    ipcprops.Add("portName", "dorvilor:9092");
                    ipcprops.Add("exclusiveAddressUse", false);
                    // The Low filter level is set both in the channel properties and on the binary
                    // formatter. Deserialization over this channel is limited to basic types.
                    ipcprops.Add("typeFilterLevel", TypeFilterLevel.Low);
                    BinaryServerFormatterSinkProvider binaryProvider
                        = new BinaryServerFormatterSinkProvider();
                    binaryProvider.TypeFilterLevel = TypeFilterLevel.Low;
                    m_IpcChannel = new IpcServerChannel(ipcprops, binaryProvider);
                    ChannelServices.RegisterChannel(m_IpcChannel, false);

                    m_RemoteService = new ListenerRemoteService(this);
                    // Marshal publishes this single instance under the given URI, so every client
                    // shares the one service bound to this context.
                    RemotingServices.Marshal(m_RemoteService,
                        "ListenerRemoteService", typeof(IRemoteListenerService));
                    m_Logger.Info("Remote Forms UI Provider registered");
                }
                catch (Exception ex)
                {
                    m_Logger.Error("Creation ListenerRemoteService failed.", ex);
                    m_RemoteService = null;
                }
            });
        }

        public void StopRemoteService()
        {
            try
            {
                // The service object is disconnected before its channel is unregistered.
                if (m_RemoteService != null)
                {
                    RemotingServices.Disconnect(m_RemoteService);
                    m_RemoteService = null;
                }
                if (m_IpcChannel != null)
                {
                    ChannelServices.UnregisterChannel(m_IpcChannel);
                    m_IpcChannel = null;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Deletion ListenerRemoteService failed.", ex);
            }
            finally
            {
                // Both fields are cleared even if a step throws, so a later StartRemoteService
                // registers from scratch.
                m_RemoteService = null;
                m_IpcChannel = null;
            }
        }
    }
}
