/*
 * Turns error events into on-screen notifications and keeps at most one live notification per
 * message text. Process records each new notification in a local list and hands it to the
 * notifier. ClearError removes notifications by message from both the list and the notifier.
 * Entries flagged IsProcessed are pruned before each lookup, so the same message can notify again
 * once its earlier popup has been handled.
 */
using System;
using System.Collections.Generic;
using Commons;

namespace GarteTor
{
  public class ErrorEventProcessor : EventProcessor
  {
    public class ErrorEventArgs : EventArgs
    {
      string m_ErrorMessage;
      ErrorProcessor.Buttons m_Buttons;
      public string ErrorMessage { get { return m_ErrorMessage; } set { m_ErrorMessage = value; } }
      public ErrorProcessor.Buttons Buttons { get { return m_Buttons; } set { m_Buttons = value; } }
    }

    private List<ErrorNotification> m_ActiveNotifications = new List<ErrorNotification>();
    public ErrorEventProcessor(ListenerContext context, EventNotifier notifier):base(context, notifier)
    {
      m_Logger = log4net.LogManager.GetLogger(typeof(ErrorEventProcessor));
    }

    public void ClearError(string errorMessage)
    {
      m_ActiveNotifications.RemoveAll(n => n != null && n.ErrorMessage == errorMessage);
      Notifier.CloseNotifications(n => n is ErrorNotification && (n as ErrorNotification).ErrorMessage == errorMessage);
    }

    public override void Process(EventArgs eventArgs)
    {
      // When error notifications are turned off, the event is dropped and nothing is recorded.
      if (Context.GetNotifyOnErrors())
      {
        // The cast requires ErrorEventArgs; any other argument type throws InvalidCastException.
        var errorEvent = (ErrorEventArgs)eventArgs;
        // Pruning handled entries first keeps a dismissed popup from suppressing a repeat of its
        // message.
        m_ActiveNotifications.RemoveAll(n => n.IsProcessed);
        ErrorNotification notification = m_ActiveNotifications.Find(n => n.ErrorMessage == errorEvent.ErrorMessage);
        if (notification == null)
        {
          notification = new ErrorNotification(errorEvent.ErrorMessage, errorEvent.Buttons);
          m_ActiveNotifications.Add(notification);
          Notifier.AddNotification(notification);
        }
      }
    }
  }
}
