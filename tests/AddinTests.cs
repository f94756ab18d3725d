using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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

        private static bool waitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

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
        public void StartupServesFormsAndStartsTheListenerAndQuitUnregisters()
        {
            var settings = new TestContext(m_Pbx.Url);
            settings.SetCommon("InstallDir", PbxFixture.RepoRoot + "/004_GarteTor/bin/Debug/net48/");
            var outlook = new Outlook.Application();
            var addin = new AddinModule();
            addin.ConnectToHost(outlook, 15);
            IContainer container = addin.GetContainer();
            var events = container.Components.OfType<ADXOutlookAppEvents>().Single();
            events.RaiseStartup();
            try
            {
                Assert.True(waitUntil(() => SystemUtils.RemoteServiceExists("dorvilor:9091")));
                Assert.True(waitUntil(() => Process.GetProcesses().Any(p => p.ProcessName.Contains("DorvilorNotifications"))));
                Assert.True(waitUntil(() => addin.GetContext().GetFormsUIProvider() != null));

                container.Components.OfType<ADXCommandBarButton>().First(b => b.Tag == "MakeCallOrSendSMS").PerformClick();
                Assert.True(waitUntil(() => Application.OpenForms.OfType<CallSmsForm>().Any()));
                var dialog = Application.OpenForms.OfType<CallSmsForm>().Single();
                dialog.Invoke((Action)dialog.Close);
                Assert.True(waitUntil(() => !Application.OpenForms.OfType<CallSmsForm>().Any()));

                container.Components.OfType<ADXRibbonButton>().First().PerformClick();
                Assert.True(waitUntil(() => Application.OpenForms.OfType<CallSmsForm>().Any()));
                dialog = Application.OpenForms.OfType<CallSmsForm>().Single();
                dialog.Invoke((Action)dialog.Close);
            }
            finally
            {
                events.RaiseQuit();
                foreach (var listener in Process.GetProcesses().Where(p => p.ProcessName.Contains("DorvilorNotifications")))
                    listener.Kill();
            }
            Assert.False(SystemUtils.RemoteServiceExists("dorvilor:9091"));
        }

        [Fact]
        public void ContextMenuHasACallAndAnSmsItemPerPhone()
        {
            new TestContext(m_Pbx.Url);
            var outlook = new Outlook.Application();
            var addin = new AddinModule();
            addin.ConnectToHost(outlook, 15);
            outlook.ActiveExplorer().Selection.Items.Add(addContact(outlook));
            var container = addin.GetContainer();
            container.Components.OfType<ADXOutlookAppEvents>().Single().RaiseItemContextMenuDisplay(null, null);
            var popups = container.Components.OfType<ADXCommandBarPopup>().ToList();
            var calls = popups.Single(p => p.Caption == "Call").Controls.Cast<ADXCommandBarButton>().ToList();
            var sms = popups.Single(p => p.Caption == "Send SMS").Controls.Cast<ADXCommandBarButton>().ToList();
            Assert.Equal(new[] { "MakeCallTo_0", "MakeCallTo_1" }, calls.Select(b => b.Tag));
            Assert.Equal(new[] { "SendSmsTo_0", "SendSmsTo_1" }, sms.Select(b => b.Tag));
            Assert.Equal("1(555) 555-0172 (mobile)", calls[1].Caption);
            // Under Mono the selected contact cannot be read back (ReleaseComObject), so the click
            // ends in the add-in's catch: nothing is placed and nothing escapes.
            calls[1].PerformClick();
            sms[0].PerformClick();
        }

        [Fact]
        public void ErrorsAndPlacedCallsReachTheListenerOnlyWhenItRuns()
        {
            var addin = new AddinModule();
            new TestContext(m_Pbx.Url);
            var context = (AddInContext)addin.GetContext();
            context.NotifyError("Dropped error.", ErrorProcessor.Buttons.Report);

            using (var listener = new ListenerHarness(m_Pbx))
            {
                Assert.True(waitUntil(() => SystemUtils.RemoteServiceExists("dorvilor:9092")));
                PhoneCall announced = null;
                listener.Context.NewCallPlaced += (s, e) => announced = e.Call;

                context.NotifyError("Call failed.\nNetworking Error.", ErrorProcessor.Buttons.Report);
                context.NotifyAboutNewPlacedCall(new PhoneCall { CallId = "77", CalledNumber = "5555550173" });

                var error = (ErrorNotification)listener.WaitFor(n => n is ErrorNotification);
                Assert.Equal("Call failed.\nNetworking Error.", error.ErrorMessage);
                Assert.Equal("77", announced.CallId);
                Assert.Null(listener.Notifier.FindNotification(n => n is ErrorNotification && ((ErrorNotification)n).ErrorMessage == "Dropped error."));
            }
        }
    }
}
