/*
 * Polls the phone API at the configured period and reconciles the returned active calls with the
 * calls it tracks. Each poll skips internal calls, updates calls already known by CallId, and
 * treats the rest as new. A new call that matches one placed from this application, as reported
 * through NewCallPlaced, is marked outgoing and takes its contact and numbers from the stored
 * call. Tracked calls missing from the poll are completed, dropped and journaled. New calls get
 * their contacts resolved before being tracked and announced through fireAccepted.
 */
using System;
using System.Collections.Generic;
using log4net;
using Commons;

namespace GarteTor
{
  public class PhoneCallsListener : ApiListener
  {
    public class PhoneCallsListenerEventArgs : ListenerEventArgs
    {
      private List<PhoneCall> m_Calls;

      public List<PhoneCall> Calls { get { return m_Calls; } set { m_Calls = value; } }
    }

    private PhoneCallProcessor m_Processor;
    private List<PhoneCall> m_ActiveCalls;
    private List<PhoneCall> m_OurCalls;

    public PhoneCallsListener(ListenerContext context)
      : base(context)
    {
      m_Logger = LogManager.GetLogger(typeof(PhoneCallsListener));
      m_Processor = new PhoneCallProcessor(context);
      m_ActiveCalls = new List<PhoneCall>();
      m_OurCalls = new List<PhoneCall>();
      m_Context.NewCallPlaced += onNewCallPlaced;
    }

    /// <summary>
    /// Converts seconds to milliseconds: a setting of 5 gives 5000.
    /// </summary>
    protected override int getListeningPeriod()
    {
      return m_Context.GetCheckNewCallsPeriodSecs() * 1000;
    }

    protected override void doListen()
    {
      try // А по идее и так исключений быть не должно
      {
        var calls = m_Processor.GetActiveCalls();
        // Null means the query failed. Returning here leaves the tracked calls untouched, so a
        // failed poll is not read as every call having ended.
        if (calls == null)
        {
          m_Logger.Info("Connection error. Skipped.");
          return;
        }
        if (calls.Count > 0)
          m_Logger.Info(calls.Count.ToString() + " active calls");

        List<PhoneCall> newCalls = null;
        foreach (var newCall in calls)
        {
          newCall.Dump(m_Logger);
          if (newCall.Direction == EDirection.Internal)
          {
            m_Logger.Info("Internal call. Skipped.");
            continue;
          }
          // Проверка, есть ли уже звонок в списке активных
          var call = m_ActiveCalls.Find(call1 => call1.CallId == newCall.CallId);
          // Если нет
          if (call == null)
          {
            // Может найдется звонок с таким CallId среди наших звонков
            PhoneCall storedCall = checkIfOurOutgoingCall(newCall.CallId);
            if (storedCall != null)
            {
              newCall.IsOutlookCall = true;
              newCall.Direction = EDirection.Outgoing;
              newCall.CallerIdInternal = m_Context.GetPhoneLine().CallerInternalId;
              newCall.Contact = storedCall.Contact;
              newCall.CalledNumber = storedCall.CalledNumber;
              newCall.DNumber = storedCall.DNumber;
              m_Logger.Info("Found as Outlook's unhooked outgoing call. Updated.");
            }
            else if (newCall.IsSuspectedToBeOur(m_Context.GetPhoneLine()))
            {
              m_Logger.Info("Call is suspected to be our. Skipped for a while.");
              newCall.Dump(m_Logger);
              continue;
            }
            m_Logger.Info("New call: " + newCall.Direction + " state " + newCall.State);
            if (newCalls == null)
              newCalls = new List<PhoneCall>();
            newCalls.Add(newCall);
          }
          else
          {
            call.Update(newCall);
          }
        }

        // Completion is detected by absence: any tracked call whose CallId is missing from this
        // poll counts as finished.
        var completedCalls = m_ActiveCalls.FindAll(activeCall => !calls.Exists(call => call.CallId == activeCall.CallId));
        if (completedCalls.Count > 0)
        {
          foreach (var call in completedCalls)
          {
            call.Complete();
            m_ActiveCalls.Remove(call);
            // m_OurCalls is read and written only under a lock on itself, here and in addOurCall
            // and checkIfOurOutgoingCall.
            lock (m_OurCalls)
              m_OurCalls.RemoveAll(c=> c.CallId == call.CallId);
          }
          m_Context.GetMapiHelper().AddCompletedCallsToJournal(completedCalls);
        }

        // Обработка новых статусов
        if (newCalls != null)
        {
          var resolvedCalls = m_Context.GetMapiHelper().ResolveContacts(newCalls);
          // Copies each resolved contact onto the new call whose CallId equals the result's Id.
          resolvedCalls.ForEach(rcall => newCalls.Find(call => call.CallId == rcall.Id).Contact = rcall.Contact);
          m_ActiveCalls.AddRange(newCalls);
          // Listeners receive their own copy of the new-call list.
          fireAccepted(new PhoneCallsListenerEventArgs() { Calls = new List<PhoneCall>(newCalls) });
        }
      }
      catch (System.Exception ex)
      {
        m_Logger.Error("doListen failed", ex);
        throw;
      }
    }

    void onNewCallPlaced(object sender, EventArgs e)
    {
      PhoneCall newCall = (e as AppContext.NewPlacedCallEventArgs).Call;
      if (newCall != null)
      {
        addOurCall(newCall);
      }
    }

    /// <summary>
    /// Adding a CallId that is already present is ignored, so repeated NewCallPlaced events do not
    /// create duplicates.
    /// </summary>
    private void addOurCall(PhoneCall call)
    {
      lock (m_OurCalls)
        if (!m_OurCalls.Exists(c=> c.CallId == call.CallId))
        {
          m_Logger.Info("Add our call");
          m_OurCalls.Add(call);
        }
    }

    /// <summary>
    /// Returns null when no call placed from this application has the given CallId.
    /// </summary>
    private PhoneCall checkIfOurOutgoingCall(string callId)
    {
      m_Logger.Info("checkIfOurOutgoingCall " + callId);
      lock (m_OurCalls)
        return m_OurCalls.Find(call => call.CallId == callId);
    }

  }
}
