using System;
using System.Windows.Forms;

namespace GarteTor
{
    partial class MoreSmsNotificationsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MoreSmsNotificationsForm));
            this.m_ShowButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_CloseButton = new System.Windows.Forms.Button();
            this.m_MoreMessagesLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_ShowButton
            // 
            this.m_ShowButton.BackColor = System.Drawing.Color.ForestGreen;
            this.m_ShowButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ShowButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ShowButton.ForeColor = System.Drawing.Color.White;
            this.m_ShowButton.Location = new System.Drawing.Point(292, 29);
            this.m_ShowButton.Name = "m_ShowButton";
            this.m_ShowButton.Size = new System.Drawing.Size(52, 25);
            this.m_ShowButton.TabIndex = 9;
            this.m_ShowButton.Tag = "Show";
            this.m_ShowButton.Text = "Show";
            this.m_ShowButton.UseVisualStyleBackColor = false;
            this.m_ShowButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(6, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(27, 27);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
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
            // m_MoreMessagesLabel
            // 
            this.m_MoreMessagesLabel.AutoSize = true;
            this.m_MoreMessagesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_MoreMessagesLabel.Location = new System.Drawing.Point(36, 19);
            this.m_MoreMessagesLabel.Name = "m_MoreMessagesLabel";
            this.m_MoreMessagesLabel.Size = new System.Drawing.Size(41, 15);
            this.m_MoreMessagesLabel.TabIndex = 10;
            this.m_MoreMessagesLabel.Text = "label1";
            // 
            // MoreSmsNotificationsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(350, 60);
            this.ControlBox = false;
            this.Controls.Add(this.m_MoreMessagesLabel);
            this.Controls.Add(this.m_ShowButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_CloseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MoreSmsNotificationsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "MoreSmsNotificationsForm";
            this.TransparencyKey = System.Drawing.Color.LightPink;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button m_ShowButton;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button m_CloseButton;
        private System.Windows.Forms.Label m_MoreMessagesLabel;
    }

    public partial class MoreSmsNotificationsForm : NotificationForm
    {
        public MoreSmsNotificationsForm(ListenerContext context, EventNotifier.Notification notification)
            : base(context, notification)
        {
            m_Logger = log4net.LogManager.GetLogger(typeof(MoreSmsNotificationsForm));

            InitializeComponent();

            var notify = notification as MoreSmsNotificationsNotification;
            if (notify.Notifications.Count == 1)
            {
                m_MoreMessagesLabel.Text = "There is one SMS message more.";
            }
            else
            {
                m_MoreMessagesLabel.Text = "There are " + notify.Notifications.Count + " SMS messages more.";
            }
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            var button = (Button)sender;

            var result = FormResult.Processed;
            switch ((string)button.Tag)
            {
                case "Show":                
                    break;

                default:
                    result = FormResult.Closed;
                    break;
            }
            Notification.IsProcessed = true;
            doClose(result);
        }
    }
}
