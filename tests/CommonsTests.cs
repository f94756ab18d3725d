using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Commons;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests of one xUnit collection never run in parallel, which keeps them from racing on the
    /// shared registry settings.
    /// </summary>
    [Collection("Registry")]
    public class CommonsTests
    {
        [Fact]
        public void RecentNumbersAreTrimmedNewestFirstAndCappedAtTen()
        {
            var context = new TestContext();
            context.SetLastNumber("(555) 555-0100");
            context.SetLastNumber("555-0101");
            context.SetLastNumber("5555550100");
            // Numbers are kept as digits only; "(555) 555-0100" and "5555550100" are one entry,
            // moved to the front when set again.
            Assert.Equal(new[] { "5555550100", "5550101" }, context.GetLastNumbers());
            for (int i = 0; i < 12; i++)
                context.SetLastNumber("100" + i);
            // Twelve new numbers push the list past its cap, and the oldest fall off, leaving ten
            // with "10011" newest.
            Assert.Equal(10, context.GetLastNumbers().Count);
            Assert.Equal("10011", context.GetLastNumbers()[0]);
            // Removal also compares digits only, so "1-0011" removes "10011".
            context.RemoveLastNumber("1-0011");
            Assert.Equal("10010", context.GetLastNumbers()[0]);
        }

        [Fact]
        public void PhoneLineIsStoredAndClearedInTheRegistry()
        {
            var context = new TestContext();
            Assert.Null(context.GetPhoneLine());
            context.SetPhoneLine(new PhoneLine("SIP/101", "5555550100", "101"));
            var line = context.GetPhoneLine();
            Assert.Equal("SIP/101", line.Name);
            Assert.Equal("5555550100", line.CallerId);
            Assert.Equal("101", line.CallerInternalId);
            context.SetPhoneLine(null);
            Assert.Null(context.GetPhoneLine());
            context.SetPhoneLine(line);
            context.Reset();
            // A second Reset on settings already cleared must not throw.
            context.Reset();
            Assert.Null(context.GetPhoneLine());
        }

        [Fact]
        public void ErrorProcessorModesChooseMessageButtonsAndRetry()
        {
            var context = new TestContext();
            var processor = context.GetErrorProcessor();
            // Default mode: notified, and only a networking error asks for a retry.
            Assert.True(processor.ProcessError(new NetworkingError()));
            Assert.False(processor.ProcessError(new ServerAuthError()));
            Assert.Equal(new[] { "Networking Error.", "Authentication Failed." }, context.Errors);
            // The networking error gets Report; the authentication error points to the settings
            // instead.
            Assert.Equal(new[] { ErrorProcessor.Buttons.Report, ErrorProcessor.Buttons.Settings }, context.ErrorButtons.ToArray());
            // Operation mode names the operation and never retries.
            using (processor.EnterMode(ErrorProcessor.EMode.Operation, "Send SMS"))
            {
                Assert.False(processor.ProcessError(new SmsLineConfigurationError()));
                Assert.False(processor.ProcessError(new ServerApiError("no such line")));
                Assert.False(processor.ProcessError(new InvalidOperationException()));
            }
            Assert.Equal("Send SMS failed.\nPlease, configure the SMS line.", context.Errors[2]);
            Assert.Equal("Send SMS failed.\nno such line", context.Errors[3]);
            // An exception the processor does not know is reported as an internal application
            // error.
            Assert.Equal("Send SMS failed.\nInternal Application Error.", context.Errors[4]);
            // Form mode opens the settings or the error form instead of notifying.
            using (processor.EnterMode(ErrorProcessor.EMode.Form))
            {
                processor.ProcessError(new AccountConfigurationError());
                processor.ProcessError(new NetworkingError());
                processor.ProcessError(new InternalServerError("bad"));
            }
            // In Form mode the networking error's form offers ReportRetry, where the Default mode
            // notification offered Report.
            Assert.Equal(new[] { "Settings:Please, enter valid Login/Password information.", "Error:Networking Error.:ReportRetry", "Error:Internal Server Error.:Report" }, context.OpenedForms);
            // Back in Default mode, ClearError removes the notified networking error.
            processor.ClearError(typeof(NetworkingError));
            Assert.DoesNotContain("Networking Error.", context.Errors);
        }

        [Fact]
        public void PhonesAreTrimmedFormattedAndVersionsCompared()
        {
            // Only digits stay, the country code's 1 included.
            Assert.Equal("15555550100", "+1 (555) 555-0100".TrimPhone());
            Assert.Equal("1(555) 555-0100", StringUtils.FormatPhone("555.555.0100"));
            Assert.Equal("1(555) 555-0100", StringUtils.FormatPhone("15555550100"));
            // Input that is neither ten digits nor eleven starting with 1 comes back unchanged.
            Assert.Equal("+44 20 7946", StringUtils.FormatPhone("+44 20 7946"));
            // Parts compare as numbers, so 2 < 10; a missing part counts as zero, so 3.1 equals
            // 3.1.0, while 2.0.1 is above 2.0.
            Assert.True(StringUtils.CompareVersions("1.2", "1.10") < 0);
            Assert.True(StringUtils.CompareVersions("2.0.1", "2.0") > 0);
            Assert.Equal(0, StringUtils.CompareVersions("3.1", "3.1.0"));
        }

        [Fact]
        public void SmsContactAndCallSurviveTheXmlRoundTrip()
        {
            string file = Path.GetTempFileName();
            try
            {
                var contact = new Contact { EntryId = "c1", Name = "Jane Sample", Phones = { new Contact.Phone("(555) 555-0100", Contact.Phone.PhoneType.MOBILE) } };
                var sms = new SmsMessage { Id = "7", SenderPhone = "5555550100", ReceiverPhone = "5555550199", Text = "Hi & <bye>", Timestamp = 1400000000 };
                XmlUtils.SerializeList(new List<SmsMessage> { sms }, "items", file);
                var readSms = XmlUtils.DeserializeList<SmsMessage>(file)[0];
                Assert.Equal("Hi & <bye>", readSms.Text);
                Assert.Equal(EDirection.Incoming, readSms.Direction);
                // Read back, the message is incoming and its line is the receiver.
                Assert.Equal("5555550199", readSms.Line);
                // A contact element, as ResolveContactsInFile appends it, reaches ContactChanged
                // read in full, and the same contact read again raises nothing.
                var doc = new System.Xml.XmlDocument();
                var item = doc.CreateElement("item");
                sms.Serialize(item);
                item.AppendChild(doc.CreateElement("contact"));
                contact.Serialize((System.Xml.XmlElement)item.LastChild);
                var changes = new List<string>();
                readSms.ContactChanged += (sender, args) => changes.Add(readSms.Contact.EntryId);
                readSms.Deserialize(item);
                // The second read finds the same contact and so raises no ContactChanged.
                readSms.Deserialize(item);
                Assert.Equal(new[] { "c1" }, changes);

                XmlUtils.SerializeList(new List<Contact> { contact }, "Contacts", file);
                var readContact = XmlUtils.DeserializeList<Contact>(file)[0];
                Assert.Equal("c1", readContact.Id);
                Assert.Equal(Contact.Phone.PhoneType.MOBILE, readContact.Phones[0].Type);

                var call = new PhoneCall { CallId = "42", SType = "in", CallerIdExternal = "5555550100", Duration = "0:02:54", Answered = "1", JournalEntryId = "j1" };
                call.Complete();
                XmlUtils.SerializeList(new List<PhoneCall> { call }, "items", file);
                var readCall = XmlUtils.DeserializeList<PhoneCall>(file)[0];
                Assert.Equal("42", readCall.Id);
                Assert.Equal(EDirection.Incoming, readCall.Direction);
                // An answered call that completes ends as Aborted.
                Assert.Equal(PhoneCall.EState.Aborted, readCall.State);
                // "0:02:54" is 174 seconds, and 174 / 60 = 2.9 minutes.
                Assert.Equal(2.9, readCall.DurationMinutes);
                Assert.Equal("j1", readCall.JournalEntryId);
                // For an incoming call the peer is the external caller id.
                Assert.Equal("5555550100", readCall.PeerPhone);
                item = doc.CreateElement("item");
                call.Serialize(item);
                item.AppendChild(doc.CreateElement("contact"));
                contact.Serialize((System.Xml.XmlElement)item.LastChild);
                readCall.ContactChanged += (sender, args) => changes.Add(readCall.Contact.Name);
                readCall.Deserialize(item);
                readCall.Deserialize(item);
                // The call adds one entry, its contact's name, after the message's "c1".
                Assert.Equal(new[] { "c1", "Jane Sample" }, changes);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CallStateFollowsAnswerAndCompletion()
        {
            var call = new PhoneCall { CallId = "1", SType = "out", CalledNumber = "5555550100", Answered = "0" };
            int changes = 0;
            call.StateChanged += (s, e) => changes++;
            Assert.Equal(PhoneCall.EState.Ringing, call.State);
            call.Update(new PhoneCall { Answered = "1", Duration = "0:00:01" });
            Assert.Equal(PhoneCall.EState.InProgress, call.State);
            call.Complete();
            Assert.Equal(PhoneCall.EState.Aborted, call.State);
            var missed = new PhoneCall { CallId = "2", SType = "in", Answered = "0" };
            // An unanswered incoming call that completes is Missed.
            missed.Complete();
            Assert.Equal(PhoneCall.EState.Missed, missed.State);
            // Only the first call has a handler: Ringing to InProgress, then to Aborted.
            Assert.Equal(2, changes);
            // A call of type "api" on the line's internal id is suspected to be ours; an "out"
            // call with the same id is not.
            Assert.True(new PhoneCall { SType = "api", CallerIdInternal = "101" }.IsSuspectedToBeOur(new PhoneLine("SIP/101", "5555550100", "101")));
            Assert.False(new PhoneCall { SType = "out", CallerIdInternal = "101" }.IsSuspectedToBeOur(new PhoneLine("SIP/101", "5555550100", "101")));
        }

        [Fact]
        public void ErrorAndSmsFormsOpenWithTheirImages()
        {
            var context = new TestContext();
            using (var form = new ErrorForm(context, "Networking Error.", ErrorProcessor.Buttons.ReportRetry))
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
                Assert.NotNull(form.Icon);
            }
            var message = new SmsMessage { Id = "1", SenderPhone = "5555550100", ReceiverPhone = "5555550199", Text = "Hello", Timestamp = 1400000000 };
            using (var form = new SmsForm(context, message))
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
            }
        }
    }
}
