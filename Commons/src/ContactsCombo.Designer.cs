namespace Commons
{
    partial class ContactsCombo
    {
        private PhoneTextBox m_TextBox;
        private System.Windows.Forms.Button m_ContactsButton;
        private System.Windows.Forms.ToolTip m_ToolTip;
        private System.Windows.Forms.Button m_HistoryButton;

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContactsCombo));
            this.m_ContactsButton = new System.Windows.Forms.Button();
            this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_HistoryButton = new System.Windows.Forms.Button();
            this.m_TextBox = new PhoneTextBox();
            this.SuspendLayout();
            // 
            // m_ContactsButton
            // 
            this.m_ContactsButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_ContactsButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.AppWorkspace;
            this.m_ContactsButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.WhiteSmoke;
            this.m_ContactsButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.WhiteSmoke;
            this.m_ContactsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ContactsButton.Image = ((System.Drawing.Image)(resources.GetObject("m_ContactsButton.Image")));
            this.m_ContactsButton.Location = new System.Drawing.Point(241, -1);
            this.m_ContactsButton.Name = "m_ContactsButton";
            this.m_ContactsButton.Size = new System.Drawing.Size(30, 27);
            this.m_ContactsButton.TabIndex = 0;
            this.m_ContactsButton.TabStop = false;
            this.m_ContactsButton.Tag = "Contacts";
            this.m_ToolTip.SetToolTip(this.m_ContactsButton, "Contacts");
            this.m_ContactsButton.UseVisualStyleBackColor = false;
            this.m_ContactsButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_HistoryButton
            // 
            this.m_HistoryButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_HistoryButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.AppWorkspace;
            this.m_HistoryButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.WhiteSmoke;
            this.m_HistoryButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.WhiteSmoke;
            this.m_HistoryButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_HistoryButton.Image = ((System.Drawing.Image)(resources.GetObject("m_HistoryButton.Image")));
            this.m_HistoryButton.Location = new System.Drawing.Point(215, -1);
            this.m_HistoryButton.Name = "m_HistoryButton";
            this.m_HistoryButton.Size = new System.Drawing.Size(30, 27);
            this.m_HistoryButton.TabIndex = 0;
            this.m_HistoryButton.TabStop = false;
            this.m_HistoryButton.Tag = "History";
            this.m_ToolTip.SetToolTip(this.m_HistoryButton, "History");
            this.m_HistoryButton.UseVisualStyleBackColor = false;
            this.m_HistoryButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_TextBox
            // 
            this.m_TextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_TextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_TextBox.Location = new System.Drawing.Point(0, 2);
            this.m_TextBox.Name = "m_TextBox";
            this.m_TextBox.Size = new System.Drawing.Size(213, 20);
            this.m_TextBox.TabIndex = 0;
            this.m_TextBox.TextChanged += new System.EventHandler(this.onTextChanged);
            // 
            // ContactsCombo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_ContactsButton);
            this.Controls.Add(this.m_HistoryButton);
            this.Controls.Add(this.m_TextBox);
            this.Name = "ContactsCombo";
            this.Size = new System.Drawing.Size(275, 26);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
