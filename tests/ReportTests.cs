using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Commons;
using Ionic.Zip;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Error reports through the mail server that mailserver/start.sh runs on 127.0.0.1:587.
    /// </summary>
    [Collection("Registry")]
    public class ReportTests
    {
        /// <summary>
        /// Delivered mail lands here as one file per message. Tests search every file by subject,
        /// so older mail left in the folder does no harm.
        /// </summary>
        const string Mailbox = "/var/mail/dorvilor-reports/new";

        static TestContext reportContext(int port)
        {
            var context = new TestContext();
            // A fresh root per call keeps runs from sharing log files. The zip check expects
            // exactly the two logs written below.
            string root = Path.Combine(Path.GetTempPath(), "dorvilor-report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "log"));
            Directory.CreateDirectory(Path.Combine(root, "tmp"));
            File.WriteAllText(Path.Combine(root, "log", "DorvilorNotifications.log"), "listener log");
            File.WriteAllText(Path.Combine(root, "log", "MapiUtils.log"), "helper log");
            context.SetCommon("LogDir", Path.Combine(root, "log"));
            context.SetCommon("TmpDir", Path.Combine(root, "tmp"));
            context.SetCommon("ReportSmtpServer", "localhost");
            // The port is a parameter so the failure test can point the report at a port with no
            // listener.
            context.SetCommon("ReportSmtpPort", port);
            context.SetCommon("ReportUser", "reports");
            context.SetCommon("ReportPassword", "reports-secret");
            context.SetCommon("ReportFrom", "dorvilor@localhost");
            context.SetCommon("ReportTo", "reports@localhost");
            // A random user name makes the subject line unique, so the search finds this run's
            // mail and not an earlier one.
            context.SetGlobal("User", "tester" + Guid.NewGuid().ToString("N").Substring(0, 8));
            return context;
        }

        /// <summary>The exceptions that SendErrorReport logged; it must say sent exactly when there are none.</summary>
        static Exception[] sendReport(TestContext context)
        {
            bool sent;
            var log = new MemoryAppender();
            // The root appender captures the failure that SendErrorReport logs. Setting Configured
            // lets events through even when log4net was never configured.
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            hierarchy.Root.AddAppender(log);
            hierarchy.Configured = true;
            try
            {
                sent = ReportUtils.SendErrorReport(context);
            }
            finally
            {
                // Removed in finally so later tests do not keep feeding this appender.
                hierarchy.Root.RemoveAppender(log);
            }
            var logged = log.GetEvents().Where(e => e.RenderedMessage == "SendErrorReport failed").Select(e => e.ExceptionObject).ToArray();
            Assert.Equal(logged.Length == 0, sent);
            return logged;
        }

        [Fact]
        public void ReportArrivesWithTheZippedLogFolder()
        {
            var context = reportContext(587);
            Assert.Empty(sendReport(context));

            string subject = "Subject: Outlook Plug-in Error Log from " + context.GetUserName();
            string mail = null;
            // Polls the mailbox until a message with this subject appears. The lambda assigns mail
            // as a side effect.
            Assert.True(ListenerHarness.WaitUntil(() => (mail = Directory.GetFiles(Mailbox).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(subject))) != null));
            // Matches the zip part's header line, any further non-empty header lines, the blank
            // line, then the base64 body. Convert.FromBase64String skips the line breaks captured
            // with the body.
            var attachment = Regex.Match(mail, @"Content-Type: application/zip[^\n]*\n(?:[^\n]+\n)*\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.IgnoreCase);
            Assert.True(attachment.Success);
            using (var zip = ZipFile.Read(new MemoryStream(Convert.FromBase64String(attachment.Groups[1].Value))))
                Assert.Equal(new[] { "DorvilorNotifications.log", "MapiUtils.log" }, zip.EntryFileNames.OrderBy(n => n));
        }

        [Fact]
        public void FailureIsLoggedAndNotThrownWhenTheServerIsDown()
        {
            // Port 0 makes the OS pick a free port. Stopping the listener leaves nothing there, so
            // the SMTP connection fails.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The failure must be logged once, with its exception, and must not be thrown.
            Assert.NotNull(Assert.Single(sendReport(reportContext(port))));
        }
    }
}
