/*
 * A borderless popup that hosts an ErrorNotificationControl docked to fill it, and relays the
 * control's close request. The logger is set before InitializeComponent, and the control is
 * initialized and subscribed only after InitializeComponent has created it.
 */
using log4net;

namespace GarteTor
{
  public class ErrorNotificationForm : NotificationForm
  {
    private ErrorNotificationControl m_Control;

    public ErrorNotificationForm(ListenerContext context, EventNotifier.Notification notification)
      : base(context, notification)
    {
      m_Logger = LogManager.GetLogger(typeof(ErrorNotificationForm));
      InitializeComponent();
      m_Control.Initialize(context, notification, true);
      m_Control.Close += onControlClose;
    }

    void onControlClose(object sender, NotificationControl.CloseEventArgs e)
    {
      // Marking the notification processed lets ErrorEventProcessor prune it, so the same error
      // message can raise a new popup later.
      Notification.IsProcessed = true;
      doClose(e.Result);
    }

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
      this.m_Control = new GarteTor.ErrorNotificationControl();
      this.SuspendLayout();
      // 
      // m_Control
      // 
      this.m_Control.BackColor = System.Drawing.Color.White;
      this.m_Control.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.m_Control.Location = new System.Drawing.Point(0, 0);
      this.m_Control.Name = "m_Control";
      this.m_Control.Size = new System.Drawing.Size(348, 73);
      // Fills the form: Mono scales the form and this control's children to the font, but
      // not this control itself.
      this.m_Control.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_Control.TabIndex = 0;
      // 
      // ErrorNotificationForm1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.ClientSize = new System.Drawing.Size(350, 75);
      this.ControlBox = false;
      this.Controls.Add(this.m_Control);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ErrorNotificationForm1";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "ErrorNotificationForm1";
      this.TransparencyKey = System.Drawing.Color.LightPink;
      this.ResumeLayout(false);

    }

    #endregion

    private System.ComponentModel.IContainer components = null;
  }
}
