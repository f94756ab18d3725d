namespace GarteTor
{
    partial class PhoneCallNotificationControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhoneCallNotificationControl));
            this.m_BeginTimeLabel = new System.Windows.Forms.Label();
            this.m_DurationLabel = new System.Windows.Forms.Label();
            this.m_CallBackButton = new System.Windows.Forms.Button();
            this.m_CommentButton = new System.Windows.Forms.Button();
            this.m_AnswerButton = new System.Windows.Forms.Button();
            this.m_RejectButton = new System.Windows.Forms.Button();
            this.m_ContactButton = new System.Windows.Forms.Button();
            this.m_ContactPhoneLabel = new Commons.ContactPhoneLabel();
            this.m_ContactNameLabel = new System.Windows.Forms.Label();
            this.m_IconPictureBox = new System.Windows.Forms.PictureBox();
            this.m_CloseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_BeginTimeLabel
            // 
            this.m_BeginTimeLabel.AutoSize = true;
            this.m_BeginTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_BeginTimeLabel.ForeColor = System.Drawing.Color.Gray;
            this.m_BeginTimeLabel.Location = new System.Drawing.Point(194, 7);
            this.m_BeginTimeLabel.Name = "m_BeginTimeLabel";
            this.m_BeginTimeLabel.Size = new System.Drawing.Size(35, 13);
            this.m_BeginTimeLabel.TabIndex = 26;
            this.m_BeginTimeLabel.Text = "label1";
            this.m_BeginTimeLabel.Visible = false;
            // 
            // m_DurationLabel
            // 
            this.m_DurationLabel.AutoSize = true;
            this.m_DurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_DurationLabel.Location = new System.Drawing.Point(293, 32);
            this.m_DurationLabel.Name = "m_DurationLabel";
            this.m_DurationLabel.Size = new System.Drawing.Size(50, 15);
            this.m_DurationLabel.TabIndex = 25;
            this.m_DurationLabel.Text = "Ringing";
            // 
            // m_CallBackButton
            // 
            this.m_CallBackButton.AutoSize = true;
            this.m_CallBackButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_CallBackButton.BackColor = System.Drawing.Color.ForestGreen;
            this.m_CallBackButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CallBackButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_CallBackButton.ForeColor = System.Drawing.Color.White;
            this.m_CallBackButton.Location = new System.Drawing.Point(266, 56);
            this.m_CallBackButton.Name = "m_CallBackButton";
            this.m_CallBackButton.Size = new System.Drawing.Size(64, 25);
            this.m_CallBackButton.TabIndex = 24;
            this.m_CallBackButton.Tag = "CallBack";
            this.m_CallBackButton.Text = "Call Back";
            this.m_CallBackButton.UseVisualStyleBackColor = false;
            this.m_CallBackButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_CommentButton
            // 
            this.m_CommentButton.AutoSize = true;
            this.m_CommentButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_CommentButton.BackColor = System.Drawing.Color.ForestGreen;
            this.m_CommentButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CommentButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_CommentButton.ForeColor = System.Drawing.Color.White;
            this.m_CommentButton.Location = new System.Drawing.Point(201, 56);
            this.m_CommentButton.Name = "m_CommentButton";
            this.m_CommentButton.Size = new System.Drawing.Size(63, 25);
            this.m_CommentButton.TabIndex = 23;
            this.m_CommentButton.Tag = "Comment";
            this.m_CommentButton.Text = "Comment";
            this.m_CommentButton.UseVisualStyleBackColor = false;
            this.m_CommentButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_AnswerButton
            // 
            this.m_AnswerButton.AutoSize = true;
            this.m_AnswerButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_AnswerButton.BackColor = System.Drawing.Color.ForestGreen;
            this.m_AnswerButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_AnswerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_AnswerButton.ForeColor = System.Drawing.Color.White;
            this.m_AnswerButton.Location = new System.Drawing.Point(145, 56);
            this.m_AnswerButton.Name = "m_AnswerButton";
            this.m_AnswerButton.Size = new System.Drawing.Size(54, 25);
            this.m_AnswerButton.TabIndex = 22;
            this.m_AnswerButton.Tag = "Answer";
            this.m_AnswerButton.Text = "Answer";
            this.m_AnswerButton.UseVisualStyleBackColor = false;
            this.m_AnswerButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_RejectButton
            // 
            this.m_RejectButton.AutoSize = true;
            this.m_RejectButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_RejectButton.BackColor = System.Drawing.Color.Firebrick;
            this.m_RejectButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_RejectButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_RejectButton.ForeColor = System.Drawing.Color.White;
            this.m_RejectButton.Location = new System.Drawing.Point(93, 56);
            this.m_RejectButton.Name = "m_RejectButton";
            this.m_RejectButton.Size = new System.Drawing.Size(50, 25);
            this.m_RejectButton.TabIndex = 21;
            this.m_RejectButton.Tag = "Reject";
            this.m_RejectButton.Text = "Reject";
            this.m_RejectButton.UseVisualStyleBackColor = false;
            this.m_RejectButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_ContactButton
            // 
            this.m_ContactButton.AutoSize = true;
            this.m_ContactButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_ContactButton.BackColor = System.Drawing.Color.Silver;
            this.m_ContactButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ContactButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactButton.ForeColor = System.Drawing.Color.White;
            this.m_ContactButton.Location = new System.Drawing.Point(6, 56);
            this.m_ContactButton.Name = "m_ContactButton";
            this.m_ContactButton.Size = new System.Drawing.Size(85, 25);
            this.m_ContactButton.TabIndex = 20;
            this.m_ContactButton.Tag = "Contact";
            this.m_ContactButton.Text = "Open Contact";
            this.m_ContactButton.UseVisualStyleBackColor = false;
            this.m_ContactButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_ContactPhoneLabel
            // 
            this.m_ContactPhoneLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactPhoneLabel.ForeColor = System.Drawing.Color.Black;
            this.m_ContactPhoneLabel.Location = new System.Drawing.Point(42, 30);
            this.m_ContactPhoneLabel.Name = "m_ContactPhoneLabel";
            this.m_ContactPhoneLabel.Size = new System.Drawing.Size(232, 20);
            this.m_ContactPhoneLabel.TabIndex = 19;
            this.m_ContactPhoneLabel.Text = "(555) 555-0100";
            this.m_ContactPhoneLabel.TypeFontSizeDelta = 2F;
            // 
            // m_ContactNameLabel
            // 
            this.m_ContactNameLabel.AutoSize = true;
            this.m_ContactNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ContactNameLabel.ForeColor = System.Drawing.Color.Black;
            this.m_ContactNameLabel.Location = new System.Drawing.Point(42, 16);
            this.m_ContactNameLabel.Name = "m_ContactNameLabel";
            this.m_ContactNameLabel.Size = new System.Drawing.Size(133, 16);
            this.m_ContactNameLabel.TabIndex = 18;
            this.m_ContactNameLabel.Text = "Contact yyy Name";
            // 
            // m_IconPictureBox
            // 
            this.m_IconPictureBox.Location = new System.Drawing.Point(9, 18);
            this.m_IconPictureBox.Name = "m_IconPictureBox";
            this.m_IconPictureBox.Size = new System.Drawing.Size(27, 27);
            this.m_IconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_IconPictureBox.TabIndex = 17;
            this.m_IconPictureBox.TabStop = false;
            // 
            // m_CloseButton
            // 
            this.m_CloseButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.m_CloseButton.FlatAppearance.BorderSize = 0;
            this.m_CloseButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.m_CloseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.m_CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CloseButton.Image = ((System.Drawing.Image)(resources.GetObject("m_CloseButton.Image")));
            this.m_CloseButton.Location = new System.Drawing.Point(325, 4);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(20, 20);
            this.m_CloseButton.TabIndex = 16;
            this.m_CloseButton.TabStop = false;
            this.m_CloseButton.Tag = "Close";
            this.m_CloseButton.UseVisualStyleBackColor = true;
            this.m_CloseButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // PhoneCallNotificationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_BeginTimeLabel);
            this.Controls.Add(this.m_DurationLabel);
            this.Controls.Add(this.m_CallBackButton);
            this.Controls.Add(this.m_CommentButton);
            this.Controls.Add(this.m_AnswerButton);
            this.Controls.Add(this.m_RejectButton);
            this.Controls.Add(this.m_ContactButton);
            this.Controls.Add(this.m_ContactNameLabel);
            this.Controls.Add(this.m_IconPictureBox);
            this.Controls.Add(this.m_CloseButton);
            this.Controls.Add(this.m_ContactPhoneLabel);
            this.Name = "PhoneCallNotificationControl";
            this.Size = new System.Drawing.Size(350, 85);
            ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_BeginTimeLabel;
        private System.Windows.Forms.Label m_DurationLabel;
        private System.Windows.Forms.Button m_CallBackButton;
        private System.Windows.Forms.Button m_CommentButton;
        private System.Windows.Forms.Button m_AnswerButton;
        private System.Windows.Forms.Button m_RejectButton;
        private System.Windows.Forms.Button m_ContactButton;
        private Commons.ContactPhoneLabel m_ContactPhoneLabel;
        private System.Windows.Forms.Label m_ContactNameLabel;
        private System.Windows.Forms.PictureBox m_IconPictureBox;
        private System.Windows.Forms.Button m_CloseButton;
    }
}
