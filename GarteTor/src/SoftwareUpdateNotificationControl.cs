using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Commons;
using log4net;

namespace GarteTor
{
    /// <summary>
    /// Pop-up content for a software update: the version offered and an Install button that
    /// starts the updater, as the tray's Install Updates does.
    /// </summary>
    public class SoftwareUpdateNotificationControl : NotificationControl
    {
        public SoftwareUpdateNotificationControl()
        {
            m_Logger = LogManager.GetLogger(typeof(SoftwareUpdateNotificationControl));

            InitializeComponent();
        }

        protected override void initialize()
        {
            SoftwareUpdateInfo info = (Notification as SoftwareUpdateNotification).UpdateInfo;
            m_InfoTextBox.Text = "Version " + info.Version + " is available."
                + (string.IsNullOrWhiteSpace(info.ReleaseInfo) ? "" : Environment.NewLine + info.ReleaseInfo);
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
            Button button = (Button)sender;
            NotificationForm.FormResult result = NotificationForm.FormResult.Processed;

            switch ((string)button.Tag)
            {
                case "Install":
                    doInstall();
                    break;
                default:
                    result = NotificationForm.FormResult.Closed;
                    break;
            }

            Notification.IsProcessed = true;

            invokeClose(result);
        }

        private void doInstall()
        {
            SoftwareUpdateInfo info = (Notification as SoftwareUpdateNotification).UpdateInfo;
            // The updater is started off the UI thread, with a processor of its own.
            Task.Factory.StartNew(() => new SoftwareUpdateProcessor(Context).InstallUpdates(info), TaskCreationOptions.LongRunning);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoftwareUpdateNotificationControl));
            this.m_InfoTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_CloseButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_InstallButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_InfoTextBox
            // 
            this.m_InfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_InfoTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_InfoTextBox.Location = new System.Drawing.Point(9, 40);
            this.m_InfoTextBox.Multiline = true;
            this.m_InfoTextBox.Name = "m_InfoTextBox";
            this.m_InfoTextBox.ReadOnly = true;
            this.m_InfoTextBox.BackColor = System.Drawing.Color.White;
            this.m_InfoTextBox.Size = new System.Drawing.Size(250, 30);
            this.m_InfoTextBox.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(37, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(166, 24);
            this.label1.TabIndex = 9;
            this.label1.Text = "Software Update";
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
            // m_InstallButton
            // 
            this.m_InstallButton.AutoSize = true;
            this.m_InstallButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_InstallButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.m_InstallButton.FlatAppearance.BorderSize = 0;
            this.m_InstallButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_InstallButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_InstallButton.ForeColor = System.Drawing.Color.MediumBlue;
            this.m_InstallButton.Location = new System.Drawing.Point(280, 47);
            this.m_InstallButton.Name = "m_InstallButton";
            this.m_InstallButton.Size = new System.Drawing.Size(63, 25);
            this.m_InstallButton.TabIndex = 11;
            this.m_InstallButton.Tag = "Install";
            this.m_InstallButton.Text = "Install";
            this.m_InstallButton.UseVisualStyleBackColor = true;
            this.m_InstallButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // SoftwareUpdateNotificationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_InfoTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_CloseButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_InstallButton);
            this.Name = "SoftwareUpdateNotificationControl";
            this.Size = new System.Drawing.Size(348, 73);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox m_InfoTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button m_CloseButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button m_InstallButton;
        private System.ComponentModel.IContainer components = null;
    }
}
