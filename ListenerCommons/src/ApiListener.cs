using System;
using System.Timers;
using log4net;
using Timer = System.Timers.Timer;

namespace ListenerCommons
{
	/// <summary>
	/// 
	/// </summary>
	public abstract class ApiListener
	{
		#region Events
		/// <summary>
		/// 
		/// </summary>
		public event EventHandler<ListenerEventArgs> Accepted = (sender, e) => { };
		#endregion

		#region Members
		protected AppContext m_Context = null;
		protected ILog m_Logger = null;
		private Timer m_Timer = null;
		#endregion

		#region Constructors
		/// <summary>
		/// 
		/// </summary>
		/// <param name="context"></param>
		public ApiListener(AppContext context)
		{
			m_Context = context;
		}
		#endregion

		#region Properties
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public AppContext GetContext()
		{
			return m_Context;
		}
		#endregion

		#region Methods
		/// <summary>
		/// 
		/// </summary>
		public void StartListening()
		{
			if(m_Timer == null)
			{
				// Interval is in milliseconds and System.Timers.Timer rejects a value that is not
				// positive; UpdateConfiguration only reaches this branch when the period is above
				// zero.
				m_Timer = new Timer(getListeningPeriod());
				m_Timer.Elapsed += new ElapsedEventHandler(onTimer);
				m_Timer.AutoReset = true;
				m_Timer.Enabled = true;
			}
			else
			{
				// Interval is reassigned only on a real change, because setting it on a running
				// timer restarts the countdown.
				if(getListeningPeriod() != m_Timer.Interval)
				{
					m_Timer.Interval = getListeningPeriod();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void StopListening()
		{
			if(m_Timer != null)
			{
				// The field is nulled after Dispose so the next StartListening builds a fresh
				// timer instead of reusing a disposed one.
				m_Timer.Stop();
				m_Timer.Dispose();
				m_Timer = null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateConfiguration()
		{
			// A period of zero or less stops polling. A positive period starts polling or retunes
			// the running timer.
			if(getListeningPeriod() > 0)
			{
				StartListening();
			}
			else
			{
				StopListening();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void Invoke()
		{
			// Serializes doListen between the timer callback and any direct Invoke call, so two
			// polls never run at once on one listener.
			lock(this)
			{
				doListen();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="eventArgs"></param>
		protected void fireAccepted(ListenerEventArgs eventArgs)
		{
			// Stamps the listener on the args so handlers shared by several listeners can tell
			// which one fired.
			eventArgs.Sender = this;

			// Accepted starts as a no-op lambda that callers cannot remove, so raising the event
			// with no subscribers never hits a null delegate.
			Accepted(this, eventArgs);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void onTimer(Object sender, ElapsedEventArgs e)
		{
			try
			{
				// Elapsed runs on a thread-pool thread; disabling first keeps a slow doListen from
				// overlapping the next tick. The finally block re-enables the timer even when the
				// poll throws, unless it was stopped meanwhile.
				m_Timer.Enabled = false;
				Invoke();
			}
			catch(Exception exception)
			{
				m_Logger.Error("onTimer failed", exception);
			}
			finally
			{
				// Only the timer still in use restarts: StopListening or a period of zero may have
				// stopped and dropped this one meanwhile.
				Timer timer = m_Timer;
				if(timer == sender)
				{
					timer.Enabled = true;
				}
			}
		}
		#endregion

		#region Abstracts
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		protected abstract Int32 getListeningPeriod();

		/// <summary>
		/// 
		/// </summary>
		protected abstract void doListen();
		#endregion

		#region Event data structures
		/// <summary>
		/// 
		/// </summary>
		public class ListenerEventArgs : EventArgs
		{
			#region Members
			private ApiListener m_Sender = null;
			#endregion

			#region Properties
			/// <summary>
			/// 
			/// </summary>
			public ApiListener Sender
			{
               get => m_Sender;
               set => m_Sender = value;
            }
			#endregion

			#region Constructors
			/// <summary>
			/// 
			/// </summary>
			public ListenerEventArgs()
			{
			}
			#endregion
		}
		#endregion
	}
}
