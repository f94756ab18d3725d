/*
 * Opens the application's dialogs and record windows. Each local form is kept in a field that acts
 * as a re-entry guard: while it is non-null, a second request is ignored or, for settings, passed
 * to the open form. Contact, journal and call/SMS requests go to an Outlook-side forms provider
 * when the context supplies one, and otherwise to MAPI helpers or local forms. The settings,
 * call/SMS and SMS dialogs are shown inside an error-processor Form mode scope that ends when the
 * dialog closes.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using log4net;
using Commons;
using System.Threading.Tasks;


namespace GarteTor
{
  /// <summary>
  /// Derives from MarshalByRefObject, so calls from another application domain reach this instance
  /// through a proxy rather than a copy.
  /// </summary>
  [SecurityPermission(SecurityAction.Demand)]
  class FormsProvider : MarshalByRefObject, IFormsUIProvider
  {
    private ListenerContext m_Context = null;
    private SmsForm m_SmsForm = null;
    private CallSmsForm m_CallSmsForm = null;
    private AboutForm m_AboutForm = null;
    private SettingsForm m_SettingsForm = null;
    private ErrorForm m_ErrorForm = null;
    private ILog m_Logger = LogManager.GetLogger(typeof(FormsProvider));

    public FormsProvider(ListenerContext context)
    {
      m_Context = context;
    }

    /// <summary>
    /// Returns true when the dialog ends with OK. It also returns true when a settings form is
    /// already open, in which case the message is shown in that form instead.
    /// </summary>
    public bool OpenSettingsForm(string errorMessage, bool openNotifications)
    {
      if (m_SettingsForm == null)
      {
        using (m_Context.GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
        {
          // ShowDialog blocks until the user closes the form; the field is cleared afterwards,
          // even when the dialog throws, and the form disposed, so the next call opens a fresh one.
          using (m_SettingsForm = new SettingsForm(m_Context, errorMessage, openNotifications))
          {
            try
            {
              return m_SettingsForm.ShowDialog() == DialogResult.OK;
            }
            finally
            {
              m_SettingsForm = null;
            }
          }
        }
      }
      else
      {
        m_SettingsForm.ShowMessage(errorMessage);
        return true;
      }
    }

    /// <summary>
    /// Returns false without showing anything when an error form is already open, so errors raised
    /// while one is showing do not stack dialogs.
    /// </summary>
    public bool OpenErrorForm(string errorMessage, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
    {
      if (m_ErrorForm == null)
      {
        using (m_ErrorForm = new ErrorForm(m_Context, errorMessage, buttons))
        {
          try
          {
            return m_ErrorForm.ShowDialog() == DialogResult.OK;
          }
          finally
          {
            m_ErrorForm = null;
          }
        }
      }
      else
        return false;
    }

    /// <summary>
    /// Outlook failures are logged and yield null. The MAPI fallback has no catch, so its
    /// exceptions reach the caller.
    /// </summary>
    public Contact OpenContactForm(string entryId)
    {
      var outlookFormsProvider = getOutlookFormsProvider();
      if (outlookFormsProvider != null)
      {
        m_Logger.Info("Call Outlook for ContactForm");
        try
        {
          return outlookFormsProvider.OpenContactForm(entryId);
        }
        catch (Exception ex)
        {
          m_Logger.Error("OpenContactForm failed", ex);
          return null;
        }
      }
      else
        return m_Context.GetMapiHelper().OpenContact(entryId);
    }

    /// <summary>
    /// Follows the same pattern as OpenContactForm: Outlook first, with logged failures returning
    /// null, and MAPI creation otherwise.
    /// </summary>
    public Contact OpenCreateContactForm(string phone, string name)
    {
      var outlookFormsProvider = getOutlookFormsProvider();
      if (outlookFormsProvider != null)
      {
        m_Logger.Info("Call Outlook for CreateContactForm");
        try
        {
          return outlookFormsProvider.OpenCreateContactForm(phone, name);
        }
        catch (Exception ex)
        {
          m_Logger.Error("OpenCreateContactForm failed", ex);
          return null;
        }
      }
      else
        return m_Context.GetMapiHelper().CreateContact(phone, name);
    }

    /// <summary>
    /// Outlook errors are only logged; the MAPI path is called without a catch.
    /// </summary>
    public void OpenJournalEntryForm(string entryId)
    {
      var outlookFormsProvider = getOutlookFormsProvider();
      if (outlookFormsProvider != null)
      {
        m_Logger.Info("Call Outlook for JournalForm");
        try
        {
          outlookFormsProvider.OpenJournalEntryForm(entryId);
        }
        catch (Exception ex)
        {
          m_Logger.Error("OpenJournalEntryForm failed", ex);
        }
      }
      else
        m_Context.GetMapiHelper().OpenJournalEntry(entryId);
    }

    /// <summary>
    /// With Outlook available, any open local call/SMS form is closed first, and the Outlook call
    /// runs on a long-running task, so this method returns without waiting. Without Outlook, a
    /// local modal form opens only when none is already open.
    /// </summary>
    public void OpenCallSmsForm(Contact contact, int phoneIdx, bool forSms)
    {
      var outlookFormsProvider = getOutlookFormsProvider();
      if (outlookFormsProvider != null)
      {
        m_Logger.Info("Call Outlook for CallSmsForm");
        if (m_CallSmsForm != null)
        {
          FormUtils.InvokeIfRequired(m_CallSmsForm, f => f.Close());
          m_CallSmsForm = null;
        }

        Task.Factory.StartNew(
          () => outlookFormsProvider.OpenCallSmsForm(contact, phoneIdx, forSms),
          TaskCreationOptions.LongRunning);
      }
      else if (m_CallSmsForm == null)
      {
        using (m_Context.GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
        {
          m_Logger.Info("Open local CallSmsForm");
          using (m_CallSmsForm = new CallSmsForm(m_Context, contact, phoneIdx, forSms))
          {
            try
            {
              m_CallSmsForm.ShowDialog();
            }
            finally
            {
              m_CallSmsForm = null;
            }
          }
        }
      }
    }

    /// <summary>
    /// All work runs on a background task, so the caller returns immediately. A blank smsLine
    /// argument falls back to the configured SMS line.
    /// </summary>
    public void OpenHistoryForm(string callerId, string smsLine = null)
    {
      Task.Factory.StartNew(
        () =>
        {
          try
          {
            if (string.IsNullOrWhiteSpace(smsLine))
            {
              smsLine = m_Context.GetSmsLine();
              if (string.IsNullOrWhiteSpace(smsLine))
              {
                throw new SmsLineConfigurationError();
              }
            }

            // With trimmed lines "A" and "B", the URL is the company URL followed by
            // "/messages/index/A/B".
            var actionUrl = m_Context.GetCompanyUrl() + "/messages/index/" + smsLine.TrimPhone() + "/" +
                            callerId.TrimPhone();
            SystemUtils.OpenUrl(actionUrl);
          }
          catch (ConfigurationError)
          {
            throw;
          }
          catch (Exception ex)
          {
            m_Logger.Error("OpenHistoryForm failed", ex);
          }
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// A null message, or an SMS form that is already open, makes this call do nothing.
    /// </summary>
    public void OpenSmsMessageForm(SmsMessage message)
    {
      if (message != null)
      {
        if (m_SmsForm == null)
        {
          using (m_Context.GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
          {
            using (m_SmsForm = new SmsForm(m_Context, message))
            {
              m_Logger.Info("Open local SmsForm");
              try
              {
                m_SmsForm.ShowDialog();
              }
              finally
              {
                m_SmsForm = null;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Unlike settings, the About dialog is shown without an error-processor mode scope.
    /// </summary>
    public void OpenAboutForm()
    {
      if (m_AboutForm == null)
      {
        using (m_AboutForm = new AboutForm(m_Context))
        {
          try
          {
            m_AboutForm.ShowDialog();
          }
          finally
          {
            m_AboutForm = null;
          }
        }
      }
    }

    /// <summary>
    /// Returns null when the context has no Outlook service; callers treat null as "use the local
    /// fallback".
    /// </summary>
    private IFormsUIProvider getOutlookFormsProvider()
    {
      var outlookService = m_Context.GetOutlookService();
      return outlookService != null ? outlookService.GetFormsUIProvider() : null;
    }

  }
}
