/*
 * A notification for one SMS message. It tells the notifier which form, control, icon and overflow
 * notification type to use, with priority level 2 and the configured new-SMS sound.
 */
using Commons;

namespace GarteTor
{
  class SmsNotification : EventNotifier.Notification
  {
    private SmsMessage m_Message;

    public SmsNotification(SmsMessage message)
    {
      PriorityLevel = 2;
      Message = message;
      IconName = "SmsIcon";
      FormType = typeof(SmsNotificationForm);
      MoreNotificationsNotificationType = typeof(MoreSmsNotificationsNotification);
      ControlType = typeof(SmsNotificationControl);
    }

    public SmsMessage Message { get { return m_Message; } private set { m_Message = value; } }

    public override string GetSoundFilePath(ListenerContext context)
    {
      return context.GetNewSmsSoundFilePath();
    }
 }
}
