/*
 * Shows one SMS message as a notification card. The base Initialize sets Context and Notification
 * and then calls initialize, which fills the labels from the message and subscribes to its
 * ContactChanged event; each change refreshes the contact labels. When the parent form closes,
 * terminate removes that subscription. Either button marks the notification processed and raises
 * Close, and View Message also opens the message form on a background task.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using Commons;

namespace GarteTor
{
    public class SmsNotificationControl : NotificationControl
    {
        private Label m_MessageTextBox;
        private ContactPhoneLabel m_ContactPhoneLabel;
        private Button m_ViewMessageButton;
        private Label m_ContactNameLabel;
        private PictureBox pictureBox1;
        private Label m_ReceivedLabel;
        private Label label1;
        private Button m_CloseButton;

        /// <summary>
        /// Stays null if initialize throws before assigning it; FormClosed is hooked before
        /// initialize runs, so terminate can still run and must check for null.
        /// </summary>
        private SmsMessage m_Message = null;
        private System.ComponentModel.IContainer components = null;
    
        public SmsNotificationControl()
        {
            // The base constructor leaves m_Logger null, so each subclass sets its own logger
            // here.
            m_Logger = log4net.LogManager.GetLogger(typeof(SmsNotificationControl));
            InitializeComponent();
        }

        protected override void initialize()
        {        
            // The notification must be an SmsNotification; any other type makes the cast null and
            // this line throws.
            m_Message = (Notification as SmsNotification).Message;
            m_Message.ContactChanged += new EventHandler(onMessageContactChanged);

            updateContactInfo();
            
            m_ReceivedLabel.Text = DateTimeUtils.Format(m_Message.Date);
            m_MessageTextBox.Text = m_Message.Text;
        }
        
        protected override void terminate()
        {
            if(m_Message != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in initialize.
                m_Message.ContactChanged -= new EventHandler(onMessageContactChanged);
            }
        }
    
        /// <summary>
        /// Called from initialize and on every ContactChanged, so it must fully overwrite what an
        /// earlier call showed; clearing the phone label first serves that.
        /// </summary>
        private void updateContactInfo()
        {
            m_ContactPhoneLabel.Text = "";
            
            if(m_Message.Contact != null)
            {
                m_ContactNameLabel.Text = m_Message.Contact.Name;                        
                // The designer sets 2, so a known contact drops the type font size delta to 0. The
                // unknown branch leaves the delta as it was.
                m_ContactPhoneLabel.TypeFontSizeDelta = 0;
                m_ContactPhoneLabel.SetContactPhone(m_Message.Contact.FindPhone(m_Message.SenderPhone));
            }
            else
            {
                m_ContactNameLabel.Text = "Unknown";
                // With no contact there is no phone entry to match, so the raw PeerPhone is shown
                // instead of SenderPhone.
                m_ContactPhoneLabel.SetPhoneNumber(m_Message.PeerPhone);
            }
        }
                
        private void onButtonClick(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            NotificationForm.FormResult result = NotificationForm.FormResult.Processed;

            // Buttons are told apart by Tag: only "ViewMessage" gives Processed; any other tag,
            // including "Close", gives Closed.
            switch((string)b.Tag)
            {
                case "ViewMessage":
                {
                    doViewMessage();
                    break;
                }
                default:
                {
                    result = NotificationForm.FormResult.Closed;
                    break;
                }
            }
            
            // Marked processed whichever button was pressed, before subscribers learn of the
            // close.
            Notification.IsProcessed = true;
            invokeClose(result);
        }
               
        private void onMessageContactChanged(object sender, EventArgs e)
        {
            // ContactChanged may be raised off the UI thread, so the labels are updated through
            // the control's thread.
            FormUtils.InvokeIfRequired(this, (SmsNotificationControl ctrl) => updateContactInfo());
        }
        
        private void doViewMessage()
        {
            // The form opens on a long-running task so the click returns and the card closes
            // without waiting for it.
            Task.Factory.StartNew(() => Context.GetFormsUIProvider().OpenSmsMessageForm(m_Message),
                TaskCreationOptions.LongRunning);
        }
        
        /// <summary>
        /// components stays null unless the designer adds container-owned parts, so usually only
        /// the base Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmsNotificationControl));
            this.m_MessageTextBox = new System.Windows.Forms.Label();
            this.m_ContactPhoneLabel = new Commons.ContactPhoneLabel();
            this.m_ViewMessageButton = new System.Windows.Forms.Button();
            this.m_ContactNameLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_ReceivedLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_CloseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_MessageTextBox
            // 
            this.m_MessageTextBox.AutoEllipsis = true;
            this.m_MessageTextBox.Location = new System.Drawing.Point(8, 51);
            this.m_MessageTextBox.Name = "m_MessageTextBox";
            this.m_MessageTextBox.Size = new System.Drawing.Size(235, 27);
            this.m_MessageTextBox.TabIndex = 15;
            this.m_MessageTextBox.Text = "label2\r\nlabel2\r\n";
            // 
            // m_ContactPhoneLabel
            // 
            this.m_ContactPhoneLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactPhoneLabel.ForeColor = System.Drawing.Color.Black;
            this.m_ContactPhoneLabel.Location = new System.Drawing.Point(40, 34);
            this.m_ContactPhoneLabel.Name = "m_ContactPhoneLabel";
            this.m_ContactPhoneLabel.Size = new System.Drawing.Size(260, 18);
            this.m_ContactPhoneLabel.TabIndex = 13;
            this.m_ContactPhoneLabel.Text = "(555) 555-0100";
            this.m_ContactPhoneLabel.TypeFontSizeDelta = 2F;
            // 
            // m_ViewMessageButton
            // 
            this.m_ViewMessageButton.BackColor = System.Drawing.Color.ForestGreen;
            this.m_ViewMessageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ViewMessageButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ViewMessageButton.ForeColor = System.Drawing.Color.White;
            this.m_ViewMessageButton.Location = new System.Drawing.Point(249, 56);
            this.m_ViewMessageButton.Name = "m_ViewMessageButton";
            this.m_ViewMessageButton.Size = new System.Drawing.Size(97, 25);
            this.m_ViewMessageButton.TabIndex = 14;
            this.m_ViewMessageButton.Tag = "ViewMessage";
            this.m_ViewMessageButton.Text = "View Message";
            this.m_ViewMessageButton.UseVisualStyleBackColor = false;
            this.m_ViewMessageButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_ContactNameLabel
            // 
            this.m_ContactNameLabel.AutoSize = true;
            this.m_ContactNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactNameLabel.ForeColor = System.Drawing.Color.Black;
            this.m_ContactNameLabel.Location = new System.Drawing.Point(41, 19);
            this.m_ContactNameLabel.Name = "m_ContactNameLabel";
            this.m_ContactNameLabel.Size = new System.Drawing.Size(125, 16);
            this.m_ContactNameLabel.TabIndex = 12;
            this.m_ContactNameLabel.Text = "Contact yy Name";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 21);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(27, 27);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // m_ReceivedLabel
            // 
            this.m_ReceivedLabel.AutoSize = true;
            this.m_ReceivedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ReceivedLabel.ForeColor = System.Drawing.Color.Gray;
            this.m_ReceivedLabel.Location = new System.Drawing.Point(58, 4);
            this.m_ReceivedLabel.Name = "m_ReceivedLabel";
            this.m_ReceivedLabel.Size = new System.Drawing.Size(37, 13);
            this.m_ReceivedLabel.TabIndex = 10;
            this.m_ReceivedLabel.Text = "Today";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.Gray;
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Received";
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
            this.m_CloseButton.Location = new System.Drawing.Point(326, 4);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(20, 20);
            this.m_CloseButton.TabIndex = 8;
            this.m_CloseButton.TabStop = false;
            this.m_CloseButton.Tag = "Close";
            this.m_CloseButton.UseVisualStyleBackColor = true;
            this.m_CloseButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // SmsNotificationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_ContactNameLabel);
            this.Controls.Add(this.m_MessageTextBox);
            this.Controls.Add(this.m_ContactPhoneLabel);
            this.Controls.Add(this.m_ViewMessageButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_ReceivedLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_CloseButton);
            this.Name = "SmsNotificationControl";
            this.Size = new System.Drawing.Size(350, 85);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
