/*
 * Base for event handlers: it keeps the context and notifier passed at construction, and its
 * Process does nothing unless a subclass overrides it.
 */
using System;

namespace GarteTor
{
    public class EventProcessor
    {
        public ListenerContext Context { get; private set; }
        public EventNotifier Notifier { get; private set; }

        /// <summary>
        /// Null here; subclasses such as SoftwareUpdateEventProcessor assign their own logger.
        /// </summary>
        protected log4net.ILog m_Logger = null;
     
        public EventProcessor(ListenerContext context, EventNotifier notifier)
        {
            Context = context;
            Notifier = notifier;
        }
        
        public virtual void Process(EventArgs eventArgs)
        {
        }
    }
}
