namespace GarteTor
{
  partial class NotificationsListForm
  {
    #region Windows Form Designer generated code

    private void InitializeComponent ()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (NotificationsListForm));
      this.m_FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel ();
      this.m_IncomingCallsFilterCheckBox = new System.Windows.Forms.CheckBox ();
      this.m_OutgoingCallsFilterCheckBox = new System.Windows.Forms.CheckBox ();
      this.m_MissedCallsFilterCheckBox = new System.Windows.Forms.CheckBox ();
      this.m_SmsFilterCheckBox = new System.Windows.Forms.CheckBox ();
      this.m_DismissAllButton = new System.Windows.Forms.Button ();
      this.m_SettingsButton = new System.Windows.Forms.Button ();
      this.SuspendLayout ();
      // 
      // m_FlowLayoutPanel
      // 
      this.m_FlowLayoutPanel.AutoScroll = true;
      this.m_FlowLayoutPanel.AutoScrollMinSize = new System.Drawing.Size (10, 0);
      this.m_FlowLayoutPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.m_FlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.m_FlowLayoutPanel.Location = new System.Drawing.Point (5, 40);
      this.m_FlowLayoutPanel.Margin = new System.Windows.Forms.Padding (3, 0, 3, 0);
      this.m_FlowLayoutPanel.Name = "m_FlowLayoutPanel";
      this.m_FlowLayoutPanel.Padding = new System.Windows.Forms.Padding (3);
      this.m_FlowLayoutPanel.Size = new System.Drawing.Size (384, 485);
      this.m_FlowLayoutPanel.TabIndex = 0;
      this.m_FlowLayoutPanel.WrapContents = false;
      // 
      // m_IncomingCallsFilterCheckBox
      // 
      this.m_IncomingCallsFilterCheckBox.BackColor = System.Drawing.Color.Silver;
      this.m_IncomingCallsFilterCheckBox.Checked = true;
      this.m_IncomingCallsFilterCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_IncomingCallsFilterCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
      this.m_IncomingCallsFilterCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_IncomingCallsFilterCheckBox.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
      this.m_IncomingCallsFilterCheckBox.Image = ((System.Drawing.Image) (resources.GetObject ("m_IncomingCallsFilterCheckBox.Image")));
      this.m_IncomingCallsFilterCheckBox.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.m_IncomingCallsFilterCheckBox.Location = new System.Drawing.Point (8, 6);
      this.m_IncomingCallsFilterCheckBox.Name = "m_IncomingCallsFilterCheckBox";
      this.m_IncomingCallsFilterCheckBox.Size = new System.Drawing.Size (93, 28);
      this.m_IncomingCallsFilterCheckBox.TabIndex = 10;
      this.m_IncomingCallsFilterCheckBox.Tag = "IncomingCallsFilter";
      this.m_IncomingCallsFilterCheckBox.Text = " Incoming";
      this.m_IncomingCallsFilterCheckBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.m_IncomingCallsFilterCheckBox.UseVisualStyleBackColor = false;
      this.m_IncomingCallsFilterCheckBox.CheckedChanged += new System.EventHandler (this.onFilterChanged);
      // 
      // m_OutgoingCallsFilterCheckBox
      // 
      this.m_OutgoingCallsFilterCheckBox.BackColor = System.Drawing.Color.Silver;
      this.m_OutgoingCallsFilterCheckBox.Checked = true;
      this.m_OutgoingCallsFilterCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_OutgoingCallsFilterCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
      this.m_OutgoingCallsFilterCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_OutgoingCallsFilterCheckBox.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
      this.m_OutgoingCallsFilterCheckBox.Image = ((System.Drawing.Image) (resources.GetObject ("m_OutgoingCallsFilterCheckBox.Image")));
      this.m_OutgoingCallsFilterCheckBox.Location = new System.Drawing.Point (104, 6);
      this.m_OutgoingCallsFilterCheckBox.Name = "m_OutgoingCallsFilterCheckBox";
      this.m_OutgoingCallsFilterCheckBox.Size = new System.Drawing.Size (93, 28);
      this.m_OutgoingCallsFilterCheckBox.TabIndex = 11;
      this.m_OutgoingCallsFilterCheckBox.Tag = "OutgoingCallsFilter";
      this.m_OutgoingCallsFilterCheckBox.Text = " Outgoing";
      this.m_OutgoingCallsFilterCheckBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.m_OutgoingCallsFilterCheckBox.UseVisualStyleBackColor = false;
      this.m_OutgoingCallsFilterCheckBox.CheckedChanged += new System.EventHandler (this.onFilterChanged);
      // 
      // m_MissedCallsFilterCheckBox
      // 
      this.m_MissedCallsFilterCheckBox.BackColor = System.Drawing.Color.Silver;
      this.m_MissedCallsFilterCheckBox.Checked = true;
      this.m_MissedCallsFilterCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_MissedCallsFilterCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
      this.m_MissedCallsFilterCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_MissedCallsFilterCheckBox.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
      this.m_MissedCallsFilterCheckBox.Image = ((System.Drawing.Image) (resources.GetObject ("m_MissedCallsFilterCheckBox.Image")));
      this.m_MissedCallsFilterCheckBox.Location = new System.Drawing.Point (197, 6);
      this.m_MissedCallsFilterCheckBox.Name = "m_MissedCallsFilterCheckBox";
      this.m_MissedCallsFilterCheckBox.Size = new System.Drawing.Size (79, 28);
      this.m_MissedCallsFilterCheckBox.TabIndex = 12;
      this.m_MissedCallsFilterCheckBox.Tag = "MissedCallsFilter";
      this.m_MissedCallsFilterCheckBox.Text = " Missed";
      this.m_MissedCallsFilterCheckBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.m_MissedCallsFilterCheckBox.UseVisualStyleBackColor = false;
      this.m_MissedCallsFilterCheckBox.CheckedChanged += new System.EventHandler (this.onFilterChanged);
      // 
      // m_SmsFilterCheckBox
      // 
      this.m_SmsFilterCheckBox.BackColor = System.Drawing.Color.Silver;
      this.m_SmsFilterCheckBox.Checked = true;
      this.m_SmsFilterCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.m_SmsFilterCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
      this.m_SmsFilterCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_SmsFilterCheckBox.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
      this.m_SmsFilterCheckBox.Image = ((System.Drawing.Image) (resources.GetObject ("m_SmsFilterCheckBox.Image")));
      this.m_SmsFilterCheckBox.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.m_SmsFilterCheckBox.Location = new System.Drawing.Point (291, 6);
      this.m_SmsFilterCheckBox.Name = "m_SmsFilterCheckBox";
      this.m_SmsFilterCheckBox.Size = new System.Drawing.Size (71, 28);
      this.m_SmsFilterCheckBox.TabIndex = 13;
      this.m_SmsFilterCheckBox.Tag = "SmsFilter";
      this.m_SmsFilterCheckBox.Text = " SMS";
      this.m_SmsFilterCheckBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.m_SmsFilterCheckBox.UseVisualStyleBackColor = false;
      this.m_SmsFilterCheckBox.CheckedChanged += new System.EventHandler (this.onFilterChanged);
      // 
      // m_DismissAllButton
      // 
      this.m_DismissAllButton.AutoSize = true;
      this.m_DismissAllButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_DismissAllButton.BackColor = System.Drawing.Color.White;
      this.m_DismissAllButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_DismissAllButton.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
      this.m_DismissAllButton.Location = new System.Drawing.Point (6, 531);
      this.m_DismissAllButton.Name = "m_DismissAllButton";
      this.m_DismissAllButton.Size = new System.Drawing.Size (68, 25);
      this.m_DismissAllButton.TabIndex = 14;
      this.m_DismissAllButton.Tag = "DismissAll";
      this.m_DismissAllButton.Text = "Dismiss All";
      this.m_DismissAllButton.UseVisualStyleBackColor = false;
      this.m_DismissAllButton.Click += new System.EventHandler (this.onButtonClick);
      // 
      // m_SettingsButton
      // 
      this.m_SettingsButton.AutoSize = true;
      this.m_SettingsButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_SettingsButton.BackColor = System.Drawing.Color.White;
      this.m_SettingsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_SettingsButton.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
      this.m_SettingsButton.Location = new System.Drawing.Point (80, 531);
      this.m_SettingsButton.Name = "m_SettingsButton";
      this.m_SettingsButton.Size = new System.Drawing.Size (66, 25);
      this.m_SettingsButton.TabIndex = 15;
      this.m_SettingsButton.Tag = "Settings";
      this.m_SettingsButton.Text = "Settings...";
      this.m_SettingsButton.UseVisualStyleBackColor = false;
      this.m_SettingsButton.Click += new System.EventHandler (this.onButtonClick);
      // 
      // NotificationsListForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Silver;
      this.ClientSize = new System.Drawing.Size (395, 562);
      this.ControlBox = false;
      this.Controls.Add (this.m_SettingsButton);
      this.Controls.Add (this.m_DismissAllButton);
      this.Controls.Add (this.m_SmsFilterCheckBox);
      this.Controls.Add (this.m_MissedCallsFilterCheckBox);
      this.Controls.Add (this.m_OutgoingCallsFilterCheckBox);
      this.Controls.Add (this.m_IncomingCallsFilterCheckBox);
      this.Controls.Add (this.m_FlowLayoutPanel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "NotificationsListForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "NotificationsListForm";
      this.TopMost = true;
      this.ResumeLayout (false);
      this.PerformLayout ();
    }

    #endregion

    private System.Windows.Forms.FlowLayoutPanel m_FlowLayoutPanel;
    private System.Windows.Forms.CheckBox m_IncomingCallsFilterCheckBox;
    private System.Windows.Forms.CheckBox m_OutgoingCallsFilterCheckBox;
    private System.Windows.Forms.CheckBox m_MissedCallsFilterCheckBox;
    private System.Windows.Forms.CheckBox m_SmsFilterCheckBox;
    private System.Windows.Forms.Button m_DismissAllButton;
    private System.Windows.Forms.Button m_SettingsButton;
  }
}
