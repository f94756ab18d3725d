/*
 * Exposes a ListenerContext as a remotable service: each error and call method passes its
 * arguments straight to the context, and Ping does nothing, so a client can call it just to test
 * reachability.
 */
using System;
using System.Security.Permissions;
using log4net;
using Commons;

namespace GarteTor
{
    [SecurityPermission(SecurityAction.Demand)]
    public class ListenerRemoteService : MarshalByRefObject, IRemoteListenerService
    {
        private ListenerContext m_Context = null;
        private ILog m_Logger = LogManager.GetLogger(typeof(ListenerRemoteService));
    
        public ListenerRemoteService(ListenerContext context)
        {
            m_Context = context;
        }

        public void Ping()
        {
        }

        public void NotifyError(string message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
        {
            m_Context.NotifyError(message, buttons);
        }
        
        public void ClearError(string message)
        {
            m_Context.ClearError(message);
        }
        
        public void NotifyAboutNewPlacedCall(PhoneCall call)
        {
            m_Context.NotifyAboutNewPlacedCall(call);
        }
        
        /// <summary>
        /// Returning null gives this remoted object an unlimited lease, so remoting does not
        /// disconnect it while it sits idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
