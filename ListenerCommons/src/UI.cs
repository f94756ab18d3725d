/*
 * Two notification building blocks. The first is a borderless, topmost popup window that fades in
 * and out through Transition objects supplied by the caller. The second is a user control that
 * acts as its content. The window asks to close by raising WantsToClose with a FormResult. That
 * happens either from its own auto-close timer, which is armed in OnShown from
 * Notification.AutoClosePeriod, or from a subclass. Its fade-out only starts when CloseDown is
 * called. The control reports results through its Close event, and it runs the terminate hook once
 * its hosting form has closed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Transitions;
using log4net;
using Timer = System.Windows.Forms.Timer;

namespace ListenerCommons
{
	#region NotificationForm
	/// <summary>
	/// 
	/// </summary>
	public class NotificationForm : Form
	{
		#region Events
		/// <summary>
		/// 
		/// </summary>
		public event EventHandler<CloseEventArgs> WantsToClose = (sender, e) => { };
		#endregion

		#region Members
		protected Color m_BorderColor = Color.DimGray;
		/// <summary>
		/// Set by CloseDown. Once it is true, doClose raises nothing and CloseDown queues no second
		/// fade.
		/// </summary>
		protected Boolean m_IsClosing = false;
		/// <summary>
		/// Subclasses can set this to false so that OnShown does not arm the auto-close timer.
		/// </summary>
		protected Boolean m_EnableAutoCloseOnStart = true;
		protected ILog m_Logger = null;
		private Timer m_AutoCloseTimer = null;
		/// <summary>
		/// Written by ShowUp and read by OnLoad to place the window vertically.
		/// </summary>
		private Int32 m_StartY = 0;
		private EventNotifier.Notification m_Notification;
		private AppContext m_Context;
		private Boolean m_IsClosed;
		#endregion

		#region Properties
		/// <summary>
		/// 
		/// </summary>
		public EventNotifier.Notification Notification
		{
            get => m_Notification;
            private set => m_Notification = value;
        }

		/// <summary>
		/// 
		/// </summary>
		public AppContext Context
		{
            get => m_Context;
            private set => m_Context = value;
        }

		/// <summary>
		/// 
		/// </summary>
		public Boolean IsClosed
		{
            get => m_IsClosed;
            private set => m_IsClosed = value;
        }
		#endregion

		#region Constructors
		/// <summary>
		/// 
		/// </summary>
		public NotificationForm()
		{
			// This constructor leaves Context and Notification null and skips InitializeComponent.
			IsClosed = false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="notification"></param>
		public NotificationForm(AppContext context, EventNotifier.Notification notification)
		{
			Context = context;
			Notification = notification;
			IsClosed = false;

			InitializeComponent();
		}
		#endregion

		#region Methods
		/// <summary>
		/// 
		/// </summary>
		/// <param name="transition"></param>
		/// <param name="startY"></param>
		public void ShowUp(Transition transition, Int32 startY)
		{
			// Starting fully transparent lets the queued Opacity animation fade the window in.
			Opacity = 0;
			Show();

			m_StartY = startY;
			// Show has already run OnLoad, which placed the window against the screen's right
			// edge. This line sets the bottom edge at startY: for example, startY 800 with Height
			// 262 gives Top 538.
			Top = startY - Height;

			// Only queues the animation on the caller's transition. The caller decides when it
			// runs.
			transition.add(this, "Opacity", 1.0);
		}

		/// <summary>
		/// 
		/// </summary>
		public void PrepareToClose()
		{
			// Stops the auto-close timer without fading, so the window stays until CloseDown is
			// called.
			disableAutoClose();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="transition"></param>
		public void CloseDown(Transition transition)
		{
			if(m_IsClosing == false)
			{
				disableAutoClose();
				m_IsClosing = true;
				transition.add(this, "Opacity", 0.0);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="transition"></param>
		public void Slide(Transition transition, Int32 offset)
		{
			// The offset is relative to the current Top, and a negative value moves the window up.
			// For example, Top 538 with offset -262 targets 276.
			Int32 dest = this.Top + offset;

			transition.add(this, "Top", dest);
		}
		#endregion

		#region Windows API
		/// <summary>
		/// 
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;

				// A null IDesignerHost means the form is not in the designer. At run time, the
				// tool-window style keeps the popup out of the taskbar and Alt+Tab.
				if(GetService(typeof(System.ComponentModel.Design.IDesignerHost)) == null)
				{
					cp.ExStyle |= 0x80;// WS_EX_TOOLWINDOW
				}

				return cp;
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// 
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			IsClosed = true;
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			using(Pen pen = new Pen(m_BorderColor, 1))
			{
				// A one-pixel pen covers width plus one pixels. Subtracting one keeps the right
				// and bottom edges inside the client area.
				e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, Width - 1, Height - 1));
			}
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if(GetService(typeof(System.ComponentModel.Design.IDesignerHost)) == null)
			{
				// Aligns the window's right edge with the right edge of the working area of the
				// screen that contains its current location.
				Location = new Point(Screen.FromPoint(Location).WorkingArea.Right - Width, m_StartY - 1);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			if(GetService(typeof(System.ComponentModel.Design.IDesignerHost)) == null)
			{
				if(m_EnableAutoCloseOnStart == true)
				{
					enableAutoClose();
				}
			}
		}
		#endregion

		#region Auto-close/Explicit Close
		/// <summary>
		/// 
		/// </summary>
		protected void enableAutoClose()
		{
			// The period is in seconds: 5 gives a 5000 ms interval. Zero or a negative value
			// starts no timer.
			Int32 autoClosePeriod = Notification.AutoClosePeriod;

			if(autoClosePeriod > 0)
			{
				m_AutoCloseTimer = new Timer();
				m_AutoCloseTimer.Interval = autoClosePeriod * 1000;
				// doClose disables the timer, so each armed timer raises at most one AutoClosed
				// request.
				m_AutoCloseTimer.Tick += (sender, e)=> doClose(FormResult.AutoClosed);
				m_AutoCloseTimer.Start();
			}
			else
			{
				disableAutoClose();
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		protected void disableAutoClose()
		{
			// Calling this again when there is no timer does nothing.
			if(m_AutoCloseTimer != null)
			{
				m_AutoCloseTimer.Stop();
				m_AutoCloseTimer.Dispose();
				m_AutoCloseTimer = null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		protected void doClose(FormResult result)
		{
			// Once CloseDown has started the fade, further close requests are ignored.
			if(m_IsClosing == false)
			{
				disableAutoClose();

				CloseEventArgs eventArgs = new CloseEventArgs();

				eventArgs.Result = result;

				// Raising WantsToClose is the only effect here. The form does not close itself.
				WantsToClose(this, eventArgs);
			}
		}
		#endregion

		#region Component initialization
		/// <summary>
		/// 
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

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
		#endregion

		#region Event
		/// <summary>
		/// 
		/// </summary>
		public enum FormResult
		{
			/// <summary>
			/// AutoClosed is the only value this file passes itself. The other values come from
			/// callers of doClose or invokeClose.
			/// </summary>
			AutoClosed,
			Closed,
			Processed
		}

		/// <summary>
		/// 
		/// </summary>
		public class CloseEventArgs : EventArgs
		{
			private FormResult m_Result;

			/// <summary>
			/// 
			/// </summary>
			public FormResult Result
			{
               get => m_Result;
               set => m_Result = value;
            }
		}
		#endregion
	}
	#endregion

	#region NotificationControl
	/// <summary>
	/// 
	/// </summary>
	public class NotificationControl : UserControl
	{
		#region Events
		/// <summary>
		/// 
		/// </summary>
		public event EventHandler<CloseEventArgs> Close = (sender, e) => { };
		#endregion

		#region Members
		protected ILog m_Logger = null;
		private AppContext m_Context;
		private EventNotifier.Notification m_Notification;
		#endregion

		#region Properties
		/// <summary>
		/// 
		/// </summary>
		public AppContext Context
		{
            get => m_Context;
            private set => m_Context = value;
        }

		/// <summary>
		/// 
		/// </summary>
		public EventNotifier.Notification Notification
		{
            get => m_Notification;
            private set => m_Notification = value;
        }
		#endregion

		#region Constructors
		/// <summary>
		/// 
		/// </summary>
		public NotificationControl()
		{
			// Context and Notification stay null until Initialize is called.
			Context = null;
			Notification = null;

			InitializeComponent();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="context"></param>
		/// <param name="notification"></param>
		/// <param name="isFormContent"></param>
		public void Initialize(AppContext context, EventNotifier.Notification notification, Boolean isFormContent)
		{
			Context = context;
			Notification = notification;

			// InitializeComponent runs again here and resets BackColor to white before the
			// form-content override below.
			InitializeComponent();

			if(isFormContent)
			{
				BorderStyle = BorderStyle.None;
				BackColor = Color.Transparent;
			}

			// ParentForm must already be set, so Initialize has to be called after the control is
			// placed on a form.
			ParentForm.FormClosed += new FormClosedEventHandler(onParentFormClosed);

			// The subclass hook runs only after the context, notification and close handler are in
			// place.
			initialize();
		}

		/// <summary>
		/// 
		/// </summary>
		protected virtual void initialize()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		protected virtual void terminate()
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// 
		/// </summary>
		protected void invokeClose(NotificationForm.FormResult result)
		{
			CloseEventArgs eventArgs = new CloseEventArgs();

			eventArgs.Result = result;

			// Close starts as a no-op, so a control with no subscribers can still raise it.
			Close(this, eventArgs);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// 
		/// </summary>
		private void onParentFormClosed(object sender, FormClosedEventArgs e)
		{
			// terminate is the subclass cleanup hook. It runs once the hosting form has closed.
			terminate();
		}
		#endregion

		#region Event
		/// <summary>
		/// 
		/// </summary>
		public class CloseEventArgs : EventArgs
		{
			public NotificationForm.FormResult Result;
		}
		#endregion

		#region Component initialization
		/// <summary>
		/// 
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();

			this.BackColor = System.Drawing.Color.White;
			this.Name = "NotificationControl";

			this.ResumeLayout(false);
		}
		#endregion
	}
	#endregion
}
