/*
 * Shows a borderless, topmost popup that is hidden from the taskbar, fades in and out through
 * Transition animations, and can ask to close itself on a timer. The caller starts it with ShowUp.
 * The first Show raises OnLoad, which pins the window to the right edge of the screen's working
 * area, and then OnShown, which starts the auto-close timer. When the timer fires, the form does
 * not close itself. It raises WantsToClose with a FormResult, and the listener can then fade it
 * out with CloseDown or move it with Slide. m_IsClosing, set by CloseDown, suppresses further
 * WantsToClose events and repeated fades.
 */
using static GarteTor.EventNotifier;
using log4net;
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Transitions;

namespace GarteTor
{
	public class NotificationForm : Form
	{
        #region Events and Handlers

        public class CloseEventArgs : EventArgs
        {
            public FormResult Result { get; set; }
        }

        public enum FormResult
        {
            AutoClosed,
            Closed,
            Processed
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when nothing
        /// has subscribed.
        /// </summary>
        public event EventHandler<CloseEventArgs> WantsToClose = (c, e) => { };

        #endregion

        #region Members

        private Notification m_Notification = null;
        private ListenerContext m_Context = null;
        private bool m_IsClosed = false;
        
        #endregion // Members

        #region Properties

        public Notification Notification
        {
            get { return m_Notification; }
            private set { m_Notification = value; }
        }

        public ListenerContext Context
        {
            get { return m_Context; }
            private set { m_Context = value; }
        }


        public bool IsClosed
        {
            get { return m_IsClosed; }
            private set { m_IsClosed = value; }
        }
        #endregion
        
        #region Constructors

        protected Color m_BorderColor = Color.DimGray;
		protected bool m_IsClosing = false;
        protected bool m_EnableAutoCloseOnStart = true;
        protected ILog m_Logger = null;
        private System.Windows.Forms.Timer m_AutoCloseTimer = null;

		public NotificationForm()
		{
            IsClosed = false;
		}

        public NotificationForm(ListenerContext context, Notification notification)
        {
            Context = context;
            Notification = notification;
            IsClosed = false;

            InitializeComponent();                      
        }

        #endregion

        public void ShowUp(Transition transition, int startY)
        {
            // Starting at zero opacity keeps the window invisible until the transition below fades
            // it to 1.0.
            this.Opacity = 0;

            // m_StartY must be set before Top and before OnLoad runs, because OnLoad, which the first
            // Show raises, places the window at m_StartY - 1.
            m_StartY = startY;

            this.Show();
            // Puts the bottom edge at startY; with the 262-pixel height set in InitializeComponent
            // and startY 1000, Top becomes 738.
            this.Top = startY - this.Height;

            transition.add(this, "Opacity", 1.0);
        }

        /// <summary>
        /// Only stops any pending auto-close; the form stays open and visible.
        /// </summary>
        public void PrepareToClose()
        {
            disableAutoClose();
        }

        public void CloseDown(Transition transition)
        {
			// Guards against queuing a second fade when CloseDown is called again.
			if(!m_IsClosing)
			{
				disableAutoClose();

				m_IsClosing = true;

				transition.add(this, "Opacity", 0.0);
			}
        }

        public void Slide(Transition transition, int offset)
        {
            // The offset is relative to the current Top, so a negative value moves the form up.
            int newTop = this.Top + offset;

            transition.add(this, "Top", newTop);
        }

        #region Protected Methods

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                // Skips the tool-window style inside the designer, where a designer host service
                // is present.
                bool isDesigner = (this.GetService(typeof(IDesignerHost)) != null);

                if (!isDesigner)
                {
                    // Turn on WS_EX_TOOLWINDOW
                    cp.ExStyle |= 0x00000080;
                }

                return cp;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Set only after the base handler has run, so IsClosed stays false throughout closing.
            IsClosed = true;
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (Pen borderPen = new Pen(m_BorderColor, 1))
            {
                // Width-1 and Height-1 keep the right and bottom border lines inside the form,
                // because a one-pixel rectangle covers one pixel beyond its width and height.
                e.Graphics.DrawRectangle(borderPen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            bool isDesigner = (this.GetService(typeof(IDesignerHost)) != null);

            if (!isDesigner)
            {
                // Screen.FromPoint picks the monitor the form currently sits on; the X value makes
                // the right edge flush with that monitor's working area.
                Location = new Point(Screen.FromPoint(this.Location).WorkingArea.Right - this.Width, m_StartY - 1);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            bool isDesigner = (this.GetService(typeof(IDesignerHost)) != null);

            // A subclass can clear m_EnableAutoCloseOnStart and call enableAutoClose later itself.
            if (!isDesigner && m_EnableAutoCloseOnStart)
            {
                enableAutoClose();
            }
        }

        #endregion

        #region Support Methods

        protected void enableAutoClose()
        {
            // Needs Notification to be set, which only the two-argument constructor does.
            int closeIntervalSec = Notification.AutoClosePeriod;

            // A zero or negative period means the form never closes on its own.
            if (closeIntervalSec > 0)
            {
                m_AutoCloseTimer = new System.Windows.Forms.Timer();
                // AutoClosePeriod is in seconds; the default of 10 closes after 10000 ms.
                m_AutoCloseTimer.Interval = closeIntervalSec * 1000;
                // doClose stops and disposes this timer before raising WantsToClose.
                m_AutoCloseTimer.Tick += (sender, e) => doClose(FormResult.AutoClosed);
                m_AutoCloseTimer.Start();
            }
            else
            {
                disableAutoClose();
            }
        }

        protected void disableAutoClose()
        {
            // Does nothing when no timer exists, so it can be called repeatedly.
            if (m_AutoCloseTimer != null)
            {
                m_AutoCloseTimer.Stop();
                m_AutoCloseTimer.Dispose();
                m_AutoCloseTimer = null;
            }
        }

        protected void doClose(FormResult result)
        {
            // Once CloseDown has started the fade, no further close requests are raised.
            if (!m_IsClosing)
            {
                disableAutoClose();
                // The subscriber decides what happens next, typically by calling CloseDown.
                this.WantsToClose(this, new CloseEventArgs() { Result = result });
            }
        }
        #endregion

        #region Fields

        private int m_StartY = 0;

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // NotificationForm
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotificationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Transparent;
            this.ResumeLayout(false);

        }
    }
}
