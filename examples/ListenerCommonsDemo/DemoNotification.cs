using System;
using System.Windows.Forms;
using ListenerCommons;

namespace ListenerCommonsDemo
{
    /// <summary>
    /// Minimal context for the demo. It has no MAPI helper or forms provider, and errors go to the
    /// console.
    /// </summary>
    public class DemoContext : Commons.AppContext
    {
        public DemoContext() : base("ListenerCommonsDemo") { }
        public override Commons.IMapiHelper GetMapiHelper() { return null; }
        public override Commons.IFormsUIProvider GetFormsUIProvider() { return null; }
        public override void NotifyError(string message, Commons.ErrorProcessor.Buttons buttons = Commons.ErrorProcessor.Buttons.NoButtons) { Console.WriteLine(message); }
        public override void ClearError(string message) { }
    }

    public class DemoNotification : EventNotifier.Notification
    {
        public DemoNotification(string text)
        {
            Text = text;
            IconName = "MainIcon";
            // FormType names the form class for this notification. DemoNotificationForm takes
            // (AppContext, Notification) to match.
            FormType = typeof(DemoNotificationForm);
        }

        public string Text { get; private set; }
    }

    public class DemoNotificationForm : NotificationForm
    {
        public readonly Button CloseButton = new Button { Text = "Close", Left = 200, Top = 220 };

        public DemoNotificationForm(Commons.AppContext context, EventNotifier.Notification notification)
            : base(context, notification)
        {
            // The cast assumes this form is only given a DemoNotification; any other type throws
            // here.
            Controls.Add(new Label { Text = ((DemoNotification)notification).Text, Left = 10, Top = 10, Width = 260 });
            Controls.Add(CloseButton);
            // Processed, as the listener's pop-ups mark theirs, so the notifier drops it and stops blinking.
            CloseButton.Click += (s, e) => { Notification.IsProcessed = true; doClose(FormResult.Closed); };
        }
    }

}
