using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Commons;
using GarteTor;
using OutlookAddin;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests
{
    /// <summary>
    /// The add-in through AddinModule as the host example joins it, with the stand-ins for
    /// Add-in Express and the mail client.
    /// </summary>
    [Collection("Registry")]
    public class AddinTests
    {
        private readonly PbxFixture m_Pbx;

        public AddinTests(PbxFixture pbx)
        {
            m_Pbx = pbx;
        }

        /// <summary>
        /// The contact has two numbers, business first and mobile second, so the menu test expects
        /// two buttons in each popup.
        /// </summary>
        private static Outlook.ContactItem addContact(Outlook.Application outlook)
        {
            var contact = (Outlook.ContactItem)outlook.CreateItem(Outlook.OlItemType.olContactItem);
            contact.FullName = "Jane Sample";
            contact.BusinessTelephoneNumber = "5555550171";
            contact.MobileTelephoneNumber = "5555550172";
            contact.Save();
            return contact;
        }

        [Fact]
        public void ContextMenuHasACallAndAnSmsItemPerPhone()
        {
            new TestContext(m_Pbx.Url);
            var outlook = new Outlook.Application();
            var addin = new AddinModule();
            addin.ConnectToHost(outlook, 15);
            // The contact is selected before the menu event is raised, since the assertions below
            // expect buttons for its numbers.
            outlook.ActiveExplorer().Selection.Items.Add(addContact(outlook));
            var container = addin.GetContainer();
            container.Components.OfType<ADXOutlookAppEvents>().Single().RaiseItemContextMenuDisplay(null, null);
            var popups = container.Components.OfType<ADXCommandBarPopup>().ToList();
            var calls = popups.Single(p => p.Caption == "Call").Controls.Cast<ADXCommandBarButton>().ToList();
            var sms = popups.Single(p => p.Caption == "Send SMS").Controls.Cast<ADXCommandBarButton>().ToList();
            Assert.Equal(new[] { "MakeCallTo_0", "MakeCallTo_1" }, calls.Select(b => b.Tag));
            Assert.Equal(new[] { "SendSmsTo_0", "SendSmsTo_1" }, sms.Select(b => b.Tag));
            // Index 1 is the mobile number: 5555550172 is shown as "1(555) 555-0172 (mobile)".
            Assert.Equal("1(555) 555-0172 (mobile)", calls[1].Caption);
            // Under Mono the selected contact cannot be read back (ReleaseComObject), so the click
            // ends in the add-in's catch: nothing is placed and nothing escapes.
            calls[1].PerformClick();
            sms[0].PerformClick();
        }

        [Fact]
        public void StartupRegistersTheServiceAndStartsTheListenerAndQuitUnregistersIt()
        {
            // Mono names every managed process mono-sgen: the listener is told by its command line.
            Func<Process[]> listeners = () => Process.GetProcesses().Where(p =>
            {
                // The cmdline file holds the process's arguments, so the executable's name is
                // found among them.
                try { return System.IO.File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("DorvilorNotifications.exe"); }
                catch (System.IO.IOException) { return false; } // ended during the search
            }).ToArray();
            var settings = new TestContext(m_Pbx.Url);
            settings.SetCommon("InstallDir", System.IO.Path.Combine(PbxFixture.RepoRoot, "GarteTor/bin/Debug/net48") + "/");
            var addin = new AddinModule();
            addin.ConnectToHost(new Outlook.Application(), 15);
            var container = addin.GetContainer();
            var events = container.Components.OfType<ADXOutlookAppEvents>().Single();
            events.RaiseStartup();
            try
            {
                // Each wait gives up after 15000 ms. The listener counts only once its process is
                // seen and its service answers.
                Assert.True(ListenerHarness.WaitUntil(() => SystemUtils.RemoteServiceExists("dorvilor:9091"), 15000));
                Assert.True(ListenerHarness.WaitUntil(() => listeners().Length > 0 && SystemUtils.RemoteServiceExists("dorvilor:9092"), 15000));

                // The button is found by its Tag. The dialog is closed through Invoke so that
                // Close runs on the form's own thread.
                container.Components.OfType<ADXCommandBarButton>().First(b => b.Tag == "MakeCallOrSendSMS").PerformClick();
                var dialog = ListenerHarness.WaitForForm(f => f is CallSmsForm);
                Assert.NotNull(dialog);
                dialog.Invoke((Action)dialog.Close);

                // After Quit only the 9091 service is checked. The listener process is killed in
                // the finally block.
                events.RaiseQuit();
                Assert.False(SystemUtils.RemoteServiceExists("dorvilor:9091"));
            }
            finally
            {
                // This runs even when an assertion fails, so no listener process outlives the
                // test.
                foreach (var listener in listeners())
                {
                    listener.Kill();
                    listener.WaitForExit();
                }
                // A killed listener leaves its IPC socket behind.
                System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dorvilor:9092"));
            }
        }

        [Fact]
        public void ErrorsAndPlacedCallsReachTheListenerOnlyWhileItRuns()
        {
            AddInContext context;
            // This test makes its own fixture instead of the shared one and disposes it at the
            // end, together with the harness.
            using (var pbx = new PbxFixture())
            {
                using (var listener = new ListenerHarness(pbx))
                {
                    var addin = new AddinModule();
                    addin.ConnectToHost(new Outlook.Application(), 15);
                    // m_Context is private, so it is read by reflection in order to call
                    // NotifyError directly.
                    context = (AddInContext)typeof(AddinModule).GetField("m_Context", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(addin);
                    context.NotifyError("Add-in error.", ErrorProcessor.Buttons.Report);
                    var error = (ErrorNotification)listener.WaitFor(n => n is ErrorNotification && ((ErrorNotification)n).ErrorMessage == "Add-in error.");
                    Assert.Equal(ErrorProcessor.Buttons.Report, error.Buttons);

                    new PhoneCallProcessor(context).PlaceCall(null, "5555550181");
                    listener.Poll<PhoneCallsListener>();
                    var call = ((PhoneCallNotification)listener.WaitFor(n => n is PhoneCallNotification)).Call;
                    Assert.True(call.IsOutlookCall);
                }
                // The listener is gone: the add-in drops what it would forward.
                context.NotifyError("Dropped error.");
                Assert.Null(context.GetListenerService());
            }
        }

    }
}
