// Shows the use of ListenerCommons: a hidden main form whose resources hold MainIcon, an
// EventNotifier over it and its tray icon, and one notification shown and closed through a
// NotificationForm subclass. `mono ListenerCommonsDemo.exe` under X: the pop-up fades in at the
// bottom right, its Close button (clicked by the demo after three seconds) fades it out, and the
// program ends.
using System;
using System.Windows.Forms;
using ListenerCommons;

namespace ListenerCommonsDemo
{
    public class DemoForm : Form
    {
        public readonly NotifyIcon NotifyIcon = new NotifyIcon();
        public EventNotifier Notifier { get; private set; }

        public DemoForm()
        {
            ShowInTaskbar = false;
            Opacity = 0;
            Notifier = new EventNotifier(new DemoContext(), this, NotifyIcon);
            NotifyIcon.Visible = true;
        }

        [STAThread]
        static void Main()
        {
            var form = new DemoForm();
            var notification = new DemoNotification("Hello from ListenerCommons");
            form.Shown += (s, e) => form.Notifier.AddNotification(notification);
            var timer = new Timer { Interval = 3000 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Console.WriteLine("Pop-up shown: " + (notification.Form != null && notification.Form.Visible));
                ((DemoNotificationForm)notification.Form).CloseButton.PerformClick();
                var done = new Timer { Interval = 2000 };
                done.Tick += (s2, e2) => { Console.WriteLine("Pop-up closed: " + (notification.Form == null || notification.Form.IsClosed)); form.NotifyIcon.Dispose(); form.Close(); };
                done.Start();
            };
            timer.Start();
            Application.Run(form);
        }
    }
}
