using System.Windows.Forms;

namespace Commons
{
    partial class ErrorForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorForm));
            this.m_ErrorText = new System.Windows.Forms.Label();
            this.m_SendReportButton = new System.Windows.Forms.Button();
            this.m_CloseButton = new System.Windows.Forms.Button();
            this.m_TryAgainButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_ErrorText
            // 
            this.m_ErrorText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_ErrorText.Location = new System.Drawing.Point(68, 5);
            this.m_ErrorText.Name = "m_ErrorText";
            this.m_ErrorText.Size = new System.Drawing.Size(383, 48);
            this.m_ErrorText.TabIndex = 0;
            this.m_ErrorText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_SendReportButton
            // 
            this.m_SendReportButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_SendReportButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_SendReportButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_SendReportButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_SendReportButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_SendReportButton.Location = new System.Drawing.Point(11, 61);
            this.m_SendReportButton.Name = "m_SendReportButton";
            this.m_SendReportButton.Size = new System.Drawing.Size(102, 27);
            this.m_SendReportButton.TabIndex = 1;
            this.m_SendReportButton.TabStop = false;
            this.m_SendReportButton.Tag = "SendReport";
            this.m_SendReportButton.Text = "Send report";
            this.m_SendReportButton.UseVisualStyleBackColor = false;
            this.m_SendReportButton.Visible = false;
            this.m_SendReportButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_CloseButton
            // 
            this.m_CloseButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_CloseButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_CloseButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_CloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CloseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_CloseButton.Location = new System.Drawing.Point(351, 61);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(102, 27);
            this.m_CloseButton.TabIndex = 3;
            this.m_CloseButton.TabStop = false;
            this.m_CloseButton.Tag = "Close";
            this.m_CloseButton.Text = "Close";
            this.m_CloseButton.UseVisualStyleBackColor = false;
            this.m_CloseButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_TryAgainButton
            // 
            this.m_TryAgainButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_TryAgainButton.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_TryAgainButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_TryAgainButton.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.m_TryAgainButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_TryAgainButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_TryAgainButton.Location = new System.Drawing.Point(239, 61);
            this.m_TryAgainButton.Name = "m_TryAgainButton";
            this.m_TryAgainButton.Size = new System.Drawing.Size(102, 27);
            this.m_TryAgainButton.TabIndex = 4;
            this.m_TryAgainButton.TabStop = false;
            this.m_TryAgainButton.Tag = "TryAgain";
            this.m_TryAgainButton.Text = "Try again";
            this.m_TryAgainButton.UseVisualStyleBackColor = false;
            this.m_TryAgainButton.Visible = false;
            this.m_TryAgainButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(46, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // ErrorForm
            // 
            this.AcceptButton = this.m_TryAgainButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.m_CloseButton;
            this.ClientSize = new System.Drawing.Size(463, 95);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_TryAgainButton);
            this.Controls.Add(this.m_CloseButton);
            this.Controls.Add(this.m_SendReportButton);
            this.Controls.Add(this.m_ErrorText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dorvilor: Sorry, an error occured";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_ErrorText;
        private System.Windows.Forms.Button m_SendReportButton;
        private System.Windows.Forms.Button m_CloseButton;
        private Button m_TryAgainButton;
        private PictureBox pictureBox1;
    }
}
