using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Commons
{
    /// <summary>
    /// Makes a call or sends an SMS to a number picked from the contacts and recent numbers. The
    /// two sides are pages of a TablessControl, switched by the Call and SMS buttons on top.
    /// </summary>
    public class CallSmsForm : Form
    {
        private AppContext m_Context = null;

        private System.ComponentModel.IContainer components = null;
        private Label m_NumberLabel;
        private ContactsCombo m_ContactsCombo;
        private Button m_CallTabButton;
        private Button m_SmsTabButton;
        private TablessControl m_Pages;
        private TabPage m_CallPage;
        private TabPage m_SmsPage;
        private Button m_CallButton;
        private Label m_CallInfoLabel;
        private TextBox m_SmsTextBox;
        private Label m_CharCountLabel;
        private Button m_SendButton;
        private Button m_CloseButton;

        public CallSmsForm(AppContext context, Contact contact, int phoneIdx, bool forSms)
        {
            m_Context = context;

            InitializeComponent();

            m_ContactsCombo.Init(context);
            m_ContactsCombo.RefreshList();
            if (contact != null)
            {
                // The number is then one of the contact's phones, picked from the list.
                m_ContactsCombo.FilterList(contact);
                m_ContactsCombo.DropDownOnly = true;
                // An index outside the contact's phones leaves the number unpicked.
                if (phoneIdx >= 0 && phoneIdx < contact.Phones.Count)
                {
                    m_ContactsCombo.SetContactPhone(contact, phoneIdx);
                }
            }
            showPage(forSms);
            // Sets the counter and disables Send while the text is empty. The handler does not use
            // its arguments.
            onSmsTextChanged(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void showPage(bool sms)
        {
            m_Pages.SelectedTab = sms ? m_SmsPage : m_CallPage;
            m_CallTabButton.BackColor = sms ? Color.WhiteSmoke : Color.White;
            m_SmsTabButton.BackColor = sms ? Color.White : Color.WhiteSmoke;
            // The SMS page has no accept button, so Return in the text box never places a call.
            AcceptButton = sms ? null : m_CallButton;
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            // Buttons are told apart by the Tag strings set in InitializeComponent.
            switch ((string)((Button)sender).Tag)
            {
                case "CallTab":
                    showPage(false);
                    break;
                case "SmsTab":
                    showPage(true);
                    break;
                case "Call":
                    doCall();
                    break;
                case "Send":
                    doSend();
                    break;
                case "Close":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Counts as SmsForm's reply does: line breaks are not counted, and text past 160
        /// characters is cut.
        /// </summary>
        private void onSmsTextChanged(object sender, EventArgs e)
        {
            // Line breaks stay in the text but are left out of the count.
            int count = m_SmsTextBox.Text.Replace("\n", "").Replace("\r", "").Length;
            if (count > 160)
            {
                // The excess is cut from the end of the raw text. Example: 170 characters holding
                // one "\r\n" count 168, so 8 are cut and 162 remain, 160 of them counted. Setting
                // Text raises TextChanged and runs this handler again.
                m_SmsTextBox.Text = m_SmsTextBox.Text.Substring(0, m_SmsTextBox.Text.Length - (count - 160));
                // Assigning Text moves the caret to the start, so it is put back at the end for
                // typing to go on.
                m_SmsTextBox.SelectionStart = m_SmsTextBox.Text.Length;
                count = 160;
            }
            // Shows the characters left. Example: 150 counted gives "10/160".
            m_CharCountLabel.Text = (160 - count).ToString() + "/160";
            m_SendButton.Enabled = (count > 0);
        }

        private void lockForm(bool locked)
        {
            m_CallButton.Enabled = !locked;
            m_SendButton.Enabled = !locked && m_SmsTextBox.Text.Length > 0;
        }

        /// <summary>
        /// The contact's phone when one is picked, else the number typed.
        /// </summary>
        private string getNumber()
        {
            Contact contact = m_ContactsCombo.GetContact();
            // With a contact picked, the number comes from its phone at the index chosen in the
            // combo.
            return (contact != null) ? contact.Phones[m_ContactsCombo.GetContactPhoneIdx()].Number : m_ContactsCombo.GetPhoneNumber();
        }

        private bool checkNumber(string number)
        {
            // The check runs on the trimmed number, so input that trims to blank is refused.
            if (string.IsNullOrWhiteSpace(StringUtils.TrimPhone(number)))
            {
                MessageBox.Show("Please, enter the phone number.", Text);
                return false;
            }
            return true;
        }

        private void doCall()
        {
            // The number and contact are read here on the UI thread, because the task below must
            // not touch the controls.
            string number = getNumber();
            Contact contact = m_ContactsCombo.GetContact();
            if (!checkNumber(number))
                return;

            // Locking keeps a second click from starting another call while this one runs.
            lockForm(true);
            m_CallInfoLabel.Text = "Calling " + StringUtils.FormatPhone(number) + " ...";
            Task.Factory.StartNew(() =>
            {
                PhoneCall call = new PhoneCallProcessor(m_Context).PlaceCall(contact, number);
                // A null call means placing it failed, so the form is unlocked for another try.
                if (call != null)
                {
                    FormUtils.InvokeIfRequired(this, form => Close());
                }
                else
                {
                    FormUtils.InvokeIfRequired(this, form =>
                    {
                        m_CallInfoLabel.Text = "";
                        lockForm(false);
                    });
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void doSend()
        {
            string number = getNumber();
            // The text is read before the task, for the same reason as in doCall.
            string text = m_SmsTextBox.Text;
            if (!checkNumber(number))
                return;

            lockForm(true);
            Task.Factory.StartNew(() =>
            {
                if (new SmsProcessor(m_Context).SendSMS(m_Context.GetSmsLine(), number, text))
                {
                    // The number is kept as the last one only after a successful send.
                    m_Context.SetLastNumber(number);
                    FormUtils.InvokeIfRequired(this, form => Close());
                    MessageBox.Show("SMS message has been successfully sent.");
                }
                else
                {
                    FormUtils.InvokeIfRequired(this, form => lockForm(false));
                }
            }, TaskCreationOptions.LongRunning);
        }

        private Button createButton(string tag, string text, int x, int y, int width)
        {
            var button = new Button();
            button.BackColor = System.Drawing.Color.WhiteSmoke;
            button.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            button.Location = new System.Drawing.Point(x, y);
            button.Name = "m_" + tag + "Button";
            button.Size = new System.Drawing.Size(width, 30);
            // onButtonClick switches on this tag, so the tags given here must match its cases.
            button.Tag = tag;
            button.Text = text;
            button.UseVisualStyleBackColor = false;
            button.Click += new System.EventHandler(this.onButtonClick);
            return button;
        }

        private void InitializeComponent()
        {
            this.m_CallTabButton = createButton("CallTab", "Call", 20, 12, 100);
            this.m_SmsTabButton = createButton("SmsTab", "SMS", 119, 12, 100);
            this.m_NumberLabel = new System.Windows.Forms.Label();
            this.m_ContactsCombo = new Commons.ContactsCombo();
            this.m_Pages = new Commons.TablessControl();
            this.m_CallPage = new System.Windows.Forms.TabPage();
            this.m_SmsPage = new System.Windows.Forms.TabPage();
            this.m_CallButton = createButton("Call", "Call", 300, 80, 90);
            this.m_CallInfoLabel = new System.Windows.Forms.Label();
            this.m_SmsTextBox = new System.Windows.Forms.TextBox();
            this.m_CharCountLabel = new System.Windows.Forms.Label();
            this.m_SendButton = createButton("Send", "Send", 300, 80, 90);
            this.m_CloseButton = createButton("Close", "Close", 322, 310, 90);
            this.m_Pages.SuspendLayout();
            this.m_CallPage.SuspendLayout();
            this.m_SmsPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_NumberLabel
            // 
            this.m_NumberLabel.AutoSize = true;
            this.m_NumberLabel.Location = new System.Drawing.Point(20, 58);
            this.m_NumberLabel.Name = "m_NumberLabel";
            this.m_NumberLabel.Text = "Phone number:";
            // 
            // m_ContactsCombo
            // 
            this.m_ContactsCombo.Location = new System.Drawing.Point(20, 76);
            this.m_ContactsCombo.Name = "m_ContactsCombo";
            this.m_ContactsCombo.Size = new System.Drawing.Size(392, 26);
            this.m_ContactsCombo.TabIndex = 0;
            // 
            // m_Pages
            // 
            this.m_Pages.Controls.Add(this.m_CallPage);
            this.m_Pages.Controls.Add(this.m_SmsPage);
            this.m_Pages.Location = new System.Drawing.Point(16, 110);
            this.m_Pages.Name = "m_Pages";
            this.m_Pages.Size = new System.Drawing.Size(400, 190);
            this.m_Pages.TabIndex = 1;
            // 
            // m_CallPage
            // 
            this.m_CallPage.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_CallPage.Controls.Add(this.m_CallInfoLabel);
            this.m_CallPage.Controls.Add(this.m_CallButton);
            this.m_CallPage.Name = "m_CallPage";
            this.m_CallPage.Text = "Call";
            // 
            // m_CallInfoLabel
            // 
            this.m_CallInfoLabel.Location = new System.Drawing.Point(4, 20);
            this.m_CallInfoLabel.Name = "m_CallInfoLabel";
            this.m_CallInfoLabel.Size = new System.Drawing.Size(380, 40);
            // 
            // m_SmsPage
            // 
            this.m_SmsPage.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_SmsPage.Controls.Add(this.m_SmsTextBox);
            this.m_SmsPage.Controls.Add(this.m_CharCountLabel);
            this.m_SmsPage.Controls.Add(this.m_SendButton);
            this.m_SmsPage.Name = "m_SmsPage";
            this.m_SmsPage.Text = "SMS";
            this.m_SendButton.Location = new System.Drawing.Point(300, 140);
            // 
            // m_SmsTextBox
            // 
            this.m_SmsTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_SmsTextBox.Location = new System.Drawing.Point(4, 4);
            this.m_SmsTextBox.MaxLength = 1600;
            this.m_SmsTextBox.Multiline = true;
            this.m_SmsTextBox.Name = "m_SmsTextBox";
            this.m_SmsTextBox.Size = new System.Drawing.Size(386, 110);
            this.m_SmsTextBox.TextChanged += new System.EventHandler(this.onSmsTextChanged);
            // 
            // m_CharCountLabel
            // 
            this.m_CharCountLabel.AutoSize = true;
            this.m_CharCountLabel.Location = new System.Drawing.Point(336, 118);
            this.m_CharCountLabel.Name = "m_CharCountLabel";
            this.m_CharCountLabel.Text = "160/160";
            // 
            // CallSmsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(432, 355);
            this.Controls.Add(this.m_CallTabButton);
            this.Controls.Add(this.m_SmsTabButton);
            this.Controls.Add(this.m_NumberLabel);
            this.Controls.Add(this.m_ContactsCombo);
            this.Controls.Add(this.m_Pages);
            this.Controls.Add(this.m_CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CallSmsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dorvilor: Make Call / Send SMS";
            this.m_Pages.ResumeLayout(false);
            this.m_CallPage.ResumeLayout(false);
            this.m_SmsPage.ResumeLayout(false);
            this.m_SmsPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
