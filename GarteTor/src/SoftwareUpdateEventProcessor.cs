/*
 * Turns software-update events into user notifications, but only while the context has update
 * notifications enabled, and only once for each version it treats as newer.
 */
using System;
using Commons;

namespace GarteTor
{
    public class SoftwareUpdateEventProcessor : ApiListenerEventProcessor
    {
        private string m_LastNotifiedUpdateVersion = null;
        
        public SoftwareUpdateEventProcessor(ListenerContext context, Type listenerType, EventNotifier notifier) : base(context, listenerType, notifier)
        {
            m_Logger =log4net.LogManager.GetLogger(typeof(SoftwareUpdateEventProcessor));
        }
        
        public override void Process(EventArgs eventArgs)
        {
            if(Context.GetNotifyOnSoftwareUpdates())
            {
                // The cast throws if Process receives any other kind of event args.
                SoftwareUpdatesListener.SoftwareUpdatesAvailableEventArgs e = (SoftwareUpdatesListener.SoftwareUpdatesAvailableEventArgs)eventArgs;

                // The field starts null, so the first event, for example version 2.0, always
                // notifies; a later 2.0 is skipped, and a later version notifies only if
                // CompareVersions returns a negative value.
                if(String.IsNullOrWhiteSpace(m_LastNotifiedUpdateVersion) || StringUtils.CompareVersions(m_LastNotifiedUpdateVersion, e.UpdateInfo.Version) < 0)
                {
                    // Recorded before the notification is added, so a repeat event for the same
                    // version is skipped.
                    m_LastNotifiedUpdateVersion = e.UpdateInfo.Version;             
                    Notifier.AddNotification(new SoftwareUpdateNotification(e.UpdateInfo));
                }
            }
        }        
    }
}
