using System;
using System.Collections.Generic;
using System.Linq;
using Commons;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ApiClient and the processors against the PBX stand-in.
    /// </summary>
    [Collection("Registry")]
    public class ApiTests
    {
        private readonly PbxFixture m_Pbx;

        public ApiTests(PbxFixture pbx)
        {
            m_Pbx = pbx;
        }

        [Fact]
        public void LoginAndLinesOfTheAccount()
        {
            var client = new ApiClient(m_Pbx.Url);
            Assert.Equal("k-demo-0001", client.Login("demo", "demo123"));
            var lines = client.GetPhoneDestinations("demo", "demo123", false);
            Assert.Equal(new[] { "SIP/101", "SIP/102" }, lines.Select(l => l.Name));
            Assert.Equal("101", lines[0].CallerInternalId);
            var smsLines = client.GetSmsLines("demo", "demo123");
            Assert.Equal("5555550199", smsLines.Single().Line);
        }

        [Fact]
        public void CredentialAndLineFaultsBecomeTheirErrors()
        {
            var client = new ApiClient(m_Pbx.Url);
            Assert.Throws<ServerAuthError>(() => client.Login("demo", "wrong"));
            Assert.Throws<ServerAuthError>(() => client.GetSmsLines("demo", "wrong"));
            // Empty credentials are an account configuration fault, not a failed login.
            Assert.Throws<AccountConfigurationError>(() => client.GetSmsLines("", ""));
            // 5555550000 is not the account's SMS line (5555550199 above), so the line is refused.
            Assert.Throws<SmsLineConfigurationError>(() => client.SendSms("demo", "demo123", "5555550000", "5555550100", "x"));
            // The fault text is cut at " at ".
            var error = Assert.Throws<ServerApiError>(() => client.AbortCall("demo", "demo123", "1", "1"));
            Assert.Equal("no such call", error.Message);
        }

        [Fact]
        public void PlacedCallIsActivePickedUpAndHungUp()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            var processor = new PhoneCallProcessor(context);
            PhoneCall placed = null;
            context.NewCallPlaced += (s, e) => placed = e.Call;
            var call = processor.PlaceCall(null, "(555) 555-0100");
            Assert.Same(call, placed);
            // The recent numbers keep only the digits of the dialled number.
            Assert.Equal("5555550100", context.GetLastNumbers()[0]);

            var active = processor.GetActiveCalls().Single(c => c.Id == call.Id);
            Assert.Equal(PhoneCall.EState.Ringing, active.State);
            Assert.Equal(EDirection.Outgoing, active.Direction);
            // A call placed through the API on the account's line counts as ours.
            Assert.True(active.IsSuspectedToBeOur(context.GetPhoneLine()));
            Assert.Equal("5555550100", active.PeerPhone);

            Assert.True(processor.PickUpCall(active));
            Assert.Equal(PhoneCall.EState.InProgress, processor.GetActiveCalls().Single(c => c.Id == call.Id).State);
            Assert.True(processor.AbortCall(active));
            Assert.DoesNotContain(processor.GetActiveCalls(), c => c.Id == call.Id);
        }

        [Fact]
        public void SmsSentIsReadBackAndDeleted()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            var processor = new SmsProcessor(context);
            // The window starts two whole seconds back, so the sent message is found even when the
            // server stamps it in an earlier second.
            double since = Math.Floor(DateTimeUtils.ToUnixTime(DateTime.Now)) - 2;
            // The markup characters check that the text survives escaping both ways.
            Assert.True(processor.SendSMS("5555550199", "555-555-0100", "Hello <there> & bye"));
            m_Pbx.Control("sms?line=5555550199&from=5555550100&text=Reply");
            var messages = processor.GetSMSMessages(since);
            var sent = messages.Single(m => m.Text == "Hello <there> & bye");
            Assert.Equal(EDirection.Outgoing, sent.Direction);
            Assert.Equal("5555550100", sent.PeerPhone);
            var received = messages.Single(m => m.Text == "Reply");
            Assert.Equal(EDirection.Incoming, received.Direction);
            Assert.True(processor.DeleteSMS(sent.Line, sent.Id));
            Assert.DoesNotContain(processor.GetSMSMessages(since), m => m.Id == sent.Id);
        }

        [Fact]
        public void ProcessorsReportMissingLinesAndBadAccounts()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            context.SetSmsLine(null);
            context.SetPhoneLine(null);
            Assert.Null(new SmsProcessor(context).GetSMSMessages(0));
            Assert.Null(new PhoneCallProcessor(context).PlaceCall(null, "5555550100"));
            context.SetPassword("wrong");
            Assert.Null(new PhoneCallProcessor(context).GetActiveCalls());
            // Each failing call returns null and leaves its message in Errors, in the order the
            // calls were made.
            Assert.Equal(new[] { "Please, configure the SMS line.", "Please, configure the Phone line.", "Authentication Failed." }, context.Errors);
        }

        [Fact]
        public void NewerVersionIsOfferedOnce()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            context.SetCommon("AppVersion", "1.0.0");
            var processor = new SoftwareUpdateProcessor(context);
            // A server version equal to AppVersion offers nothing.
            Assert.Null(processor.CheckForUpdates());
            m_Pbx.Control("version?product=OutlookPlugin&version=1.2.0");
            try
            {
                var info = processor.CheckForUpdates();
                Assert.Equal("1.2.0", info.Version);
                Assert.Equal("setup-1.0.0.exe", info.InstallerFileName);
                Assert.Equal(1048576, info.InstallerFileSize);
            }
            finally
            {
                m_Pbx.Control("version?product=OutlookPlugin&version=1.0.0");
            }
        }

        [Fact]
        public void NoServerIsANetworkingErrorAfterTheRetries()
        {
            // No server listens on this local port; Login gives up with NetworkingError only after
            // its retries.
            var client = new ApiClient("http://127.0.0.1:9/");
            Assert.Throws<NetworkingError>(() => client.Login("demo", "demo123"));
        }
    }
}
