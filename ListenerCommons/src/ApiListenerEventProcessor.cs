/*
 * Holds the listener type that an event processor was built for. Its Process method stays the
 * no-op it inherits from EventProcessor.
 */
using System;

namespace ListenerCommons
{
	/// <summary>
	/// 
	/// </summary>
	public class ApiListenerEventProcessor : EventProcessor
	{
		#region Members
		/// <summary>
		/// Set once by the constructor and never changed after that.
		/// </summary>
		private Type m_ListenerType;
		#endregion

		#region Properties
		/// <summary>
		/// 
		/// </summary>
		public Type ListenerType
		{
			get { return m_ListenerType; }
			private set { m_ListenerType = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// 
		/// </summary>
		/// <param name="context"></param>
		/// <param name="listenerType"></param>
		/// <param name="notifier"></param>
		public ApiListenerEventProcessor(AppContext context, Type listenerType, EventNotifier notifier)
			: base(context, notifier)
		{
			// The type is stored as given. A null value is accepted.
			ListenerType = listenerType;
		}
		#endregion
	}
}
