/*
 * Wraps update details in a priority-1 notification with a named icon, shown in
 * SoftwareUpdateNotificationForm. The info is fixed at construction.
 */
using static GarteTor.EventNotifier;
using Commons;

namespace GarteTor
{
    public class SoftwareUpdateNotification : Notification
    {
        public SoftwareUpdateNotification(SoftwareUpdateInfo updateInfo)
        {
            PriorityLevel = 1;
            UpdateInfo = updateInfo;
            IconName = "SoftwareUpdateIcon";
            FormType = typeof (SoftwareUpdateNotificationForm);
        }

        public SoftwareUpdateInfo UpdateInfo { get; private set; }
    }
}
