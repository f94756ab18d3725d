using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Commons;
using GarteTor;

namespace Tests
{
    /// <summary>
    /// The listener as Program starts it: a ListenerForm (context, notifier, processors,
    /// listeners, IPC service) on a UI thread of its own, over settings for the PBX stand-in's demo
    /// account and an app folder of its own, with or without the MapiUtils stand-in. The
    /// listeners do not poll on their own (periods 0): the tests poll them with Invoke.
    /// </summary>
    public class ListenerHarness : IDisposable
    {
        public readonly TestContext Settings;
        public readonly string AppFolder, DataFolder;
        public ListenerForm Form;
        public ListenerContext Context;
        public EventNotifier Notifier;
        private readonly Thread m_UiThread;

        public ListenerHarness(PbxFixture pbx, bool withMapiUtils = false)
        {
            string root = Path.Combine(Path.GetTempPath(), "dorvilor-test-" + Guid.NewGuid().ToString("N"));
            AppFolder = Path.Combine(root, "app") + "/";
            DataFolder = Path.Combine(root, "data");
            Directory.CreateDirectory(AppFolder);
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(Path.Combine(root, "tmp"));
            if (withMapiUtils)
            {
                foreach (var file in Directory.GetFiles(Path.Combine(PbxFixture.RepoRoot, "stubs/MapiUtils/bin/Debug/net48")))
                    File.Copy(file, AppFolder + Path.GetFileName(file));
            }
            Settings = TestContext.DemoAccount(pbx.Url);
            foreach (var name in new[] { "InstallDir", "DataDir", "TmpDir", "LogDir" })
                Settings.SetCommon(name, name == "InstallDir" ? AppFolder : Path.Combine(root, name == "DataDir" ? "data" : "tmp"));
            foreach (var name in new[] { "IncomingCalls", "OutlookOutgoingCalls", "PhoneOutgoingCalls", "SmsMessages", "SoftwareUpdates", "Errors" })
                Settings.SetCommon("NotifyOn" + name, 1);
            Settings.SetCommon("AppVersion", "1.0.0");
            Settings.SetLastSmsTimestamp(Math.Floor(DateTimeUtils.ToUnixTime(DateTime.Now)) - 1);
            foreach (var name in new[] { "CheckNewCallsPeriodSecs", "CheckNewSmsPeriodSecs", "CheckSoftwareUpdatesPeriodSecs" })
                Settings.SetCommon(name, 0);

            var ready = new ManualResetEvent(false);
            m_UiThread = new Thread(() =>
            {
                Form = new ListenerForm(false);
                var handle = Form.Handle;
                Context = field<ListenerContext>("m_Context");
                Notifier = field<EventNotifier>("m_Notifier");
                ready.Set();
                Application.Run(Form);
            });
            m_UiThread.SetApartmentState(ApartmentState.STA);
            m_UiThread.IsBackground = true;
            m_UiThread.Start();
            ready.WaitOne();
        }

        public T Listener<T>() where T : ApiListener
        {
            return (T)field<List<ApiListener>>("m_Listeners").Find(l => l is T);
        }

        /// <summary>
        /// One poll of the listener of that type, on a pool thread as its timer would make it.
        /// </summary>
        public void Poll<T>() where T : ApiListener
        {
            System.Threading.Tasks.Task.Run(() => Listener<T>().Invoke()).Wait();
        }

        /// <summary>
        /// Whether the condition came true within the time, checked every 50 ms.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            for (int waited = 0; waited < timeoutMs; waited += 50, Thread.Sleep(50))
            {
                if (condition())
                    return true;
            }
            return condition();
        }

        /// <summary>
        /// The first notification of the notifier that matches, waited for up to ten seconds.
        /// </summary>
        public EventNotifier.Notification WaitFor(Predicate<EventNotifier.Notification> match, int timeoutMs = 10000)
        {
            EventNotifier.Notification found = null;
            WaitUntil(() => (found = Notifier.FindNotification(match)) != null, timeoutMs);
            return found;
        }

        /// <summary>
        /// Every active notification of the notifier that matches.
        /// </summary>
        public List<EventNotifier.Notification> All(Predicate<EventNotifier.Notification> match)
        {
            var list = (List<EventNotifier.Notification>)typeof(EventNotifier).GetField("m_Notifications", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Notifier);
            lock (list)
                return list.FindAll(match);
        }

        /// <summary>
        /// The first open form that matches, waited for up to ten seconds.
        /// </summary>
        public static Form WaitForForm(Func<Form, bool> match)
        {
            Form found = null;
            WaitUntil(() =>
            {
                try
                {
                    found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.IsDisposed && match(f));
                }
                catch (InvalidOperationException)
                {
                    // Another thread opened or closed a form meanwhile.
                }
                return found != null;
            });
            return found;
        }

        /// <summary>
        /// The control of that name anywhere within the parent.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Closes the message box that the code shows, as its user would.
        /// </summary>
        public static void CloseMessageBox(DialogResult answer = DialogResult.OK)
        {
            var box = WaitForForm(f => f.GetType().Name == "MessageBoxForm");
            Xunit.Assert.NotNull(box);
            box.Invoke((Action)(() => box.DialogResult = answer));
            WaitUntil(() => box.IsDisposed || !box.Visible, 5000);
        }

        private T field<T>(string name)
        {
            return (T)typeof(ListenerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Dispose()
        {
            Form.Invoke((Action)Form.Close);
            m_UiThread.Join(2000);
        }
    }
}
