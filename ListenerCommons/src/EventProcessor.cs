/*
 * Base event processor that holds the application context and the notifier it was built with. Both
 * are set once by the constructor through private setters. Process does nothing here, so
 * subclasses override it to handle event arguments.
 */
using System;
using log4net;

namespace ListenerCommons
{
	/// <summary>
	/// 
	/// </summary>
	public class EventProcessor
	{
		#region Members
		private AppContext m_Context;
		private EventNotifier m_Notifier;
		/// <summary>
		/// This logger stays null unless a subclass assigns it.
		/// </summary>
		protected ILog m_Logger = null;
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
		public EventNotifier Notifier
		{
            get => m_Notifier;
            private set => m_Notifier = value;
        }
		#endregion

		#region Constructors
		/// <summary>
		/// 
		/// </summary>
		/// <param name="context"></param>
		/// <param name="notifier"></param>
		public EventProcessor(AppContext context, EventNotifier notifier)
		{
			// Context and Notifier have private setters, so these assignments fix them for the
			// object's lifetime.
			Context = context;
			Notifier = notifier;
		}
		#endregion

		#region Methods (virtual)
		/// <summary>
		/// 
		/// </summary>
		/// <param name="eventArgs"></param>
		public virtual void Process(EventArgs eventArgs)
		{
		}
		#endregion
	}
}
