/*
 * Shows an error pop-up with the notification's message and, depending on its Buttons value, one
 * action button for sending a report or editing settings. initialize sets that button's text and
 * tag, or hides it, and copies the message into the text box. The action and close buttons both
 * run onButtonClick, which picks the work from the tag, marks the notification processed and
 * passes Processed or Closed to invokeClose. Report sending and the settings dialog run on
 * long-running background tasks, so the click returns without waiting for them.
 */
using static GarteTor.EventNotifier;
using System;
using System.Windows.Forms;
using Commons;
using log4net;
using System.Threading.Tasks;

namespace GarteTor
{
    public class ErrorNotificationControl : NotificationControl
    {
        public ErrorNotificationControl()
        {
            m_Logger = LogManager.GetLogger(typeof(ErrorNotificationControl));

            InitializeComponent();
        }

        protected override void initialize()
        {
            // Assumes the notification is an ErrorNotification; any other type makes the Buttons
            // access throw.
            ErrorNotification notification = Notification as ErrorNotification;

            if (notification.Buttons == Commons.ErrorProcessor.Buttons.Report)
            {
                m_ActionButton.Text = "Send Report";
                m_ActionButton.Tag = "SendReport";
            }
            else if (notification.Buttons == Commons.ErrorProcessor.Buttons.Settings)
            {
                m_ActionButton.Text = "Edit Settings ...";
                m_ActionButton.Tag = "EditSettings";
            }
            else
            {
                // Any other Buttons value leaves only the close button, so the designer's
                // placeholder text is never seen.
                m_ActionButton.Visible = false;
            }

            // Only a visible button is moved; the close button's right edge is 325 + 20 = 345, so
            // a 97-pixel-wide button gets Left 248.
            if (m_ActionButton.Visible)
            {
                // Right-aligns the action button with the close button; AutoSize has already sized
                // it for the new text.
                m_ActionButton.Left = m_CloseButton.Right - m_ActionButton.Width;
            }

            m_ErrorTextBox.Text = notification.ErrorMessage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            // Only the two buttons subscribe to this handler in InitializeComponent, so the cast
            // holds for every sender.
            Button button = (Button)sender;
            // Stays Processed for the two action tags; any other tag switches it to Closed.
            NotificationForm.FormResult result = NotificationForm.FormResult.Processed;

            // Tags set in initialize pick the action; the close button's "Close" tag and the
            // designer's "Action" tag fall to the default and report Closed.
            switch ((string)button.Tag)
            {
                case "SendReport":
                    doSendReport();
                    break;

                case "EditSettings":
                    doEditSettings();
                    break;
                default:
                    result = NotificationForm.FormResult.Closed;
                    break;
            }

            // Marked processed on every button, including close, before the close request is
            // raised.
            Notification.IsProcessed = true;

            invokeClose(result);
        }

        private void doSendReport()
        {
            // Runs on a background task so sending the report does not block the UI thread; the
            // message box is shown from that task.
            Task.Factory.StartNew(() =>
            {
                bool sent = ReportUtils.SendErrorReport(Context);

                MessageBox.Show(sent ? "Error Report has been successfully sent" : "Error Report could not be sent");

            }, TaskCreationOptions.LongRunning);
        }

        private void doEditSettings()
        {
            // The error text is read on the UI thread; the settings dialog opens on a background task.
            string errorText = m_ErrorTextBox.Text;
            // The task's bool result is never read, so onButtonClick goes on to invokeClose
            // without waiting for the dialog.
            Task.Factory.StartNew<bool>(() => Context.GetFormsUIProvider().OpenSettingsForm(errorText, false), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// AutoSize with GrowAndShrink on the action button lets its width follow the text that
        /// initialize sets later.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorNotificationControl));
            this.label2 = new System.Windows.Forms.Label();
            this.m_ErrorTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_CloseButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_ActionButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(40, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(181, 15);
            this.label2.TabIndex = 10;
            this.label2.Text = "Sorry, an error has occured";
            // 
            // m_ErrorTextBox
            // 
            this.m_ErrorTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_ErrorTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ErrorTextBox.Location = new System.Drawing.Point(9, 40);
            this.m_ErrorTextBox.Multiline = true;
            this.m_ErrorTextBox.Name = "m_ErrorTextBox";
            this.m_ErrorTextBox.Size = new System.Drawing.Size(231, 30);
            this.m_ErrorTextBox.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(37, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 24);
            this.label1.TabIndex = 9;
            this.label1.Text = "Error";
            // 
            // m_CloseButton
            // 
            this.m_CloseButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_CloseButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.m_CloseButton.FlatAppearance.BorderSize = 0;
            this.m_CloseButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.m_CloseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.m_CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CloseButton.Image = ((System.Drawing.Image)(resources.GetObject("m_CloseButton.Image")));
            this.m_CloseButton.Location = new System.Drawing.Point(325, 3);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(20, 20);
            this.m_CloseButton.TabIndex = 7;
            this.m_CloseButton.TabStop = false;
            this.m_CloseButton.Tag = "Close";
            this.m_CloseButton.UseVisualStyleBackColor = true;
            this.m_CloseButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(6, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(30, 30);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // m_ActionButton
            // 
            this.m_ActionButton.AutoSize = true;
            this.m_ActionButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_ActionButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.m_ActionButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.m_ActionButton.FlatAppearance.BorderSize = 0;
            this.m_ActionButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ActionButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ActionButton.ForeColor = System.Drawing.Color.MediumBlue;
            this.m_ActionButton.Location = new System.Drawing.Point(246, 47);
            this.m_ActionButton.Name = "m_ActionButton";
            this.m_ActionButton.Size = new System.Drawing.Size(97, 25);
            this.m_ActionButton.TabIndex = 11;
            this.m_ActionButton.Tag = "Action";
            this.m_ActionButton.Text = "Edit Settings ...";
            this.m_ActionButton.UseVisualStyleBackColor = true;
            this.m_ActionButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // ErrorNotificationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_ErrorTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_CloseButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_ActionButton);
            this.Name = "ErrorNotificationControl";
            this.Size = new System.Drawing.Size(348, 73);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_ErrorTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_CloseButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// initialize replaces its designer text and "Action" tag, or hides it.
        /// </summary>
        private System.Windows.Forms.Button m_ActionButton;
        private System.ComponentModel.IContainer components = null;
    }
}
