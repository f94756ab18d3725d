/*
 * Hosts a SoftwareUpdateNotificationControl that fills the form, and passes the control's close
 * requests on to the base NotificationForm. The constructor hands the context and notification to
 * the base, builds the control, initializes it with the same pair and subscribes onControlClose.
 * That handler marks the notification processed and calls doClose with the control's result.
 */
using System;
using log4net;
using static GarteTor.EventNotifier;

namespace GarteTor
{
    public class SoftwareUpdateNotificationForm : NotificationForm
    {
        public SoftwareUpdateNotificationForm(ListenerContext context, Notification notification)
            : base(context, notification)
        {
            m_Logger = LogManager.GetLogger(typeof(SoftwareUpdateNotificationForm));
            
            InitializeComponent();

            // Initialize runs after InitializeComponent because m_Control only exists once the
            // designer code has created it.
            m_Control.Initialize(context, notification, true);
            
            m_Control.Close += new EventHandler<NotificationControl.CloseEventArgs>(onControlClose);
        }


        #region Event Handlers
        /// <summary>
        /// Any close from the control marks the notification processed, including a plain close.
        /// </summary>
        private void onControlClose(object sender, NotificationControl.CloseEventArgs e)
        {
            Notification.IsProcessed = true;
            // Once CloseDown has begun, doClose raises nothing, yet IsProcessed is still set on
            // the line above.
            doClose(e.Result);
        }

        #endregion

        #region Fields

        SoftwareUpdateNotificationControl m_Control;		

        #endregion // Fields

        private System.ComponentModel.IContainer components = null;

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
            this.m_Control = new GarteTor.SoftwareUpdateNotificationControl();
            this.SuspendLayout();
            // 
            // m_Control
            // 
            this.m_Control.BackColor = System.Drawing.SystemColors.Window;
            this.m_Control.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_Control.Location = new System.Drawing.Point(0, 0);
            this.m_Control.Name = "m_Control";
            this.m_Control.Size = new System.Drawing.Size(350, 75);
            // Fills the form: Mono scales the form and this control's children to the font, but
            // not this control itself.
            this.m_Control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Control.TabIndex = 0;
            // 
            // SoftwareUpdateNotificationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(350, 75);
            this.Controls.Add(this.m_Control);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SoftwareUpdateNotificationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SoftwareUpdateNotificationForm";
            this.TransparencyKey = System.Drawing.Color.LightPink;
            this.ResumeLayout(false);

        }
    }
}
