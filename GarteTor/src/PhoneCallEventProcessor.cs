using System;
using System.Collections.Generic;
using Commons;

namespace GarteTor
{
    public class PhoneCallEventProcessor : ApiListenerEventProcessor
    {
        private List<PhoneCallNotification> m_ActiveNotifications = new List<PhoneCallNotification>();
        public PhoneCallEventProcessor(ListenerContext context, Type listenerType, EventNotifier notifier)
            : base(context, listenerType, notifier)
        {
            m_Logger = log4net.LogManager.GetLogger(typeof(PhoneCallEventProcessor));
            Context.AccountChanged += onAccountChanged;
        }

        public override void Process(EventArgs eventArgs)
        {
            lock (this)
            {
                PhoneCallsListener.PhoneCallsListenerEventArgs args = (PhoneCallsListener.PhoneCallsListenerEventArgs)eventArgs;
                // Handlers are detached before removal so that processed calls no longer reach
                // this processor.
                m_ActiveNotifications.FindAll((n) => n.IsProcessed).ForEach((n) => n.Call.ContactChanged -= onCallContactChanged);

                m_ActiveNotifications.RemoveAll((n) => n.IsProcessed);

                // A null call list only prunes processed notifications, and the notifier is called
                // only when there is something to add.
                if (args.Calls != null)
                {
                    List<EventNotifier.Notification> notifications = new List<EventNotifier.Notification>();
                    foreach (var call in args.Calls)
                    {
                        if (needToNotify(call))
                        {
                            call.ContactChanged += onCallContactChanged;
                            PhoneCallNotification notif = new PhoneCallNotification(call);
                            notifications.Add(notif);
                            m_ActiveNotifications.Add(notif);
                        }
                    }
                    if (notifications.Count > 0)
                    {
                        Notifier.AddNotifications(notifications);
                    }
                }
            }
        }

        private void onAccountChanged(object sender, EventArgs e)
        {
            lock (this)
            {
                // Closes only the notifications owned by this processor; any other type becomes
                // null and is not found.
                Notifier.CloseNotifications((n) => m_ActiveNotifications.Contains(n as PhoneCallNotification));
                foreach (var call in m_ActiveNotifications)
                {
                    call.Call.ContactChanged -= onCallContactChanged;
                }
                m_ActiveNotifications.Clear();
            }
        }

        private bool needToNotify(PhoneCall call)
        {
            // Any direction other than Incoming counts as outgoing, split by whether the call came
            // from Outlook.
            if (call.Direction == EDirection.Incoming)
            {
                return Context.GetNotifyOnIncomingCalls();
            }
            else
            {
                return call.IsOutlookCall
                    ? Context.GetNotifyOnOutlookOutgoingCalls()
                    : Context.GetNotifyOnPhoneOutgoingCalls();
            }
        }

        private void onCallContactChanged(object sender, EventArgs e)
        {
            lock(this)
            {
                PhoneCall activeCall = (PhoneCall)sender;
                foreach (var notif in m_ActiveNotifications)
                {
                    if (!object.ReferenceEquals(notif.Call, activeCall) 
                        && (notif.Call.PeerPhone == activeCall.PeerPhone))
                    {
                        // The handler is detached while the contact is copied so the assignment
                        // does not call back into this handler.
                        notif.Call.ContactChanged -= onCallContactChanged;
                        notif.Call.Contact = activeCall.Contact;
                        notif.Call.ContactChanged += onCallContactChanged;
                    }
                }
            }
        }
    }
}
