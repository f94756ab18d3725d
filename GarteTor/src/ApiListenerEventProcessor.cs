/*
 * Adds a listener Type to the base event processor; it is set once at construction and cannot be
 * changed from outside.
 */
using System;

namespace GarteTor
{
    public class ApiListenerEventProcessor : EventProcessor
    {
        public Type ListenerType { get; private set; }

        public ApiListenerEventProcessor(ListenerContext context, Type listenerType, EventNotifier notifier) : base(context, notifier)
        {
            ListenerType = listenerType;    
        }
    }
}
