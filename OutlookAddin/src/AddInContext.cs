/*
 * Supplies the Outlook add-in's application context. It holds the add-in module, builds a MAPI
 * helper from the add-in's Outlook application on first use, and exposes a forms UI provider only
 * after SetFormsService has been called. Error and placed-call notices go to a remote listener
 * service that GetListenerService reaches over IPC, pinging any cached proxy and reconnecting if
 * the ping throws. When no listener can be reached, these notices are dropped without error.
 */
using System;
using Commons;
using log4net;

namespace OutlookAddin
{
    internal class AddInContext : AppContext
    {
        /// <summary>
        /// Created on the first GetMapiHelper call and reused afterwards.
        /// </summary>
        private MapiHelper m_MapiHelper = null;
        private OutlookFormsService m_FormsService = null;
        private AddinModule m_AddIn = null;
        /// <summary>
        /// Cached remote proxy. It is reset to null whenever a ping or connect attempt throws, so
        /// the next call tries again.
        /// </summary>
        private IRemoteListenerService m_ListenerService = null;

        private ILog m_Logger = LogManager.GetLogger(typeof(AddInContext));

        public AddInContext(AddinModule addIn) : base("OutlookIntegration", null)
        {
            this.m_AddIn = addIn;
        }

        public AddinModule GetAddIn()
        {
            return this.m_AddIn;
        }

        public void SetFormsService(OutlookFormsService value)
        {
            m_FormsService = value;
        }

        public override void NotifyError(String message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
        {
            IRemoteListenerService listenerService = this.GetListenerService();
            if (listenerService != null)
            {
                listenerService.NotifyError(message, buttons);
            }
        }

        public override void ClearError(String message)
        {
            IRemoteListenerService listenerService = this.GetListenerService();

            if (listenerService != null)
            {
                listenerService.ClearError(message);
            }
        }

        public override void NotifyAboutNewPlacedCall(PhoneCall call)
        {
            // Base handling runs first, so it still happens when no listener is reachable.
            base.NotifyAboutNewPlacedCall(call);
            IRemoteListenerService listenerService = this.GetListenerService();
            if (listenerService != null)
            {
                listenerService.NotifyAboutNewPlacedCall(call);
            }
        }

        public override IFormsUIProvider GetFormsUIProvider()
        {
            // Returns null until SetFormsService has supplied a service.
            return m_FormsService != null ? m_FormsService.GetFormsUIProvider() : null;
        }

        public override IMapiHelper GetMapiHelper()
        {
            if (m_MapiHelper == null)
            {
                // Needs m_AddIn and its OutlookApp to be available at the first call.
                m_MapiHelper = new MapiHelper(m_AddIn.OutlookApp, this);
            }

            return m_MapiHelper;
        }

        public IRemoteListenerService GetListenerService()
        {
            try
            {
                if (m_ListenerService != null)
                {
                    try
                    {
                        // A throwing ping marks the proxy as dead; clearing the cache lets the
                        // block below request a fresh one.
                        m_ListenerService.Ping();
                    }
                    catch (Exception e)
                    {
                        this.m_Logger.Warn("Check Listener provider failed.", e);
                        m_ListenerService = null;
                    }
                }

                if (m_ListenerService == null)
                {
                    // A proxy is only created if the endpoint exists; otherwise null is returned
                    // and the next call checks again.
                    if (SystemUtils.RemoteServiceExists("dorvilor:9092"))
                    {
                        m_ListenerService = (IRemoteListenerService)Activator.GetObject(
                                                typeof(IRemoteOutlookService),
                                                "ipc://dorvilor:9092/ListenerRemoteService");
                    }
                    else
                    {
                        this.m_Logger.Warn("dorvilor:9092 not found");
                    }
                }

                return m_ListenerService;
            }
            catch (Exception e)
            {
                // Any failure yields null instead of an exception, so callers only need a null
                // check.
                this.m_Logger.Warn("Getting Listener provider failed.", e);
                m_ListenerService = null;
            }

            return null;
        }
    }
}
