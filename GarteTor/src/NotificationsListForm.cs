/*
 * Shows pending phone-call and SMS notifications as a scrollable, filterable list in a borderless,
 * topmost form whose right edge sits on the screen's right edge. The constructor counts
 * unprocessed notifications per category and fills the panel with one control per notification,
 * created from the notification's own control type. Filter check boxes rebuild the panel from the
 * shared notification list, closing a single control removes it and adjusts the counts, and
 * checkSize resizes and positions the form and then calls layoutFilter to refresh the button
 * captions and spacing. The form closes when it loses activation, when its last control is closed,
 * or after Dismiss All marks every notification processed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using log4net;

using Commons;

namespace GarteTor
{
  public partial class NotificationsListForm : Form
  {
    #region Internal Types

    #endregion

    #region Constants

    /// <summary>
    /// Extended window style that keeps the form out of the taskbar and the Alt+Tab list.
    /// </summary>
    private const int WS_EX_TOOLWINDOW = 0x00000080;

    #endregion

    #region Variables

    private IContainer       components = null;
    private ListenerContext  m_Context = null;
    private List <EventNotifier.Notification> m_Notifications = null;
    /// <summary>
    /// Point.Empty means no anchor, so checkSize places the form against the bottom of the working
    /// area.
    /// </summary>
    private Point            m_Location = Point.Empty;
    /// <summary>
    /// Starts true, so the designer width counts as already including a scroll bar; the first check
    /// that finds no bar shrinks the form and panel by the bar width.
    /// </summary>
    private Boolean          m_LastCheckedScrollVisible = true;

    /// <summary>
    /// The order (incoming, outgoing, missed, SMS) is the left-to-right order in which layoutFilter
    /// places the buttons.
    /// </summary>
    private CheckBox []    m_FilterButtons = null;

    /// <summary>
    /// Per-category counts of unprocessed notifications, shown in the filter captions; the
    /// constructor and onControlClose must classify a notification the same way.
    /// </summary>
    private int   m_IncomingCallsCount = 0;
    private int   m_OutgoingCallsCount = 0;
    private int   m_MissedCallsCount   = 0;
    private int   m_SmsCount           = 0;

    private ILog                        m_Logger = LogManager.GetLogger (typeof (NotificationsListForm));
    #endregion

    #region Constructors and Destructor

    public NotificationsListForm (ListenerContext context, List <EventNotifier.Notification> notifications, Point location)
    {
      m_Context       = context;
      m_Notifications = notifications;
      m_Location      = location;

      InitializeComponent ();

      // A missed call counts only as missed, whatever its direction; notifications that are
      // neither SMS nor phone calls are not counted at all.
      foreach (EventNotifier.Notification notification in m_Notifications)
      {
        if (!notification.IsProcessed)
        {
          if (notification is SmsNotification)
          {
            m_SmsCount ++;
          }
          else if (notification is PhoneCallNotification)
          {
            PhoneCallNotification  phoneCallNotification = (PhoneCallNotification) notification;

            if (phoneCallNotification.Call.State == Commons.PhoneCall.EState.Missed)
            {
              m_MissedCallsCount ++;
            }
            else
            {
              if (phoneCallNotification.Call.Direction == EDirection.Incoming)
              {
                m_IncomingCallsCount ++;
              }
              else
              {
                m_OutgoingCallsCount ++;
              }
            }
          }
        }
      }

      m_FilterButtons = new CheckBox [] {m_IncomingCallsFilterCheckBox, m_OutgoingCallsFilterCheckBox, m_MissedCallsFilterCheckBox, m_SmsFilterCheckBox};

      buildControlsList (m_Notifications);
    }
    protected override void Dispose (bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose ();
      }
      base.Dispose (disposing);
    }

    #endregion

    #region Properties
    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams createParams = base.CreateParams;

        // The designer host service is present only at design time, so the tool-window style is
        // applied only at run time.
        if (GetService (typeof (System.ComponentModel.Design.IDesignerHost)) == null) 
        {
          createParams.ExStyle |= WS_EX_TOOLWINDOW;
        }
        return createParams;
      }
    }
    #endregion

    #region Methods
    
    protected override void OnShown (EventArgs e)
    {
      base.OnShown (e);
      
      // Gives the form focus, so that clicking anywhere else raises OnDeactivate and closes it.
      Activate ();
    }

    protected override void OnDeactivate (EventArgs e)
    {
      Close ();
    }

    protected override void OnLoad (EventArgs e)
    {
      base.OnLoad (e);
      
      // The initial pass sizes the form to its content and positions it; later calls only adjust
      // for the scroll bar and the buttons.
      checkSize (true);
    }

    private void onControlClose (Object sender, NotificationControl.CloseEventArgs e)
    {
      // Any other result leaves the control and the counts unchanged.
      if (e.Result == NotificationForm.FormResult.Closed)
      {
        // The scroll state is captured before removal, because removing a control can change or
        // hide the scroll bar.
        int      scrollY = m_FlowLayoutPanel.VerticalScroll.Value;
        bool     hasVerticalScroll = m_FlowLayoutPanel.VerticalScroll.Visible;
        NotificationControl  notificationControl = (NotificationControl) sender;

        m_FlowLayoutPanel.SuspendLayout ();
        m_FlowLayoutPanel.Controls.Remove (notificationControl);

        // When the last visible control goes, the form closes without touching the counts.
        if (m_FlowLayoutPanel.Controls.Count == 0)
        {
          Close ();
        }
        else
        {
          EventNotifier.Notification       notification = notificationControl.Notification;

          if (notification is SmsNotification)
          {
            m_SmsCount --;
          }
          else if (notification is PhoneCallNotification)
          {
            PhoneCallNotification  phoneCallNotification = (PhoneCallNotification) notification;

            if (phoneCallNotification.Call.State == Commons.PhoneCall.EState.Missed)
            {
              m_MissedCallsCount --;
            }
            else
            {
              if (phoneCallNotification.Call.Direction == EDirection.Incoming)
              {
                m_IncomingCallsCount --;
              }
              else
              {
                m_OutgoingCallsCount --;
              }
            }
          }

          notificationControl.Dispose ();
          m_FlowLayoutPanel.ResumeLayout (true);

          layoutFilter ();

          if (hasVerticalScroll)
          {
            // Restores the scroll position the user had before the removal.
            m_FlowLayoutPanel.AutoScrollPosition = new Point (0, scrollY);
          }

          checkSize ();
        }
      }
    }
    private void onFilterChanged (Object sender, EventArgs e)
    {
      applyFilter ();
    }

    private void onButtonClick (Object sender, EventArgs e)
    {
      Button  button = (Button) sender;

      // The Tag strings are set on the buttons in InitializeComponent.
      switch ((String) button.Tag)
      {
        case "DismissAll":
          doDismissAll ();
          break;
            
        case "Settings":
          doEditSettings ();
          break;

      }
    }

    private void layoutFilter ()
    {
      m_SmsFilterCheckBox.Text           = "SMS ("      + m_SmsCount           + ")";
      m_MissedCallsFilterCheckBox.Text   = "Missed ("   + m_MissedCallsCount   + ")";
      m_IncomingCallsFilterCheckBox.Text = "Incoming (" + m_IncomingCallsCount + ")";
      m_OutgoingCallsFilterCheckBox.Text = "Outgoing (" + m_OutgoingCallsCount + ")";
      // Turning AutoSize on lets each button take the natural width of its new caption before
      // those widths are compared.
      int      buttonCount = m_FilterButtons.Length;
      int []   widths = new int [buttonCount];

      for (int i=0;  i < buttonCount;  i ++)
      {
        m_FilterButtons [i].AutoSize = true;

        widths [i] = m_FilterButtons [i].Width;
      }

      Array.Sort (widths);
      Array.Reverse (widths);

      // availableWidth is the form width minus a left inset on each side, the span the filter
      // buttons must fill. Widths were sorted largest first, so each pass tries a common minimum
      // width from widest down and the first that fits four times inside availableWidth wins.
      // Example: widths 110, 93, 79, 71 with availableWidth 384: 110*4=440 fails, 93*4=372 fits,
      // so every button is at least 93 wide.
      int   availableWidth = Width - 2 * m_FlowLayoutPanel.Left;

      for (int i=0;  i < buttonCount;  i ++)
      {
        // If no candidate width fits, the buttons keep their natural widths and their current
        // positions.
        if (widths [i] * buttonCount < availableWidth)
        {
          int    requiredWidth = 0;

          for (int j=0;  j < buttonCount; j ++)
          {
            requiredWidth += Math.Max (m_FilterButtons [j].Width, widths [i]);
          }

          // The leftover width is shared by the three spaces between four buttons. Example: widths
          // 90, 80, 70, 60 with availableWidth 384: 90*4=360 fits, requiredWidth=360 and
          // gap=(384-360)/3=8, so the buttons start at Left, Left+98, Left+196 and Left+294.
          int     gap = (availableWidth - requiredWidth) / (buttonCount - 1);

          int     left = m_FlowLayoutPanel.Left;

          for (int j=0;  j < buttonCount;  j ++)
          {
            m_FilterButtons [j].Left     = left;
            int width                    = Math.Max (m_FilterButtons [j].Width, widths [i]);
            m_FilterButtons [j].AutoSize = false;
            m_FilterButtons [j].Width    = width;

            left += gap + width;

            m_FilterButtons [j].Visible = true;
          }

          break;
        }
      }
    }
    private void buildControlsList (List <EventNotifier.Notification> notifications)
    {
      m_FlowLayoutPanel.SuspendLayout ();

      // The control collection is copied to an array first, because removing controls while
      // enumerating the live collection would change it mid-loop.
      foreach (Object o in m_FlowLayoutPanel.Controls.Cast <Object> ().ToArray ())
      {
        NotificationControl  notificationControl = (NotificationControl) o;

        m_FlowLayoutPanel.Controls.Remove (notificationControl);
        notificationControl.Dispose ();
      }
      
      m_FlowLayoutPanel.Controls.Clear ();

      if (notifications != null)
      {
        // Highest priority comes first; OrderByDescending is stable, so notifications with equal
        // priority keep their list order.
        foreach (EventNotifier.Notification notification in notifications.OrderByDescending (n => n.PriorityLevel))
        {
          Type   t = notification.ControlType;

          // Processed notifications and those without a control type are skipped, so an applied
          // filter never brings back dismissed items.
          if ((t != null) &&  (!notification.IsProcessed))
          {
            // The control type must have a public parameterless constructor for
            // Activator.CreateInstance.
            NotificationControl  notificationControl = (NotificationControl) Activator.CreateInstance (t);

            m_FlowLayoutPanel.Controls.Add (notificationControl);
            notificationControl.Close += onControlClose;
            notificationControl.Initialize (m_Context, notification, false);
          }
        }
      }

      m_FlowLayoutPanel.ResumeLayout (true);
      m_FlowLayoutPanel.Refresh ();
    }
    private void doEditSettings ()
    {
      // Runs on a long-running task so that opening the settings form does not block this form's
      // UI thread.
      Task.Factory.StartNew (() => m_Context.GetFormsUIProvider ().OpenSettingsForm (null, true), TaskCreationOptions.LongRunning);
    }

    private void doDismissAll ()
    {
      // This marks every notification in the shared list, including those hidden by the current
      // filter.
      m_Notifications.ForEach (n => n.IsProcessed = true);

      Close ();
    }

    private void applyFilter ()
    {
      // Starts from the full notification list, processed ones included; buildControlsList drops
      // the processed ones afterwards.
      List <EventNotifier.Notification>   notifications = new List <EventNotifier.Notification>();
      bool                                callIn        = m_IncomingCallsFilterCheckBox.Checked;
      bool                                callOut       = m_OutgoingCallsFilterCheckBox.Checked;
      bool                                callMissed    = m_MissedCallsFilterCheckBox.Checked;
      bool                                sms           = m_SmsFilterCheckBox.Checked;

      foreach (EventNotifier.Notification notification in m_Notifications)
      {
        if (notification is SmsNotification)
        {
          if (sms)
          {
            notifications.Add (notification);
          }
        }
        else if (notification is PhoneCallNotification)
        {
          PhoneCallNotification  phoneCallNotification = (PhoneCallNotification) notification;

          if (phoneCallNotification.Call.State == Commons.PhoneCall.EState.Missed)
          {
            if (callMissed)
            {
              notifications.Add (notification);
            }
          }
          else
          {
            if (phoneCallNotification.Call.Direction == EDirection.Incoming)
            {
              if (callIn)
              {
                notifications.Add (notification);
              }
            }
            else
            {
              if (callOut)
              {
                notifications.Add (notification);
              }
            }
          }
        }
      }

      buildControlsList (notifications);
      checkSize ();
    }

    private void checkSize (bool initial = false)
    {
      if (m_FlowLayoutPanel.Controls.Count > 0)
      {
        // The working area excludes the taskbar, so the form sits beside it rather than under it.
        Rectangle screen = Screen.FromControl (this).WorkingArea;

        if (initial)
        {
          // The first control's top offset, plus one, is used as the spacing above and below every
          // control. Example: first Top 3 gives marginY 4, and three controls 60 high give
          // 4+3*64=196.
          int    marginY = ((NotificationControl) m_FlowLayoutPanel.Controls [0]).Top + 1;
          int    flowLayoutHeight = marginY;

          foreach (NotificationControl notificationControl in m_FlowLayoutPanel.Controls)
          {
            flowLayoutHeight += (notificationControl.Height + marginY);
          }

          int    screenH = screen.Height;
          int    y = screen.Bottom; 

          if (!m_Location.IsEmpty)
          {
            // With an anchor, the form's bottom edge sits 16 pixels above the anchor's Y, capped
            // at the working-area height, and that value also limits how tall the form may become.
            y = screenH = Math.Min (m_Location.Y - 16, screenH);
          }

          // maxTop is the tallest the panel may be, which is the available height minus the fixed
          // space around the panel.
          int    maxTop = screenH - (Height - m_FlowLayoutPanel.Height);
          // Records how far the buttons sit from the bottom so they can be placed the same
          // distance from the new bottom edge.
          int    bottomMargin = Height - m_DismissAllButton.Top;

          if (flowLayoutHeight > maxTop)
          {
            // Content too tall: the form fills the available height and the panel scrolls.
            Height = screenH;
            m_FlowLayoutPanel.Height = maxTop;
          }
          else
          {
            Height = flowLayoutHeight + (Height - m_FlowLayoutPanel.Height);
            m_FlowLayoutPanel.Height = flowLayoutHeight;
          }

          m_DismissAllButton.Top = Height - bottomMargin;
          m_SettingsButton.Top   = Height - bottomMargin;

          // Grows the form upward from its bottom edge y.
          Top = y - Height;
        }

        if (m_LastCheckedScrollVisible != m_FlowLayoutPanel.VerticalScroll.Visible)
        {
          m_LastCheckedScrollVisible = m_FlowLayoutPanel.VerticalScroll.Visible;

          if (m_LastCheckedScrollVisible)
          {
            // The form and panel widen by the bar width when a scroll bar appears, so the
            // notification controls keep their width, and narrow again when it disappears.
            m_FlowLayoutPanel.Width += SystemInformation.VerticalScrollBarWidth;
            Width                   += SystemInformation.VerticalScrollBarWidth;
          }
          else
          {
            m_FlowLayoutPanel.Width -= SystemInformation.VerticalScrollBarWidth;
            Width                   -= SystemInformation.VerticalScrollBarWidth;
          }
        }

        // Keeps the right edge on the right edge of the working area after any width change.
        Left = screen.Right - Width;

        layoutFilter ();
      }
    }
    #endregion
  }
}
