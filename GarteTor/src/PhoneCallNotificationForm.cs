/*
 * A popup for a phone call notification, hosting a PhoneCallNotificationControl. Auto-close is
 * turned off at construction and turned back on only when the control reports the call completed,
 * so the popup stays up while the call lasts. A close request from the control marks the
 * notification processed and closes the form.
 */
using log4net;

namespace GarteTor
{
  public class PhoneCallNotificationForm : NotificationForm
  {
    private PhoneCallNotificationControl m_Control;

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
      this.m_Control = new GarteTor.PhoneCallNotificationControl();
      this.SuspendLayout();
      // 
      // m_Control
      // 
      this.m_Control.BackColor = System.Drawing.Color.White;
      this.m_Control.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.m_Control.Location = new System.Drawing.Point(0, 0);
      this.m_Control.Name = "m_Control";
      this.m_Control.Size = new System.Drawing.Size(350, 85);
      this.m_Control.TabIndex = 0;
      // 
      // PhoneCallNotificationForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(350, 85);
      this.ControlBox = false;
      this.Controls.Add(this.m_Control);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PhoneCallNotificationForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "PhoneCallNotificationForm";
      this.TransparencyKey = System.Drawing.Color.LightPink;
      this.ResumeLayout(false);

    }

    private System.ComponentModel.IContainer components = null;
    
    public PhoneCallNotificationForm(ListenerContext context, EventNotifier.Notification notification)
      : base(context, notification)
    {
      m_Logger = LogManager.GetLogger(typeof(PhoneCallNotificationForm));
      InitializeComponent();
      m_EnableAutoCloseOnStart = false;
      m_Control.Initialize(context, notification, true);
      m_Control.CallCompleted += onCallCompleted;
      m_Control.Close += onControlClose;
    }

    void onCallCompleted(object sender, System.EventArgs e)
    {
      enableAutoClose();
    }

    void onControlClose(object sender, NotificationControl.CloseEventArgs e)
    {
      Notification.IsProcessed = true;
      doClose(e.Result);
    }

  }
}
