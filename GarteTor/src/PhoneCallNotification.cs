/*
 * Wraps a phone call as a priority-3 notification whose icon depends on call direction and which
 * is shown with the phone-call form and control types; only incoming calls return a sound path.
 */
using static GarteTor.EventNotifier;

namespace GarteTor
{
    class PhoneCallNotification : Notification
    {
        public PhoneCallNotification(Commons.PhoneCall call)
        {
            PriorityLevel = 3;
            Call = call;

            IconName = call.Direction == Commons.EDirection.Incoming ? "IncomingCallIcon" : "OutgoingCallIcon";

            FormType = typeof(PhoneCallNotificationForm);
            ControlType = typeof(PhoneCallNotificationControl);
        }

        public Commons.PhoneCall Call { get; private set; }

        public override string GetSoundFilePath(ListenerContext context)
        {
            return Call.Direction == Commons.EDirection.Incoming ? context.GetNewCallSoundFilePath() : null;
        }
    }
}
