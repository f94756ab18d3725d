/*
 * A popup for an SMS notification, hosting an SmsNotificationControl docked to fill it. Unlike the
 * phone call form, it does not change the auto-close setting. When the control asks to close, the
 * notification is marked processed and the form closes with the control's result.
 */
using log4net;

namespace GarteTor
{
  public class SmsNotificationForm : NotificationForm
  {
    private SmsNotificationControl m_Control;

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
      this.m_Control = new GarteTor.SmsNotificationControl();
      this.SuspendLayout();
      // 
      // m_Control
      // 
      this.m_Control.BackColor = System.Drawing.Color.White;
      this.m_Control.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.m_Control.Location = new System.Drawing.Point(0, 0);
      this.m_Control.Name = "m_Control";
      this.m_Control.Size = new System.Drawing.Size(350, 85);
      // Fills the form: Mono scales the form and this control's children to the font, but
      // not this control itself.
      this.m_Control.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_Control.TabIndex = 0;
      // 
      // SmsNotificationForm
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
      this.Name = "SmsNotificationForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "SmsNotificationForm";
      this.TransparencyKey = System.Drawing.Color.LightPink;
      this.ResumeLayout(false);

    }

    private System.ComponentModel.IContainer components = null;
    
    public SmsNotificationForm(ListenerContext context, EventNotifier.Notification notification):base(context, notification)
    {
      m_Logger = LogManager.GetLogger(typeof(SmsNotificationForm));
      InitializeComponent();
      m_Control.Initialize(context, notification, true);
      m_Control.Close += onControlClose;
    }

    void onControlClose(object sender, NotificationControl.CloseEventArgs e)
    {
      Notification.IsProcessed = true;
      doClose(e.Result);
    }
  }
}
