/*
 * Packages an error for display: the constructor fixes the priority, icon name and form type, and
 * keeps the message and buttons behind properties.
 */
using static GarteTor.EventNotifier;
using static Commons.ErrorProcessor;

namespace GarteTor
{
    public class ErrorNotification : Notification
    {
        private string errorMessage;
        private Buttons buttons;

        public ErrorNotification(string errorMessage, Buttons buttons)
        {
            // do NOT change this!
            PriorityLevel = 100;
            ErrorMessage = errorMessage;
            Buttons = buttons;
            IconName = "ErrorIcon";
            FormType = typeof(ErrorNotificationForm);
        }
        
        /// <summary>
        /// Private setters leave the constructor as the only place these values are assigned.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            private set { errorMessage = value; }
        }

        public Buttons Buttons
        {
            get { return buttons; }
            private set { buttons = value; }
        }
    }
}
