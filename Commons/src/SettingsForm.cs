using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Commons
{
    /// <summary>
    /// Edits the account, the phone and SMS lines the PBX offers for it and the call options on
    /// one page, and the notify switches, check periods and sounds on the other. OK saves and
    /// returns DialogResult.OK; Cancel changes nothing.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// Loads the lines of an account through the PBX, with errors going to the context's
        /// ErrorProcessor as every ApiProcessor's do.
        /// </summary>
        private class LinesProcessor : ApiProcessor
        {
            public LinesProcessor(AppContext context) : base(context)
            {
                m_Logger = log4net.LogManager.GetLogger(typeof(LinesProcessor));
            }

            public Tuple<List<PhoneLine>, List<SmsLine>> LoadLines(string user, string password)
            {
                // loadLines treats a null result from here as a failed load.
                return wrapApiMethod(() =>
                {
                    // Blank credentials fail as AccountConfigurationError before any PBX request.
                    if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password))
                        throw new AccountConfigurationError();
                    // Login comes before the line queries.
                    m_ApiClient.Login(user, password);
                    return Tuple.Create(m_ApiClient.GetPhoneDestinations(user, password, false), m_ApiClient.GetSmsLines(user, password));
                });
            }
        }

        private AppContext m_Context = null;

        private System.ComponentModel.IContainer components = null;
        private Button m_AccountTabButton;
        private Button m_NotificationsTabButton;
        private TablessControl m_Pages;
        private TabPage m_AccountPage;
        private TabPage m_NotificationsPage;
        private Label m_MessageLabel;
        private TextBox m_UserTextBox;
        private TextBox m_PasswordTextBox;
        private Button m_LoadButton;
        private ComboBox m_PhoneLineComboBox;
        private ComboBox m_SmsLineComboBox;
        private CheckBox m_AutoAnswerCheckBox;
        private CheckBox m_CallMeSecondCheckBox;
        private CheckBox m_IncomingCallsCheckBox;
        private CheckBox m_OutlookOutgoingCallsCheckBox;
        private CheckBox m_PhoneOutgoingCallsCheckBox;
        private CheckBox m_SmsMessagesCheckBox;
        private CheckBox m_SoftwareUpdatesCheckBox;
        private CheckBox m_ErrorsCheckBox;
        private NumericUpDown m_CallsPeriod;
        private NumericUpDown m_SmsPeriod;
        private NumericUpDown m_UpdatesPeriod;
        private TextBox m_CallSoundTextBox;
        private TextBox m_SmsSoundTextBox;
        private Button m_OkButton;
        private Button m_CancelButton;

        public SettingsForm(AppContext context, string errorMessage, bool openNotifications)
        {
            m_Context = context;

            InitializeComponent();

            ShowMessage(errorMessage);
            m_UserTextBox.Text = context.GetUserName();
            m_PasswordTextBox.Text = context.GetPassword();
            PhoneLine line = context.GetPhoneLine();
            if (line != null)
                m_PhoneLineComboBox.Items.Add(line);
            // Before a load, the list holds only the saved line so that it shows as selected.
            // Count - 1 is then 0, or -1 when none is saved.
            m_PhoneLineComboBox.SelectedIndex = m_PhoneLineComboBox.Items.Count - 1;
            string smsLine = context.GetSmsLine();
            if (!string.IsNullOrWhiteSpace(smsLine))
                m_SmsLineComboBox.Items.Add(new SmsLine(smsLine, smsLine));
            m_SmsLineComboBox.SelectedIndex = m_SmsLineComboBox.Items.Count - 1;
            m_AutoAnswerCheckBox.Checked = context.GetPhoneAutoAnswer();
            m_CallMeSecondCheckBox.Checked = context.GetPhoneCallMeSecond();

            m_IncomingCallsCheckBox.Checked = context.GetNotifyOnIncomingCalls();
            m_OutlookOutgoingCallsCheckBox.Checked = context.GetNotifyOnOutlookOutgoingCalls();
            m_PhoneOutgoingCallsCheckBox.Checked = context.GetNotifyOnPhoneOutgoingCalls();
            m_SmsMessagesCheckBox.Checked = context.GetNotifyOnSmsMessages();
            m_SoftwareUpdatesCheckBox.Checked = context.GetNotifyOnSoftwareUpdates();
            m_ErrorsCheckBox.Checked = context.GetNotifyOnErrors();
            // Setting Value above Maximum throws, so longer stored periods are capped. Example: a
            // stored 100000 shows as 86400 and is saved as that on OK.
            m_CallsPeriod.Value = Math.Min(m_CallsPeriod.Maximum, context.GetCheckNewCallsPeriodSecs());
            m_SmsPeriod.Value = Math.Min(m_SmsPeriod.Maximum, context.GetCheckNewSmsPeriodSecs());
            m_UpdatesPeriod.Value = Math.Min(m_UpdatesPeriod.Maximum, context.GetCheckSoftwareUpdatesPeriodSecs());
            m_CallSoundTextBox.Text = context.GetNewCallSoundFilePath();
            m_SmsSoundTextBox.Text = context.GetNewSmsSoundFilePath();

            // This runs after ShowMessage, so openNotifications decides the page even when an
            // error is shown.
            showPage(openNotifications);
        }

        /// <summary>
        /// Shows an error above the account fields; null or blank hides it.
        /// </summary>
        public void ShowMessage(string message)
        {
            // May be called from any thread, because the label changes go through
            // InvokeIfRequired.
            FormUtils.InvokeIfRequired(this, form =>
            {
                m_MessageLabel.Text = message ?? "";
                m_MessageLabel.Visible = !string.IsNullOrWhiteSpace(message);
                // The error label sits on the account page, so that page is brought up.
                if (m_MessageLabel.Visible)
                    showPage(false);
            });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The lists are filled from the PBX when an account is already set.
            if (!string.IsNullOrWhiteSpace(m_UserTextBox.Text) && !string.IsNullOrWhiteSpace(m_PasswordTextBox.Text))
                loadLines();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void showPage(bool notifications)
        {
            m_Pages.SelectedTab = notifications ? m_NotificationsPage : m_AccountPage;
            m_AccountTabButton.BackColor = notifications ? Color.WhiteSmoke : Color.White;
            m_NotificationsTabButton.BackColor = notifications ? Color.White : Color.WhiteSmoke;
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            switch ((string)((Button)sender).Tag)
            {
                case "AccountTab":
                    showPage(false);
                    break;
                case "NotificationsTab":
                    showPage(true);
                    break;
                case "Load":
                    loadLines();
                    break;
                case "OK":
                    save();
                    // save runs before the dialog result is set and the form is closed.
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
                case "Cancel":
                    // Escape also ends here, since m_CancelButton is the form's CancelButton.
                    DialogResult = DialogResult.Cancel;
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Checks the account with the PBX and offers its lines, keeping the chosen ones when they
        /// are still offered.
        /// </summary>
        private void loadLines()
        {
            // Read here on the UI thread, because the task must not touch the controls.
            string user = m_UserTextBox.Text;
            string password = m_PasswordTextBox.Text;
            // Load stays disabled while a load runs and is enabled again on success or failure.
            m_LoadButton.Enabled = false;
            // The previous error is cleared before the new attempt.
            ShowMessage(null);
            Task.Factory.StartNew(() =>
            {
                var lines = new LinesProcessor(m_Context).LoadLines(user, password);
                FormUtils.InvokeIfRequired(this, form =>
                {
                    m_LoadButton.Enabled = true;
                    // A null result is a failed load, and the lists keep their contents.
                    if (lines != null)
                    {
                        // To keep the choice, phone lines are matched by Name and SMS lines by
                        // Line.
                        fillCombo(m_PhoneLineComboBox, lines.Item1.ConvertAll(l => (object)l), o => ((PhoneLine)o).Name);
                        fillCombo(m_SmsLineComboBox, lines.Item2.ConvertAll(l => (object)l), o => ((SmsLine)o).Line);
                    }
                });
            }, TaskCreationOptions.LongRunning);
        }

        private static void fillCombo(ComboBox combo, List<object> items, Func<object, string> key)
        {
            // The key of the current choice is taken before the list is cleared.
            string selected = (combo.SelectedItem != null) ? key(combo.SelectedItem) : null;
            combo.Items.Clear();
            combo.Items.AddRange(items.ToArray());
            // The choice is kept by key. Example: with "201" chosen and new lines "200" and "201",
            // index 1 is selected. If the key is gone, the first item is selected, and an empty
            // list leaves no selection (-1).
            combo.SelectedIndex = Math.Max(items.FindIndex(o => key(o) == selected), items.Count > 0 ? 0 : -1);
        }

        private void save()
        {
            // Null from the context counts as "", so empty boxes over an unset account are not a
            // change.
            bool accountChanged = m_UserTextBox.Text != (m_Context.GetUserName() ?? "") || m_PasswordTextBox.Text != (m_Context.GetPassword() ?? "");
            m_Context.SetUserName(m_UserTextBox.Text);
            m_Context.SetPassword(m_PasswordTextBox.Text);
            // With no selection, null is saved.
            m_Context.SetPhoneLine(m_PhoneLineComboBox.SelectedItem as PhoneLine);
            var smsLine = m_SmsLineComboBox.SelectedItem as SmsLine;
            m_Context.SetSmsLine(smsLine != null ? smsLine.Line : null);
            m_Context.SetPhoneAutoAnswer(m_AutoAnswerCheckBox.Checked);
            m_Context.SetPhoneCallMeSecond(m_CallMeSecondCheckBox.Checked);

            m_Context.SetNotifyOnIncomingCalls(m_IncomingCallsCheckBox.Checked);
            m_Context.SetNotifyOnOutlookOutgoingCalls(m_OutlookOutgoingCallsCheckBox.Checked);
            m_Context.SetNotifyOnPhoneOutgoingCalls(m_PhoneOutgoingCallsCheckBox.Checked);
            m_Context.SetNotifyOnSmsMessages(m_SmsMessagesCheckBox.Checked);
            m_Context.SetNotifyOnSoftwareUpdates(m_SoftwareUpdatesCheckBox.Checked);
            m_Context.SetNotifyOnErrors(m_ErrorsCheckBox.Checked);
            m_Context.SetCheckNewCallsPeriodSecs((int)m_CallsPeriod.Value);
            m_Context.SetCheckNewSmsPeriodSecs((int)m_SmsPeriod.Value);
            m_Context.SetCheckSoftwareUpdatesPeriodSecs((int)m_UpdatesPeriod.Value);
            m_Context.SetNewCallSoundFilePath(m_CallSoundTextBox.Text);
            m_Context.SetNewSmsSoundFilePath(m_SmsSoundTextBox.Text);

            // Raised only after every setting is stored, and only when the user or password
            // changed.
            if (accountChanged)
                m_Context.NotifyAboutAccountChanged();
        }

        private Button createButton(string tag, string text, int x, int y, int width)
        {
            var button = new Button();
            button.BackColor = System.Drawing.Color.WhiteSmoke;
            button.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button.Location = new System.Drawing.Point(x, y);
            button.Name = "m_" + tag + "Button";
            button.Size = new System.Drawing.Size(width, 28);
            // onButtonClick switches on this tag, so the tags given here must match its cases.
            button.Tag = tag;
            button.Text = text;
            button.UseVisualStyleBackColor = false;
            button.Click += new System.EventHandler(this.onButtonClick);
            return button;
        }

        /// <summary>
        /// Adds a caption at the left of the row and the control beside it.
        /// </summary>
        private T addRow<T>(TabPage page, string caption, T control, int y, int width) where T : Control
        {
            var label = new Label();
            label.AutoSize = true;
            // Set 3 pixels lower than the control so the caption lines up with its text.
            label.Location = new System.Drawing.Point(8, y + 3);
            label.Text = caption;
            control.Location = new System.Drawing.Point(170, y);
            // Only the width is set, and the control keeps its own height.
            control.Size = new System.Drawing.Size(width, control.Height);
            page.Controls.Add(label);
            page.Controls.Add(control);
            return control;
        }

        private CheckBox addCheckBox(TabPage page, string text, int y)
        {
            var checkBox = new CheckBox();
            checkBox.AutoSize = true;
            checkBox.Location = new System.Drawing.Point(8, y);
            checkBox.Text = text;
            page.Controls.Add(checkBox);
            return checkBox;
        }

        private NumericUpDown createPeriod()
        {
            var period = new NumericUpDown();
            // 86400 seconds is one day. Minimum stays at the default of 0.
            period.Maximum = 86400;
            return period;
        }

        private void InitializeComponent()
        {
            this.m_AccountTabButton = createButton("AccountTab", "Account", 16, 12, 110);
            this.m_NotificationsTabButton = createButton("NotificationsTab", "Notifications", 125, 12, 110);
            this.m_Pages = new Commons.TablessControl();
            this.m_AccountPage = new System.Windows.Forms.TabPage();
            this.m_NotificationsPage = new System.Windows.Forms.TabPage();
            this.m_MessageLabel = new System.Windows.Forms.Label();
            this.m_OkButton = createButton("OK", "OK", 262, 330, 75);
            this.m_CancelButton = createButton("Cancel", "Cancel", 343, 330, 75);
            this.m_Pages.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_Pages
            // 
            this.m_Pages.Controls.Add(this.m_AccountPage);
            this.m_Pages.Controls.Add(this.m_NotificationsPage);
            this.m_Pages.Location = new System.Drawing.Point(12, 44);
            this.m_Pages.Name = "m_Pages";
            this.m_Pages.Size = new System.Drawing.Size(410, 280);
            // 
            // m_AccountPage
            // 
            this.m_AccountPage.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_AccountPage.Name = "m_AccountPage";
            this.m_AccountPage.Text = "Account";
            // 
            // m_MessageLabel
            // 
            this.m_MessageLabel.ForeColor = System.Drawing.Color.Firebrick;
            this.m_MessageLabel.Location = new System.Drawing.Point(8, 4);
            this.m_MessageLabel.Name = "m_MessageLabel";
            this.m_MessageLabel.Size = new System.Drawing.Size(385, 32);
            this.m_AccountPage.Controls.Add(this.m_MessageLabel);
            this.m_UserTextBox = addRow(m_AccountPage, "User:", new TextBox(), 40, 220);
            this.m_UserTextBox.Name = "m_UserTextBox";
            this.m_PasswordTextBox = addRow(m_AccountPage, "Password:", new TextBox(), 70, 220);
            this.m_PasswordTextBox.Name = "m_PasswordTextBox";
            this.m_PasswordTextBox.UseSystemPasswordChar = true;
            this.m_LoadButton = createButton("Load", "Load lines", 290, 100, 100);
            this.m_AccountPage.Controls.Add(this.m_LoadButton);
            this.m_PhoneLineComboBox = addRow(m_AccountPage, "Phone line:", new ComboBox(), 136, 220);
            this.m_PhoneLineComboBox.Name = "m_PhoneLineComboBox";
            this.m_PhoneLineComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_SmsLineComboBox = addRow(m_AccountPage, "SMS line:", new ComboBox(), 166, 220);
            this.m_SmsLineComboBox.Name = "m_SmsLineComboBox";
            this.m_SmsLineComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_AutoAnswerCheckBox = addCheckBox(m_AccountPage, "Answer my phone automatically when I place a call", 200);
            this.m_AutoAnswerCheckBox.Name = "m_AutoAnswerCheckBox";
            this.m_CallMeSecondCheckBox = addCheckBox(m_AccountPage, "Call me second", 225);
            this.m_CallMeSecondCheckBox.Name = "m_CallMeSecondCheckBox";
            // 
            // m_NotificationsPage
            // 
            this.m_NotificationsPage.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_NotificationsPage.Name = "m_NotificationsPage";
            this.m_NotificationsPage.Text = "Notifications";
            this.m_IncomingCallsCheckBox = addCheckBox(m_NotificationsPage, "Incoming calls", 4);
            this.m_IncomingCallsCheckBox.Name = "m_IncomingCallsCheckBox";
            this.m_OutlookOutgoingCallsCheckBox = addCheckBox(m_NotificationsPage, "Outgoing calls placed from this program", 26);
            this.m_OutlookOutgoingCallsCheckBox.Name = "m_OutlookOutgoingCallsCheckBox";
            this.m_PhoneOutgoingCallsCheckBox = addCheckBox(m_NotificationsPage, "Outgoing calls placed from the phone", 48);
            this.m_PhoneOutgoingCallsCheckBox.Name = "m_PhoneOutgoingCallsCheckBox";
            this.m_SmsMessagesCheckBox = addCheckBox(m_NotificationsPage, "SMS messages", 70);
            this.m_SmsMessagesCheckBox.Name = "m_SmsMessagesCheckBox";
            this.m_SoftwareUpdatesCheckBox = addCheckBox(m_NotificationsPage, "Software updates", 92);
            this.m_SoftwareUpdatesCheckBox.Name = "m_SoftwareUpdatesCheckBox";
            this.m_ErrorsCheckBox = addCheckBox(m_NotificationsPage, "Errors", 114);
            this.m_ErrorsCheckBox.Name = "m_ErrorsCheckBox";
            this.m_CallsPeriod = addRow(m_NotificationsPage, "Check calls every (s):", createPeriod(), 140, 80);
            this.m_CallsPeriod.Name = "m_CallsPeriod";
            this.m_SmsPeriod = addRow(m_NotificationsPage, "Check SMS every (s):", createPeriod(), 166, 80);
            this.m_SmsPeriod.Name = "m_SmsPeriod";
            this.m_UpdatesPeriod = addRow(m_NotificationsPage, "Check updates every (s):", createPeriod(), 192, 80);
            this.m_UpdatesPeriod.Name = "m_UpdatesPeriod";
            this.m_CallSoundTextBox = addRow(m_NotificationsPage, "New call sound file:", new TextBox(), 218, 220);
            this.m_CallSoundTextBox.Name = "m_CallSoundTextBox";
            this.m_SmsSoundTextBox = addRow(m_NotificationsPage, "New SMS sound file:", new TextBox(), 244, 220);
            this.m_SmsSoundTextBox.Name = "m_SmsSoundTextBox";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.m_OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.m_CancelButton;
            this.ClientSize = new System.Drawing.Size(434, 372);
            this.Controls.Add(this.m_AccountTabButton);
            this.Controls.Add(this.m_NotificationsTabButton);
            this.Controls.Add(this.m_Pages);
            this.Controls.Add(this.m_OkButton);
            this.Controls.Add(this.m_CancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dorvilor: Settings";
            this.m_Pages.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
