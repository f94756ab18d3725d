using System;
using System.Windows.Forms;

namespace OutlookAddin {
    /// <summary>
    /// Form that is never meant to be seen: zero opacity, no border, no taskbar entry, minimized
    /// and hidden again whenever it becomes visible.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form {
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "MainForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.VisibleChanged += new System.EventHandler(this.onFormVisibleChanged);
            this.ResumeLayout(false);
        }
        #endregion

        public MainForm() {
            this.InitializeComponent();
        }

        protected override CreateParams CreateParams {
            get {
                CreateParams createParams = base.CreateParams;
                // OR-ing keeps every style bit the base class set and only adds this extended one.
                createParams.ExStyle |= 0x80;
                return createParams;
            }
        }

        /// <summary>
        /// Any attempt to show the form hides it again; setting Visible to false raises this event
        /// once more, but that pass does nothing, so it cannot loop.
        /// </summary>
        private void onFormVisibleChanged(object sender,EventArgs e)
        {
            if (this.Visible)
                this.Visible = false;
        }
    }
}
