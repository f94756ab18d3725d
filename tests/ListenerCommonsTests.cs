using System;
using System.Threading;
using System.Windows.Forms;
using ListenerCommons;
using ListenerCommonsDemo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ListenerCommons as its example uses it.
    /// </summary>
    public class ListenerCommonsTests
    {
        private class CountingListener : ApiListener
        {
            public int Period;
            public int Polls;

            public CountingListener() : base(new DemoContext()) { }
            protected override int getListeningPeriod() { return Period; }
            /// <summary>
            /// Polls run apart from the test thread, so the count is raised with Interlocked.
            /// </summary>
            protected override void doListen() { Interlocked.Increment(ref Polls); }
        }

        [Fact]
        public void NotificationOpensAPopUpThatClosesOnRequest()
        {
            using (var form = new DemoForm())
            {
                form.Show();
                var notification = new DemoNotification("Hello");
                form.Notifier.AddNotification(notification);
                // Waits for the pop-up to finish fading in, not only to appear.
                pump(() => notification.Form != null && notification.Form.Visible && notification.Form.Opacity > 0.99);
                Assert.True(notification.Form.Visible);
                var popUp = notification.Form;
                ((DemoNotificationForm)popUp).CloseButton.PerformClick();
                pump(() => popUp.IsClosed);
                Assert.True(popUp.IsClosed);
            }
        }

        private class ShortNotification : DemoNotification
        {
            public ShortNotification() : base("Short") { AutoClosePeriod = 1; }
        }

        /// <summary>
        /// A pop-up closes itself after its notification's own period, and a notification still
        /// queued behind an opening pop-up can be closed before it is shown.
        /// </summary>
        [Fact]
        public void PopUpsCloseAfterTheirPeriodAndQueuedOnesCanBeClosed()
        {
            using (var form = new DemoForm())
            {
                form.Show();
                var shown = new ShortNotification();
                var queued = new DemoNotification("Queued");
                form.Notifier.AddNotification(shown);
                form.Notifier.AddNotification(queued);
                form.Notifier.CloseNotifications(n => n == queued);
                pump(() => shown.Form != null && shown.Form.IsClosed);
                Assert.True(shown.Form.IsClosed);
                // Closed while still queued, the notification never got a form.
                Assert.Null(queued.Form);
            }
        }

        [Fact]
        public void PeriodOfZeroOrLessStopsPolling()
        {
            var listener = new CountingListener { Period = 100 };
            listener.UpdateConfiguration();
            // 600 ms at a 100 ms period leaves room for several polls.
            Thread.Sleep(600);
            Assert.True(listener.Polls > 0);
            listener.Period = 0;
            listener.UpdateConfiguration();
            // The 200 ms let a poll already under way finish before the count is taken.
            Thread.Sleep(200);
            int polls = listener.Polls;
            Thread.Sleep(500);
            Assert.Equal(polls, listener.Polls);
        }

        private static void pump(Func<bool> done)
        {
            // At most 100 rounds of 50 ms, about five seconds.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }
}
