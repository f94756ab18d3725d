using System;
using System.Collections.Generic;
using System.Linq;
using Commons;

namespace GarteTor
{
    internal class SmsEventProcessor : ApiListenerEventProcessor
    {
        /// <summary>
        /// Keyed by message Serial. SortedList keeps the keys ascending, so First() is the lowest
        /// Serial.
        /// </summary>
        private SortedList<int, SmsNotification> m_ActiveNotifications = new SortedList<int, SmsNotification>();

        public SmsEventProcessor(ListenerContext context, Type listenerType, EventNotifier notifier)
            : base(context, listenerType, notifier)
        {
            m_Logger = log4net.LogManager.GetLogger(typeof(SmsEventProcessor));
            Context.AccountChanged += onAccountChanged;
        }

        public override void Process(EventArgs eventArgs)
        {
            // When SMS notifications are off, the whole batch is dropped and active notifications
            // are not pruned.
            if (Context.GetNotifyOnSmsMessages())
            {
                lock (this)
                {
                    SmsListener.NewSmsEventArgs args = (SmsListener.NewSmsEventArgs)eventArgs;
                    // Only the 200 newest messages by date are kept.
                    List<SmsMessage> newMessages = args.Messages
                                                       .OrderByDescending((msg) => msg.Date)
                                                       .Take(200)
                                                       .ToList<SmsMessage>();

                    KeyValuePair<int, SmsNotification> processedNotification;
                    // The default KeyValuePair has a null Value, which ends the loop once no
                    // processed notification remains.
                    while ((processedNotification = m_ActiveNotifications.FirstOrDefault((p) => p.Value.IsProcessed)).Value != null)
                    {
                        processedNotification.Value.Message.ContactChanged -= onMessageContactChanged;
                        m_ActiveNotifications.Remove(processedNotification.Key);
                    }

                    // Evicts the lowest Serials until active plus new is at most 200. Example: 190
                    // active and 30 new removes 20.
                    while (m_ActiveNotifications.Count > 0 && m_ActiveNotifications.Count + newMessages.Count > 200)
                    {
                        var first = m_ActiveNotifications.First();

                        first.Value.Message.ContactChanged -= onMessageContactChanged;

                        m_ActiveNotifications.Remove(first.Key);
                    }

                    List<EventNotifier.Notification> notifications = new List<EventNotifier.Notification>();
                    foreach (var msg in newMessages)
                    {
                        msg.ContactChanged += onMessageContactChanged;

                        SmsNotification notif = new SmsNotification(msg);
                        notifications.Add(notif);
                        // Add throws if the Serial is already present, which aborts the batch
                        // before anything is shown.
                        m_ActiveNotifications.Add(msg.Serial, notif);
                    }
                    Notifier.AddNotifications(notifications);
                }
            }
        }

        private void onAccountChanged(object sender, EventArgs e)
        {
            lock (this)
            {
                // The "as" cast turns non-SMS notifications into null, and ContainsValue(null) is
                // false because no null values are stored.
                Notifier.CloseNotifications((n) => m_ActiveNotifications.ContainsValue(n as SmsNotification));
                foreach (var sms in m_ActiveNotifications.Values)
                {
                    sms.Message.ContactChanged -= onMessageContactChanged;
                }
                m_ActiveNotifications.Clear();
            }
        }

        private void onMessageContactChanged(object sender, EventArgs e)
        {
            lock(this)
            {
                SmsMessage activeMsg = (SmsMessage)sender;
                foreach (var notif in m_ActiveNotifications.Values)
                {
                    // Copies the new contact to other active messages from the same sender.
                    if (!object.ReferenceEquals(notif.Message, activeMsg) 
                        && (notif.Message.SenderPhone == activeMsg.SenderPhone))
                    {
                        // Unsubscribing during the assignment stops the copied contact from
                        // raising this handler again.
                        notif.Message.ContactChanged -= onMessageContactChanged;
                        notif.Message.Contact = activeMsg.Contact;
                        notif.Message.ContactChanged += onMessageContactChanged;
                    }
                }
            }
        }
    }
}
