/*
 * Shows one received SMS and lets the user act on it. The constructor copies the message's date,
 * text, line and contact into the designer-built controls. Every action button goes through one
 * click handler, which picks the action by the button's Tag. Sending and deleting run on a
 * background task through the form's own SmsProcessor; Delete and Reply stay locked until the
 * result comes back, and then the form either closes or unlocks through a call back onto the UI
 * thread. Creating or opening a contact replaces m_Message.Contact and redraws the contact area.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Commons
{
    /// <summary>
    /// Window for one received SMS. It shows the sender, the line and the text, and lets the user
    /// reply, delete, view the conversation or open or create the contact.
    /// </summary>
    public class SmsForm : Form
    {
        private AppContext m_Context = null;
        /// <summary>
        /// Each form builds its own processor from the context; its SendSMS and DeleteSMS are only
        /// called from worker tasks.
        /// </summary>
        private SmsProcessor m_Processor = null;
        /// <summary>
        /// Only the constructor tests this for null; the action methods read its fields directly.
        /// </summary>
        private SmsMessage m_Message = null;

        private System.ComponentModel.IContainer components = null;
        private Button m_CloseButton;
        private Button m_DeleteButton;
        private Button m_AnswerButton;
        private Button m_OpenListButton;
        private Label m_ReceivedLabel;
        private Label m_ContactLine1label;
        private ContactPhoneLabel m_ContactLine2label;
        private Button m_ContactButton;
        private Label m_LineLabel;
        private TextBox m_MessageTextBox;
        private TextBox m_AnswerTextBox;
        private Label m_CharCountLabel;
        private Label label1;
        private PictureBox pictureBox1;
        private Label label2;
        private Label label3;

        public SmsForm(AppContext context, SmsMessage message)
        {
            m_Context = context;
            m_Message = message;
            m_Processor = new SmsProcessor(context);

            // The controls must exist before the message fields below are written into them.
            InitializeComponent();

            // With a null message, the designer placeholder texts stay in place.
            if (m_Message != null)
            {
                // The text is set before Left is computed, because the AutoSize width follows the
                // new text.
                m_ReceivedLabel.Text = "Received " + DateTimeUtils.Format(m_Message.Date);
                // The label is AutoSize, so its width follows the date text; this keeps its right
                // edge aligned with the contact button.
                m_ReceivedLabel.Left = m_ContactButton.Right - m_ReceivedLabel.Width;

                // The order matters. CRLF is first collapsed to LF so that every LF, including
                // bare ones, becomes exactly one Environment.NewLine; reversing the steps would
                // double CRLF breaks.
                m_MessageTextBox.Text = m_Message.Text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                Size textSize = TextRenderer.MeasureText(m_MessageTextBox.Text, m_MessageTextBox.Font);
                // A scrollbar is shown only when the measured text is taller than the box.
                m_MessageTextBox.ScrollBars = (textSize.Height > m_MessageTextBox.Height) ? ScrollBars.Vertical : ScrollBars.None;

                m_LineLabel.Text = StringUtils.FormatPhone(m_Message.Line);

                // Fills both contact labels and sets the contact button's caption to match.
                updateContactInfo();
            }
        }

        /// <summary>
        /// The message box has no border of its own, so a silver frame is painted around it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle r = m_MessageTextBox.Bounds;
            // The rectangle grows by 2 pixels on the left and right and by 1 on the top and
            // bottom. With the designer bounds (23,114) and 488x77, it becomes (21,113) and
            // 492x79; the next line makes the width 491.
            r.Inflate(2, 1);
            // DrawRectangle covers Width + 1 pixels, so one is taken off to keep the frame
            // symmetric.
            r.Width -= 1;
            e.Graphics.DrawRectangle(Pens.Silver, r);
        }

        /// <summary>
        /// Called from the constructor and again after doContactAction, so it must fully overwrite
        /// every label it touches.
        /// </summary>
        private void updateContactInfo()
        {
            // The second line is cleared first so no phone from a previous contact stays visible.
            m_ContactLine2label.Text = "";
            if (m_Message.Contact != null)
            {
                m_ContactLine1label.Text = m_Message.Contact.Name;
                // A known contact shows its phone entry that matches SenderPhone; an unknown
                // sender shows PeerPhone as a plain number.
                m_ContactLine2label.SetContactPhone(m_Message.Contact.FindPhone(m_Message.SenderPhone));
                m_ContactButton.Text = "Open Contact";
            }
            else
            {
                m_ContactLine1label.Text = "Unknown";
                m_ContactLine2label.SetPhoneNumber(m_Message.PeerPhone);
                m_ContactButton.Text = "Create Contact";
            }
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            // Buttons are told apart by the Tag strings set in InitializeComponent; an unknown tag
            // does nothing.
            Button btn = (Button)sender;
            // Every button wired to this handler has a string Tag set in InitializeComponent.
            string tag = (string)btn.Tag;
            switch (tag)
            {
                case "Contact":
                    doContactAction();
                    break;
                case "Answer":
                    doAnswerMessage();
                    break;
                case "Delete":
                    doDeleteMessage();
                    break;
                case "List":
                    doOpenList();
                    break;
                case "Close":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Runs on every change to the text, including changes made by this handler itself.
        /// </summary>
        private void onAnswerTextBoxChanged(object sender, EventArgs e)
        {
            // Line breaks do not count toward the 160-character limit.
            string text = m_AnswerTextBox.Text.Replace("\n", "").Replace("\r", "");
            // Only the count skips CR and LF; the raw text keeps them.
            int count = text.Length;
            if (count > 0)
            {
                if (count > 160)
                {
                    // Characters over the limit are cut from the end of the raw text. For example,
                    // 165 counted characters loses its last 5. Setting Text raises this handler
                    // again, which repeats the cut until the count is 160 or less.
                    m_AnswerTextBox.Text = m_AnswerTextBox.Text.Substring(0, m_AnswerTextBox.Text.Length - (count - 160));
                    // The count is clamped so the label shows 0/160 right after a cut.
                    count = 160;
                }

                m_AnswerButton.Enabled = true;

                m_CharCountLabel.Visible = true;
                // The label shows the characters left, so a 150-character reply shows "10/160".
                m_CharCountLabel.Text = (160 - count).ToString() + "/160";
                // Left is set after Text so the AutoSize width is current and the label ends at
                // the text box's right edge.
                m_CharCountLabel.Left = m_AnswerTextBox.Right - m_CharCountLabel.Width;

                Size textSize = TextRenderer.MeasureText(m_AnswerTextBox.Text, m_AnswerTextBox.Font);
                m_AnswerTextBox.ScrollBars = (textSize.Height > m_AnswerTextBox.Height) ? ScrollBars.Vertical : ScrollBars.None;
                // This keeps the caret visible after a resize or a cut.
                m_AnswerTextBox.ScrollToCaret();
            }
            else
            {
                m_AnswerTextBox.ScrollBars = ScrollBars.None;
                // With empty text Reply is disabled, so the button cannot send an empty string.
                m_AnswerButton.Enabled = false;
                m_CharCountLabel.Visible = false;
            }
        }

        /// <summary>
        /// An existing contact is opened by EntryId; otherwise a new-contact form is opened with
        /// PeerPhone. A null return leaves the message and labels unchanged.
        /// </summary>
        private void doContactAction()
        {
            Contact contact = null;
            if (m_Message.Contact != null)
            {
                contact = m_Context.GetFormsUIProvider().OpenContactForm(m_Message.Contact.EntryId);
            }
            else
            {
                contact = m_Context.GetFormsUIProvider().OpenCreateContactForm(m_Message.PeerPhone, null);
            }

            if (contact != null)
            {
                // The returned contact replaces the old one, so the labels refresh and the button
                // switches to "Open Contact".
                m_Message.Contact = contact;
                updateContactInfo();
            }
        }

        private void lockForm()
        {
            m_DeleteButton.Enabled = false;
            m_AnswerButton.Enabled = false;
            m_AnswerTextBox.ReadOnly = true;
        }

        /// <summary>
        /// Undoes lockForm; it runs on the UI thread only after a send or delete has failed.
        /// </summary>
        private void unlockForm()
        {
            m_DeleteButton.Enabled = true;
            m_AnswerButton.Enabled = true;
            m_AnswerTextBox.ReadOnly = false;
        }

        private void doAnswerMessage()
        {
            // The text is read here on the UI thread, so the worker task never touches the text
            // box.
            string data = m_AnswerTextBox.Text;
            // Reply is enabled for any non-empty text, so whitespace-only replies reach this
            // check.
            if (string.IsNullOrWhiteSpace(data))
            {
                DialogResult res = MessageBox.Show("Do you really want to send empty message?", "Send SMS", MessageBoxButtons.YesNo);
                if (res == DialogResult.No)
                    return;
            }

            // Delete and Reply stay disabled while the request runs, so the same action cannot be
            // started twice.
            lockForm();
            Task.Factory.StartNew(() =>
            {
                // The lambda captures m_Message and data; the result of SendSMS decides whether
                // the form closes or unlocks.
                if (m_Processor.SendSMS(m_Message.Line, m_Message.PeerPhone, data))
                {
                    // Close must run on the UI thread. The success message is then shown from the
                    // worker thread.
                    FormUtils.InvokeIfRequired(this, form => Close());
                    MessageBox.Show("SMS message has been successfully sent.");
                }
                else
                {
                    // On failure the form becomes usable again so the user can retry.
                    FormUtils.InvokeIfRequired(this, form => unlockForm());
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void doDeleteMessage()
        {
            // Nothing is locked or sent unless the user answers Yes.
            if (MessageBox.Show("Do you really want to delete selected message?", "Delete SMS", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                lockForm();
                Task.Factory.StartNew(() =>
                {
                    // The message is deleted by its line and Id. On success the form closes, the
                    // same as after a send.
                    if (m_Processor.DeleteSMS(m_Message.Line, m_Message.Id))
                    {
                        FormUtils.InvokeIfRequired(this, form => Close());
                        MessageBox.Show("SMS message has been successfully deleted.");
                    }
                    else
                    {
                        FormUtils.InvokeIfRequired(this, form => unlockForm());
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        private void doOpenList()
        {
            // The history form opens for this sender and line, and this form stays open.
            m_Context.GetFormsUIProvider().OpenHistoryForm(m_Message.SenderPhone, m_Message.Line);
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created components; it is null when there are none.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. The Tag of each action button matches a case in
        /// onButtonClick, and all of these buttons share that handler. Close also sets DialogResult
        /// to OK, Reply starts disabled until text is typed, and the reply box takes at most 1600
        /// characters before the 160-character cut.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmsForm));
            this.m_CloseButton = new System.Windows.Forms.Button();
            this.m_DeleteButton = new System.Windows.Forms.Button();
            this.m_AnswerButton = new System.Windows.Forms.Button();
            this.m_OpenListButton = new System.Windows.Forms.Button();
            this.m_ReceivedLabel = new System.Windows.Forms.Label();
            this.m_ContactLine1label = new System.Windows.Forms.Label();
            this.m_ContactButton = new System.Windows.Forms.Button();
            this.m_LineLabel = new System.Windows.Forms.Label();
            this.m_MessageTextBox = new System.Windows.Forms.TextBox();
            this.m_AnswerTextBox = new System.Windows.Forms.TextBox();
            this.m_CharCountLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_ContactLine2label = new Commons.ContactPhoneLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_CloseButton
            // 
            this.m_CloseButton.AutoSize = true;
            this.m_CloseButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_CloseButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CloseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_CloseButton.ForeColor = System.Drawing.Color.Black;
            this.m_CloseButton.Location = new System.Drawing.Point(362, 324);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(75, 30);
            this.m_CloseButton.TabIndex = 4;
            this.m_CloseButton.Tag = "Close";
            this.m_CloseButton.Text = "Close";
            this.m_CloseButton.UseVisualStyleBackColor = false;
            this.m_CloseButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_DeleteButton
            // 
            this.m_DeleteButton.AutoSize = true;
            this.m_DeleteButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_DeleteButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_DeleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_DeleteButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_DeleteButton.ForeColor = System.Drawing.Color.Black;
            this.m_DeleteButton.Location = new System.Drawing.Point(22, 324);
            this.m_DeleteButton.Name = "m_DeleteButton";
            this.m_DeleteButton.Size = new System.Drawing.Size(62, 30);
            this.m_DeleteButton.TabIndex = 2;
            this.m_DeleteButton.Tag = "Delete";
            this.m_DeleteButton.Text = "Delete";
            this.m_DeleteButton.UseVisualStyleBackColor = false;
            this.m_DeleteButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_AnswerButton
            // 
            this.m_AnswerButton.AutoSize = true;
            this.m_AnswerButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_AnswerButton.Enabled = false;
            this.m_AnswerButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_AnswerButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_AnswerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_AnswerButton.ForeColor = System.Drawing.Color.Black;
            this.m_AnswerButton.Location = new System.Drawing.Point(452, 324);
            this.m_AnswerButton.Name = "m_AnswerButton";
            this.m_AnswerButton.Size = new System.Drawing.Size(60, 30);
            this.m_AnswerButton.TabIndex = 5;
            this.m_AnswerButton.Tag = "Answer";
            this.m_AnswerButton.Text = "Reply";
            this.m_AnswerButton.UseVisualStyleBackColor = false;
            this.m_AnswerButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_OpenListButton
            // 
            this.m_OpenListButton.AutoSize = true;
            this.m_OpenListButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_OpenListButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_OpenListButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_OpenListButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_OpenListButton.ForeColor = System.Drawing.Color.Black;
            this.m_OpenListButton.Location = new System.Drawing.Point(99, 324);
            this.m_OpenListButton.Name = "m_OpenListButton";
            this.m_OpenListButton.Size = new System.Drawing.Size(143, 30);
            this.m_OpenListButton.TabIndex = 3;
            this.m_OpenListButton.Tag = "List";
            this.m_OpenListButton.Text = "View Conversation";
            this.m_OpenListButton.UseVisualStyleBackColor = false;
            this.m_OpenListButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_ReceivedLabel
            // 
            this.m_ReceivedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ReceivedLabel.AutoSize = true;
            this.m_ReceivedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ReceivedLabel.ForeColor = System.Drawing.Color.DimGray;
            this.m_ReceivedLabel.Location = new System.Drawing.Point(442, 9);
            this.m_ReceivedLabel.Name = "m_ReceivedLabel";
            this.m_ReceivedLabel.Size = new System.Drawing.Size(67, 16);
            this.m_ReceivedLabel.TabIndex = 11;
            this.m_ReceivedLabel.Text = "Received";
            // 
            // m_ContactLine1label
            // 
            this.m_ContactLine1label.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactLine1label.ForeColor = System.Drawing.Color.Black;
            this.m_ContactLine1label.Location = new System.Drawing.Point(67, 22);
            this.m_ContactLine1label.Name = "m_ContactLine1label";
            this.m_ContactLine1label.Size = new System.Drawing.Size(288, 23);
            this.m_ContactLine1label.TabIndex = 13;
            this.m_ContactLine1label.Text = "Jane Sample";
            // 
            // m_ContactButton
            // 
            this.m_ContactButton.AutoSize = true;
            this.m_ContactButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_ContactButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_ContactButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ContactButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactButton.ForeColor = System.Drawing.Color.Black;
            this.m_ContactButton.Location = new System.Drawing.Point(391, 36);
            this.m_ContactButton.Name = "m_ContactButton";
            this.m_ContactButton.Size = new System.Drawing.Size(120, 30);
            this.m_ContactButton.TabIndex = 6;
            this.m_ContactButton.Tag = "Contact";
            this.m_ContactButton.Text = "Create Contact";
            this.m_ContactButton.UseVisualStyleBackColor = false;
            this.m_ContactButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_LineLabel
            // 
            this.m_LineLabel.AutoSize = true;
            this.m_LineLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_LineLabel.ForeColor = System.Drawing.Color.Firebrick;
            this.m_LineLabel.Location = new System.Drawing.Point(51, 78);
            this.m_LineLabel.Name = "m_LineLabel";
            this.m_LineLabel.Size = new System.Drawing.Size(16, 16);
            this.m_LineLabel.TabIndex = 17;
            this.m_LineLabel.Text = "rr";
            // 
            // m_MessageTextBox
            // 
            this.m_MessageTextBox.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_MessageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_MessageTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_MessageTextBox.ForeColor = System.Drawing.Color.Black;
            this.m_MessageTextBox.Location = new System.Drawing.Point(23, 114);
            this.m_MessageTextBox.Multiline = true;
            this.m_MessageTextBox.Name = "m_MessageTextBox";
            this.m_MessageTextBox.ReadOnly = true;
            this.m_MessageTextBox.Size = new System.Drawing.Size(488, 77);
            this.m_MessageTextBox.TabIndex = 18;
            this.m_MessageTextBox.Text = "sdds";
            // 
            // m_AnswerTextBox
            // 
            this.m_AnswerTextBox.BackColor = System.Drawing.Color.White;
            this.m_AnswerTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_AnswerTextBox.ForeColor = System.Drawing.Color.Black;
            this.m_AnswerTextBox.Location = new System.Drawing.Point(21, 213);
            this.m_AnswerTextBox.MaxLength = 1600;
            this.m_AnswerTextBox.Multiline = true;
            this.m_AnswerTextBox.Name = "m_AnswerTextBox";
            this.m_AnswerTextBox.Size = new System.Drawing.Size(492, 83);
            this.m_AnswerTextBox.TabIndex = 1;
            this.m_AnswerTextBox.TextChanged += new System.EventHandler(this.onAnswerTextBoxChanged);
            // 
            // m_CharCountLabel
            // 
            this.m_CharCountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_CharCountLabel.AutoSize = true;
            this.m_CharCountLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_CharCountLabel.Location = new System.Drawing.Point(459, 299);
            this.m_CharCountLabel.Name = "m_CharCountLabel";
            this.m_CharCountLabel.Size = new System.Drawing.Size(52, 15);
            this.m_CharCountLabel.TabIndex = 20;
            this.m_CharCountLabel.Text = "160/160";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.Firebrick;
            this.label1.Location = new System.Drawing.Point(19, 78);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 16);
            this.label1.TabIndex = 21;
            this.label1.Text = "Line:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(21, 13);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 68);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 22;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 197);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 13);
            this.label2.TabIndex = 23;
            this.label2.Text = "Reply:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 99);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(53, 13);
            this.label3.TabIndex = 24;
            this.label3.Text = "Message:";
            // 
            // m_ContactLine2label
            // 
            this.m_ContactLine2label.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactLine2label.ForeColor = System.Drawing.Color.Black;
            this.m_ContactLine2label.Location = new System.Drawing.Point(67, 50);
            this.m_ContactLine2label.Name = "m_ContactLine2label";
            this.m_ContactLine2label.Size = new System.Drawing.Size(295, 23);
            this.m_ContactLine2label.TabIndex = 14;
            this.m_ContactLine2label.Text = "1234567890";
            this.m_ContactLine2label.TypeFontSizeDelta = 2F;
            // 
            // SmsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(535, 372);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_ReceivedLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_CharCountLabel);
            this.Controls.Add(this.m_AnswerTextBox);
            this.Controls.Add(this.m_MessageTextBox);
            this.Controls.Add(this.m_LineLabel);
            this.Controls.Add(this.m_ContactButton);
            this.Controls.Add(this.m_ContactLine2label);
            this.Controls.Add(this.m_ContactLine1label);
            this.Controls.Add(this.m_OpenListButton);
            this.Controls.Add(this.m_AnswerButton);
            this.Controls.Add(this.m_DeleteButton);
            this.Controls.Add(this.m_CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SmsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dorvilor: SMS Message";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
