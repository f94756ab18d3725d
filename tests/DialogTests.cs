using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Commons;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The call and SMS dialog, the settings dialog and the contact pop-up, shown under Xvfb and
    /// used through their buttons against the PBX stand-in.
    /// </summary>
    [Collection("Registry")]
    public class DialogTests
    {
        private readonly PbxFixture m_Pbx;

        public DialogTests(PbxFixture pbx)
        {
            m_Pbx = pbx;
        }

        /// <summary>
        /// Shows the form, runs the action on it and pumps messages until done says so.
        /// </summary>
        private static void use(Form form, Action action, Func<bool> done)
        {
            form.Show();
            Application.DoEvents();
            action();
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void CallPlacedFromTheDialogIsActiveAtThePbx()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            var contact = new Contact { EntryId = "c1", Name = "Jane Sample", Phones = { new Contact.Phone("5555550161", Contact.Phone.PhoneType.MOBILE) } };
            var form = new CallSmsForm(context, contact, 0, false);
            // The dialog disposes itself once the call is placed, which ends the wait.
            use(form, () => ListenerHarness.Find<Button>(form, "m_CallButton").PerformClick(), () => form.IsDisposed);
            Assert.True(form.IsDisposed);
            Assert.Contains("callednumber=5555550161", m_Pbx.Control("calls"));
            Assert.Equal("5555550161", context.GetLastNumbers()[0]);
        }

        [Fact]
        public void SmsSentFromTheDialogIsStoredAtThePbx()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            var form = new CallSmsForm(context, null, -1, true);
            var sms = ListenerHarness.Find<TextBox>(form, "m_SmsTextBox");
            use(form, () =>
            {
                ListenerHarness.Find<ContactsCombo>(form, "m_ContactsCombo").SetPhoneNumber("5555550162");
                // The combo and the text box both take the number, as typing would leave them.
                typeIn(form, "5555550162");
                sms.Text = new string('x', 170);
                // The SMS box keeps at most 160 characters: of 170 set, 160 stay.
                Assert.Equal(160, sms.Text.Length);
                sms.Text = "Hi from the dialog";
                ListenerHarness.Find<Button>(form, "m_SendButton").PerformClick();
            }, () => form.IsDisposed);
            Assert.True(form.IsDisposed);
            Assert.Contains(new SmsProcessor(context).GetSMSMessages(0), m => m.Text == "Hi from the dialog" && m.ReceiverPhone == "5555550162");
            // Sending leaves a message box open, closed here so it does not block later tests.
            ListenerHarness.CloseMessageBox();
        }

        [Fact]
        public void EmptySmsOrMissingLinesAreRefused()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            var form = new CallSmsForm(context, null, -1, true);
            // The done check is true at once, so the form is only shown and pumped once.
            use(form, () => typeIn(form, "5555550163"), () => true);
            // Sending stays disabled while the SMS text is empty.
            Assert.False(ListenerHarness.Find<Button>(form, "m_SendButton").Enabled);

            context.SetSmsLine(null);
            ListenerHarness.Find<TextBox>(form, "m_SmsTextBox").Text = "No line";
            ListenerHarness.Find<Button>(form, "m_SendButton").PerformClick();
            // Waits until the refusal is recorded and the call button can be used again before
            // pressing it.
            use(form, () => { }, () => context.Errors.Count == 1 && ListenerHarness.Find<Button>(form, "m_CallButton").Enabled);
            context.SetPhoneLine(null);
            ListenerHarness.Find<Button>(form, "m_CallTabButton").PerformClick();
            ListenerHarness.Find<Button>(form, "m_CallButton").PerformClick();
            use(form, () => { }, () => context.Errors.Count == 2);
            // Sorted so the check does not depend on which error was recorded first.
            Assert.Equal(new[] { "Please, configure the SMS line.", "Please, configure the Phone line." }, context.Errors.OrderByDescending(e => e));
            // A refused call or SMS leaves the dialog open.
            Assert.False(form.IsDisposed);
            form.Close();
        }

        [Fact]
        public void SettingsLoadLinesFromThePbxAndSaveThem()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            context.SetPhoneLine(null);
            context.SetSmsLine(null);
            bool accountChanged = false;
            context.AccountChanged += (s, e) => accountChanged = true;
            var form = new SettingsForm(context, null, false);
            var phoneLines = ListenerHarness.Find<ComboBox>(form, "m_PhoneLineComboBox");
            use(form, () => { }, () => phoneLines.Items.Count == 2);
            Assert.Equal(2, phoneLines.Items.Count);
            phoneLines.SelectedIndex = 1;
            ListenerHarness.Find<CheckBox>(form, "m_AutoAnswerCheckBox").Checked = true;
            ListenerHarness.Find<NumericUpDown>(form, "m_SmsPeriod").Value = 7;
            ListenerHarness.Find<TextBox>(form, "m_UserTextBox").Text = "demo";
            ListenerHarness.Find<Button>(form, "m_OKButton").PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            Assert.Equal("SIP/102", context.GetPhoneLine().Name);
            // The SMS line is the account's only one, stored though none was picked.
            Assert.Equal("5555550199", context.GetSmsLine());
            Assert.True(context.GetPhoneAutoAnswer());
            Assert.Equal(7, context.GetCheckNewSmsPeriodSecs());
            // The login typed in is the one already stored, so the account is not reported
            // changed.
            Assert.False(accountChanged);
        }

        [Fact]
        public void WrongPasswordWhileLoadingLinesShowsInTheSettings()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            context.SetPassword("wrong");
            var form = new SettingsForm(context, null, false);
            // As the forms providers open it: errors go to the settings form.
            using (context.GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
                use(form, () => { }, () => context.OpenedForms.Count > 0);
            Assert.Equal("Settings:Authentication Failed.", context.OpenedForms.Single());
            ListenerHarness.Find<Button>(form, "m_CancelButton").PerformClick();
            // Cancelling leaves the stored password as it was.
            Assert.Equal("wrong", context.GetPassword());
        }

        [Fact]
        public void NumberIsPickedFromTheContactPopUp()
        {
            var context = TestContext.DemoAccount(m_Pbx.Url);
            context.SetLastNumber("5555550164");
            context.MapiHelper = new ContactBook(new Contact { EntryId = "c2", Name = "John Doe", Phones = { new Contact.Phone("5555550165", Contact.Phone.PhoneType.HOME) } });
            var form = new CallSmsForm(context, null, -1, false);
            var combo = ListenerHarness.Find<ContactsCombo>(form, "m_ContactsCombo");
            // The pop-up is a form of its own, found through the open forms.
            use(form, () => combo.OpenContactsDropDown(), () => Application.OpenForms.OfType<ContactsPopUpForm>().Any());
            var popUp = Application.OpenForms.OfType<ContactsPopUpForm>().Single();
            popUp.SelectCurrentItem();
            Assert.Equal("John Doe", combo.GetContact().Name);
            Assert.Equal(0, combo.GetContactPhoneIdx());
            // Picking an item closes the pop-up.
            Assert.True(popUp.IsDisposed);
            form.Close();
        }

        /// <summary>
        /// FormatPhone lays out an 11-digit number with a leading 1 as its ten digits, so a match
        /// there must be drawn bold on the same characters as the same digits of the 10-digit
        /// number: here the last digit of the area code and of the middle group.
        /// </summary>
        [Fact]
        public void MatchedDigitsOfElevenDigitNumbersAreBoldAsInTenDigitOnes()
        {
            var eleven = new Contact { Name = "Jane", Phones = { new Contact.Phone("15555550100", Contact.Phone.PhoneType.HOME) } };
            var ten = new Contact { Name = "Jane", Phones = { new Contact.Phone("5555550100", Contact.Phone.PhoneType.HOME) } };
            foreach (int digit in new[] { 2, 5 })
            {
                // Whole pixel arrays are compared, so bold on any other character shows as a
                // difference.
                Assert.Equal(render(new ContactsPopUpForm.ListItem("5555550100", false), digit), render(new ContactsPopUpForm.ListItem("15555550100", false), digit + 1));
                Assert.Equal(render(new ContactsPopUpForm.ListItem(ten, 0, false), digit), render(new ContactsPopUpForm.ListItem(eleven, 0, false), digit + 1));
            }
        }

        /// <summary>The pixels of the pop-up's list showing the item with a one-digit match at the index.</summary>
        private static int[] render(ContactsPopUpForm.ListItem item, int numberIdx)
        {
            item.SetLookUpResult(numberIdx, -1, 1);
            using (var popUp = new ContactsPopUpForm(ContactsPopUpForm.OpenMode.Autocomplete, null))
            {
                popUp.SetData(new System.Collections.Generic.List<ContactsPopUpForm.ListItem> { item });
                popUp.Show();
                Application.DoEvents();
                var grid = popUp.Controls.OfType<DataGridView>().Single();
                using (var bitmap = new System.Drawing.Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, grid.Width, grid.Height));
                    // Pixel i is at column i % width and row i / width, read row by row.
                    return Enumerable.Range(0, grid.Width * grid.Height).Select(i => bitmap.GetPixel(i % grid.Width, i / grid.Width).ToArgb()).ToArray();
                }
            }
        }

        private static void typeIn(Form form, string number)
        {
            ListenerHarness.Find<ContactsCombo>(form, "m_ContactsCombo").SetPhoneNumber(number);
            ListenerHarness.Find<PhoneTextBox>(form, "m_TextBox").Text = number;
        }
    }
}
