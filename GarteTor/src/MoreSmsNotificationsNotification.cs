/*
 * Bundles a list of notifications into one SMS summary at priority level 2, shown in
 * MoreSmsNotificationsForm.
 */
using System.Collections.Generic;
using static GarteTor.EventNotifier;

namespace GarteTor
{
    public class MoreSmsNotificationsNotification : MoreNotificationsNotification
    {
        public MoreSmsNotificationsNotification(List<Notification> notifications)
            :base (notifications)
        {
            PriorityLevel = 2;
            FormType = typeof (MoreSmsNotificationsForm);
        }

        /// <summary>
        /// Before the summary is shown, only SMS notifications are closed. Others stay open.
        /// </summary>
        public override bool NeedToCloseBeforeShowMore(Notification notification)
        {
            return notification is SmsNotification;
        }
    }
}
