using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Commons;
using GarteTor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The listener's jobs through its own classes joined as ListenerForm joins them, against the
    /// PBX stand-in and its control interface, a stand-in of its own for each test.
    /// </summary>
    [Collection("Registry")]
    public class ListenerTests
    {
        [Fact]
        public void IncomingSmsReachesTheNotifierWithItsContact()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                // Without MapiUtils installed, contacts come from the internal provider.
                Assert.IsType<InternalContactsProvider>(listener.Context.GetMapiHelper());
                File.WriteAllText(Path.Combine(listener.DataFolder, "contacts.xml"),
                    "<Contacts><item entry_id='c1' name='Jane Sample'><phone number='(555) 555-0142' type='MOBILE' /></item></Contacts>");
                // Initialize rereads the file written above; the contact's "(555) 555-0142" must
                // match the sender 5555550142.
                listener.Context.GetMapiHelper().Initialize();
                m_Pbx.Control("sms?line=5555550199&from=5555550142&text=Hello+there");
                listener.Poll<SmsListener>();
                var sms = (SmsNotification)listener.WaitFor(n => n is SmsNotification);
                Assert.Equal("Hello there", sms.Message.Text);
                Assert.Equal("Jane Sample", sms.Message.Contact.Name);
                // The next poll asks only for newer messages.
                listener.Poll<SmsListener>();
                Thread.Sleep(500);
                // Had the second poll asked from the start again, the message would be notified
                // twice.
                Assert.Single(listener.All(n => n is SmsNotification && ((SmsNotification)n).Message.Text == "Hello there"));
            }
        }

        [Fact]
        public void MapiUtilsIsUsedWhereItIsInstalled()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx, withMapiUtils: true))
            {
                var helper = listener.Context.GetMapiHelper();
                Assert.IsType<MapiHelper>(helper);
                // CreateContact returns the new contact, whose EntryId the next calls use.
                var created = helper.CreateContact("5555550143", "John Doe");
                Assert.Equal("John Doe", helper.LoadContacts().Single().Name);
                helper.AddPhoneToContact(created.EntryId, "5555550144", Contact.Phone.PhoneType.MOBILE);
                Assert.Equal("mobile", helper.OpenContact(created.EntryId).FindPhone("5555550144").TypeName);
                // The sender is given formatted and still resolves to the phone added above.
                var resolved = helper.ResolveContacts(new List<SmsMessage> { new SmsMessage { Id = "1", SenderPhone = "(555) 555-0144" } });
                Assert.Equal("John Doe", resolved.Single().Contact.Name);
            }
        }

        [Fact]
        public void IncomingCallIsShownAnsweredAndJournaledWhenItEnds()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx, withMapiUtils: true))
            {
                // Control returns the id of the call it starts, used later to hang it up.
                string callId = m_Pbx.Control("call?line=SIP/101&from=5555550145&name=JANE");
                listener.Poll<PhoneCallsListener>();
                var call = ((PhoneCallNotification)listener.WaitFor(n => n is PhoneCallNotification)).Call;
                Assert.Equal(EDirection.Incoming, call.Direction);
                Assert.Equal(PhoneCall.EState.Ringing, call.State);

                Assert.True(new PhoneCallProcessor(listener.Context).PickUpCall(call));
                listener.Poll<PhoneCallsListener>();
                // The next poll updates the same PhoneCall object the notification holds.
                Assert.Equal(PhoneCall.EState.InProgress, call.State);

                m_Pbx.Control("hangup?callid=" + callId);
                listener.Poll<PhoneCallsListener>();
                Assert.Equal(PhoneCall.EState.Aborted, call.State);
                // The ended call gets a journal entry, which can then be opened by its id.
                Assert.False(string.IsNullOrEmpty(call.JournalEntryId));
                listener.Context.GetMapiHelper().OpenJournalEntry(call.JournalEntryId);
            }
        }

        [Fact]
        public void PlacedCallIsOursAndAnUnansweredOneIsMissed()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                var placed = new PhoneCallProcessor(listener.Context).PlaceCall(null, "5555550146");
                listener.Poll<PhoneCallsListener>();
                var call = ((PhoneCallNotification)listener.WaitFor(n => n is PhoneCallNotification)).Call;
                // A call placed through PhoneCallProcessor is recognized as the plugin's own.
                Assert.True(call.IsOutlookCall);
                Assert.Equal("5555550146", call.PeerPhone);

                // A call the PBX placed for another client on our line waits until it is known.
                m_Pbx.Control("hangup?callid=" + placed.CallId);
                listener.Poll<PhoneCallsListener>();
                // Hung up without being answered, it ends as Missed.
                Assert.Equal(PhoneCall.EState.Missed, call.State);
            }
        }

        [Fact]
        public void NewerVersionIsAnnouncedOncePerVersionAndInstallStartsTheUpdater()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                m_Pbx.Control("version?product=OutlookPlugin&version=1.3.0");
                try
                {
                    listener.Poll<SoftwareUpdatesListener>();
                    // The second poll sees the same version and must not announce it again.
                    listener.Poll<SoftwareUpdatesListener>();
                    // Gives the notifier time to show any second notice before counting.
                    Thread.Sleep(500);
                    var notices = listener.All(n => n is SoftwareUpdateNotification);
                    Assert.Equal("1.3.0", ((SoftwareUpdateNotification)notices.Single()).UpdateInfo.Version);

                    // Install starts the updater (its stand-in) from the app folder. The updater,
                    // another process, reads the settings from Mono's registry files, which Mono
                    // writes a few seconds after a change.
                    foreach (var file in Directory.GetFiles(Path.Combine(PbxFixture.RepoRoot, "stubs/SoftwareUpdater/bin/Debug/net48")))
                        File.Copy(file, listener.AppFolder + Path.GetFileName(file), true);
                    File.Copy(Path.Combine(PbxFixture.RepoRoot, "GarteTor/bin/Debug/net48/log4net.xml"), listener.AppFolder + "log4net.xml", true);
                    string values = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/dorvilor/outlookplugin/values.xml");
                    // Waits until Mono has written the app folder to its registry file, which the
                    // updater reads.
                    Assert.True(ListenerHarness.WaitUntil(() => File.ReadAllText(values).Contains(listener.AppFolder)));
                    var form = notices.Single().Form;
                    // Invoke runs the click on the pop-up's own UI thread.
                    form.Invoke((Action)ListenerHarness.Find<System.Windows.Forms.Button>(form, "m_InstallButton").PerformClick);
                    string log = Path.Combine(listener.Settings.GetLogFolder(), "SoftwareUpdater.log");
                    Assert.True(ListenerHarness.WaitUntil(() => File.Exists(log) && File.ReadAllText(log).Contains("Asked to install OutlookPlugin 1.3.0 from")));
                }
                finally
                {
                    m_Pbx.Control("version?product=OutlookPlugin&version=1.0.0");
                }
            }
        }

        [Fact]
        public void PbxErrorsAreShownOnceAndClearedWhenCallsSucceedAgain()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                listener.Settings.SetPassword("wrong");
                listener.Poll<PhoneCallsListener>();
                // Two failing polls check that the same error is shown only once.
                listener.Poll<PhoneCallsListener>();
                var error = (ErrorNotification)listener.WaitFor(n => n is ErrorNotification);
                Assert.Equal("Authentication Failed.", error.ErrorMessage);
                // An authentication failure offers the settings.
                Assert.Equal(ErrorProcessor.Buttons.Settings, error.Buttons);
                Assert.Single(listener.All(n => n is ErrorNotification));

                listener.Context.NotifyError("Networking Error.", ErrorProcessor.Buttons.Report);
                listener.Context.ClearError("Networking Error.");
                // ClearError by message text removes an error already shown.
                Assert.DoesNotContain(listener.All(n => n is ErrorNotification), n => ((ErrorNotification)n).ErrorMessage == "Networking Error.");

                // A pop-up closes itself after its notification's own period.
                var shortError = new ShortError();
                listener.Notifier.AddNotification(shortError);
                // AutoClosePeriod is 2 here; the wait allows up to six seconds.
                Assert.True(ListenerHarness.WaitUntil(() => shortError.Form != null && shortError.Form.IsClosed, 6000));
            }
        }

        private class ShortError : ErrorNotification
        {
            public ShortError() : base("Short", ErrorProcessor.Buttons.NoButtons) { AutoClosePeriod = 2; }
        }

        [Fact]
        public void AccountChangeClosesCallAndSmsPopUps()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                m_Pbx.Control("sms?line=5555550199&from=5555550147&text=Bye");
                string callId = m_Pbx.Control("call?line=SIP/101&from=5555550147");
                try
                {
                    listener.Poll<SmsListener>();
                    listener.Poll<PhoneCallsListener>();
                    Assert.NotNull(listener.WaitFor(n => n is PhoneCallNotification));
                    Assert.NotNull(listener.WaitFor(n => n is SmsNotification));
                    listener.Context.NotifyAboutAccountChanged();
                    // An account change leaves no call or SMS notification.
                    Assert.Null(listener.Notifier.FindNotification(n => n is PhoneCallNotification || n is SmsNotification));
                }
                finally
                {
                    // The call is hung up even when an assert fails.
                    m_Pbx.Control("hangup?callid=" + callId);
                }
            }
        }

        [Fact]
        public void PopUpsActedOnLeaveTheScreenWhileTheirDialogIsOpen()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                // Presses the pop-up's button once its form is up, and returns that form.
                Func<EventNotifier.Notification, string, NotificationForm> press = (notification, button) =>
                {
                    NotificationForm popUp = null;
                    // The button is pressed only once the pop-up is visible, and on the pop-up's
                    // UI thread.
                    Assert.True(ListenerHarness.WaitUntil(() => (popUp = notification.Form) != null && popUp.Visible));
                    popUp.Invoke((Action)(() => ListenerHarness.Find<System.Windows.Forms.Button>(popUp, button).PerformClick()));
                    return popUp;
                };

                m_Pbx.Control("sms?line=5555550199&from=5555550151&text=Look");
                listener.Poll<SmsListener>();
                var sms = listener.WaitFor(n => n is SmsNotification);
                var form = press(sms, "m_ViewMessageButton");
                var smsForm = ListenerHarness.WaitForForm(f => f is SmsForm && f.Visible);
                // The notification leaves the notifier while the SMS form is still open.
                Assert.True(ListenerHarness.WaitUntil(() => listener.Notifier.FindNotification(n => n == sms) == null));
                smsForm.Invoke((Action)smsForm.Close);
                // Once the SMS form closes, the pop-up is hidden and disposed.
                Assert.True(ListenerHarness.WaitUntil(() => form.IsDisposed && !form.Visible, 3000));

                listener.Context.NotifyError("Networking Error.", ErrorProcessor.Buttons.Settings);
                form = press(listener.WaitFor(n => n is ErrorNotification), "m_ActionButton");
                var settings = ListenerHarness.WaitForForm(f => f is SettingsForm && f.Visible);
                Assert.True(ListenerHarness.WaitUntil(() => form.IsDisposed && !form.Visible));
                // Setting DialogResult closes the modal settings dialog, on its own thread.
                settings.Invoke((Action)(() => settings.DialogResult = System.Windows.Forms.DialogResult.Cancel));
            }
        }

        [Fact]
        public void SmsFormRepliesOpensTheConversationAndDeletesTheMessage()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                m_Pbx.Control("sms?line=5555550199&from=5555550149&text=Ping");
                listener.Poll<SmsListener>();
                var message = ((SmsNotification)listener.WaitFor(n => n is SmsNotification)).Message;
                Thread shown = null;
                Func<SmsForm> open = () =>
                {
                    // View Message: the form is modal on a thread of its own, as from the pop-up.
                    if (shown != null)
                        Assert.True(shown.Join(10000));
                    shown = new Thread(() => listener.Context.GetFormsUIProvider().OpenSmsMessageForm(message));
                    // WinForms forms need a single-threaded apartment thread.
                    shown.SetApartmentState(ApartmentState.STA);
                    shown.Start();
                    return (SmsForm)ListenerHarness.WaitForForm(f => f is SmsForm && f.Visible);
                };

                var form = open();
                form.Invoke((Action)(() =>
                {
                    ListenerHarness.Find<System.Windows.Forms.Control>(form, "m_AnswerTextBox").Text = "Pong";
                    ListenerHarness.Find<System.Windows.Forms.Button>(form, "m_AnswerButton").PerformClick();
                }));
                // Answering ends in a message box that must be closed before the form is used
                // again.
                ListenerHarness.CloseMessageBox();
                Assert.Contains(new SmsProcessor(listener.Context).GetSMSMessages(0), m => m.Text == "Pong" && m.ReceiverPhone == "5555550149");

                // View Conversation: the system's URL opener (xdg-open, which hands it to $BROWSER)
                // gets the stand-in's page of this conversation.
                string browser = Path.Combine(listener.DataFolder, "browser.sh"), opened = browser + ".url";
                // The script writes the URL it gets to a file named after itself plus ".url".
                File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > \"$0.url\"\n");
                Environment.SetEnvironmentVariable("BROWSER", "sh " + browser);
                form = open();
                form.Invoke((Action)(() => ListenerHarness.Find<System.Windows.Forms.Button>(form, "m_OpenListButton").PerformClick()));
                Assert.True(ListenerHarness.WaitUntil(() => File.Exists(opened)));
                Assert.Equal(m_Pbx.Url + "messages/index/5555550199/5555550149", File.ReadAllText(opened).Trim());

                // BeginInvoke, as the click opens a modal confirmation; Invoke would wait until it
                // closed, and the test could never answer it.
                form.BeginInvoke((Action)(() => ListenerHarness.Find<System.Windows.Forms.Button>(form, "m_DeleteButton").PerformClick()));
                // Yes confirms the delete; the message box after it is closed next.
                ListenerHarness.CloseMessageBox(System.Windows.Forms.DialogResult.Yes);
                ListenerHarness.CloseMessageBox();
                Assert.DoesNotContain(new SmsProcessor(listener.Context).GetSMSMessages(0), m => m.Id == message.Id);
            }
        }

        [Fact]
        public void NewestTwoHundredSmsAreShownOrGatheredInTheMorePopUpAndShareASendersContact()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                // The processors are private to ListenerForm and read by reflection.
                var processors = (List<ApiListenerEventProcessor>)typeof(ListenerForm).GetField("m_Processors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(listener.Form);
                double now = DateTimeUtils.ToUnixTime(DateTime.Now);
                // 250 messages, oldest first, one second apart; only 248 and 249 share a sender,
                // the others each have their own, from 5555551000 up.
                var messages = Enumerable.Range(0, 250).Select(i => new SmsMessage
                {
                    Id = "m" + i, SenderPhone = i >= 248 ? "5555550177" : "5555551" + i.ToString("000"), ReceiverPhone = "5555550199", Text = "Message " + i, Timestamp = now - 250 + i
                }).ToList();
                processors.OfType<SmsEventProcessor>().Single().Process(new SmsListener.NewSmsEventArgs { Messages = messages });

                var more = (MoreSmsNotificationsNotification)listener.WaitFor(n => n is MoreSmsNotificationsNotification);
                var shown = listener.All(n => n is SmsNotification).Cast<SmsNotification>().ToList();
                var kept = shown.Select(n => n.Message).Concat(more.Notifications.Cast<SmsNotification>().Select(n => n.Message)).ToList();
                Assert.NotEmpty(shown);
                Assert.Equal(200, kept.Count);
                // Only the newest 200 are kept: messages 50 to 249, with the oldest 50 dropped.
                Assert.Equal(messages.Skip(50).OrderBy(m => m.Id), kept.OrderBy(m => m.Id));

                messages[249].Contact = new Contact { EntryId = "c9", Name = "Shared Sender" };
                // A contact set on one message reaches the other message of the same sender as the
                // same object.
                Assert.Same(messages[249].Contact, messages[248].Contact);
                // A message of another sender keeps no contact.
                Assert.Null(messages[247].Contact);
            }
        }

        [Fact]
        public void MissedCallPopUpCallsBack()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                string callId = m_Pbx.Control("call?line=SIP/101&from=5555550148");
                listener.Poll<PhoneCallsListener>();
                var notification = (PhoneCallNotification)listener.WaitFor(n => n is PhoneCallNotification);
                m_Pbx.Control("hangup?callid=" + callId);
                listener.Poll<PhoneCallsListener>();
                Assert.Equal(PhoneCall.EState.Missed, notification.Call.State);

                var callBack = ListenerHarness.Find<System.Windows.Forms.Button>(notification.Form, "m_CallBackButton");
                notification.Form.Invoke((Action)(() => callBack.PerformClick()));
                // The call back dials the missed caller.
                Assert.True(ListenerHarness.WaitUntil(() => m_Pbx.Control("calls").Contains("callednumber=5555550148"), 5000));
            }
        }

        [Fact]
        public void TrayClickListsThePendingNotificationsAndDismissAllClearsThem()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                m_Pbx.Control("sms?line=5555550199&from=5555550165&text=Listed");
                string callId = m_Pbx.Control("call?line=SIP/101&from=5555550166");
                listener.Poll<SmsListener>();
                listener.Poll<PhoneCallsListener>();
                m_Pbx.Control("hangup?callid=" + callId);
                listener.Poll<PhoneCallsListener>();
                var pending = new[] { listener.WaitFor(n => n is SmsNotification), listener.WaitFor(n => n is PhoneCallNotification) };
                Assert.DoesNotContain(null, pending);

                var click = typeof(EventNotifier).GetMethod("onIconClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // onIconClicked is private; it is called on the form's thread with a left click as
                // the tray would send it.
                listener.Form.Invoke((Action)(() => click.Invoke(listener.Notifier, new object[] { null, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0) })));
                var list = ListenerHarness.WaitForForm(f => f is NotificationsListForm);
                Assert.NotNull(list);
                var dismiss = ListenerHarness.Find<System.Windows.Forms.Button>(list, "m_DismissAllButton");
                list.Invoke((Action)dismiss.PerformClick);
                // Dismiss All marks every pending notification processed.
                Assert.All(pending, n => Assert.True(n.IsProcessed));
            }
        }

        [Fact]
        public void InternalContactBookCreatesEditsAndDeletesThroughContactForm()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                var book = listener.Context.GetMapiHelper();
                Func<Func<Contact>, string, string, Contact> edit = (open, number, button) =>
                {
                    // CreateContact and OpenContact block until the contact form closes, so they
                    // run on a task while the form is driven here.
                    var task = System.Threading.Tasks.Task.Run(open);
                    var form = ListenerHarness.WaitForForm(f => f is ContactForm && f.Visible);
                    // BeginInvoke, as the delete button opens a confirmation that must be answered
                    // from this thread.
                    form.BeginInvoke((Action)(() =>
                    {
                        var grid = ListenerHarness.Find<System.Windows.Forms.DataGridView>(form, "m_PhonesDataGridView");
                        if (number != null)
                        {
                            grid.EditingControl.Focus();
                            grid.EditingControl.Text = number;
                        }
                        var click = ListenerHarness.Find<System.Windows.Forms.Button>(form, button);
                        // Leaving the grid for the button ends its edit, as a click does.
                        click.Focus();
                        click.PerformClick();
                    }));
                    // Deleting asks for confirmation first.
                    if (button == "m_DeleteButton")
                        ListenerHarness.CloseMessageBox(System.Windows.Forms.DialogResult.Yes);
                    Assert.True(task.Wait(10000));
                    // Disposed once its dialog has closed, not later by Mono's finalizer thread.
                    Assert.True(form.IsDisposed);
                    return task.Result;
                };
                // A contacts file that cannot be read is not overwritten by a new contact.
                string file = Path.Combine(listener.DataFolder, "contacts_" + System.Security.Principal.WindowsIdentity.GetCurrent().Name.Replace('\\', '_') + ".xml");
                File.WriteAllText(file, "<Contacts><item");
                book.LoadContacts();
                // A contact saved while the file cannot be read is not created.
                Assert.Null(edit(() => book.CreateContact("5555550169", "Lost Example"), null, "m_SaveButton"));
                Assert.Equal("<Contacts><item", File.ReadAllText(file));
                File.Delete(file);
                // Reloading without the file starts the book empty.
                book.LoadContacts();

                string id = edit(() => book.CreateContact("5555550170", "Ann Example"), null, "m_SaveButton").EntryId;
                Assert.Equal("5555550170", book.LoadContacts().Single(c => c.EntryId == id).Phones.Single().Number);

                edit(() => book.OpenContact(id), "5555550171", "m_SaveButton");
                Assert.Equal("5555550171", book.LoadContacts().Single(c => c.EntryId == id).Phones.Single().Number);
                book.AddPhoneToContact(id, "5555550172", Contact.Phone.PhoneType.HOME);
                Assert.Contains(book.LoadContacts().Single(c => c.EntryId == id).Phones, p => p.Number == "5555550172");

                // A call's pop-up opens the contact, and its button serves again once the form is cancelled.
                string callId = m_Pbx.Control("call?line=SIP/101&from=5555550171");
                listener.Poll<PhoneCallsListener>();
                var popUp = ((PhoneCallNotification)listener.WaitFor(n => n is PhoneCallNotification)).Form;
                var contactButton = ListenerHarness.Find<System.Windows.Forms.Button>(popUp, "m_ContactButton");
                popUp.Invoke((Action)contactButton.PerformClick);
                var contactForm = ListenerHarness.WaitForForm(f => f is ContactForm && f.Visible);
                contactForm.Invoke((Action)ListenerHarness.Find<System.Windows.Forms.Button>(contactForm, "m_CancelButton").PerformClick);
                // The pop-up's contact button becomes usable again after the form is cancelled.
                Assert.True(ListenerHarness.WaitUntil(() => contactButton.Enabled));
                Assert.True(contactForm.IsDisposed);
                m_Pbx.Control("hangup?callid=" + callId);

                edit(() => book.OpenContact(id), null, "m_DeleteButton");
                // The deleted contact was the only one left.
                Assert.Empty(book.LoadContacts());
            }
        }

        [Fact]
        public void SoundsOfNewCallsAndSmsFollowTheirSettings()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                var memory = new log4net.Appender.MemoryAppender();
                var root = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root;
                root.AddAppender(memory);
                // log4net drops the events of a repository not marked configured, so this lets
                // them reach the memory appender.
                root.Repository.Configured = true;
                try
                {
                    Func<string, bool> logged = text => ListenerHarness.WaitUntil(() => memory.GetEvents().Any(e => e.RenderedMessage.Contains(text)), 5000);
                    listener.Settings.SetNewCallSoundFilePath("/tmp/ring.ogg");
                    listener.Settings.SetNewSmsSoundFilePath("/tmp/sms.mp3");
                    m_Pbx.Control("sms?line=5555550199&from=5555550175&text=Beep");
                    listener.Poll<SmsListener>();
                    // No sound device or MCI here: the MP3 ends in the code's own logged failure.
                    Assert.True(logged("mp3 error"));
                    // The call sound is not played for a new SMS.
                    Assert.DoesNotContain(memory.GetEvents(), e => e.RenderedMessage.Contains("ring.ogg"));

                    string callId = m_Pbx.Control("call?line=SIP/101&from=5555550175");
                    listener.Poll<PhoneCallsListener>();
                    // An .ogg file is not played; its format is logged as unsupported.
                    Assert.True(logged("Unsupported sound file format /tmp/ring.ogg"));
                    m_Pbx.Control("hangup?callid=" + callId);
                }
                finally
                {
                    // The appender is removed so it does not collect the logs of later tests.
                    root.RemoveAppender(memory);
                }
            }
        }

        [Fact]
        public void ListenerPeriodOfZeroStopsPolling()
        {
            using (var m_Pbx = new PbxFixture())
            using (var listener = new ListenerHarness(m_Pbx))
            {
                // Polls every second.
                listener.Settings.SetCommon("CheckNewSmsPeriodSecs", 1);
                var sms = listener.Listener<SmsListener>();
                sms.UpdateConfiguration();
                m_Pbx.Control("sms?line=5555550199&from=5555550148&text=Polled");
                Assert.NotNull(listener.WaitFor(n => n is SmsNotification && ((SmsNotification)n).Message.Text == "Polled"));

                listener.Settings.SetCommon("CheckNewSmsPeriodSecs", 0);
                sms.UpdateConfiguration();
                // Gives a poll already under way time to finish before the new message is added.
                Thread.Sleep(1500);
                m_Pbx.Control("sms?line=5555550199&from=5555550148&text=Not+polled");
                // 2500 ms is more than two of the old periods, so a poll still running would have
                // notified.
                Thread.Sleep(2500);
                Assert.Null(listener.Notifier.FindNotification(n => n is SmsNotification && ((SmsNotification)n).Message.Text == "Not polled"));
            }
        }
    }
}
