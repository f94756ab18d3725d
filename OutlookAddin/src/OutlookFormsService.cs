/*
 * Exposes the add-in's Outlook UI to another process through .NET remoting. The service is
 * marshalled by reference and hands out one lazily created FormsProvider, which opens the
 * settings, error, call/SMS and SMS dialogs, passes contact and journal work to the context's MAPI
 * helper, and opens message history in a browser. Both objects return null from
 * InitializeLifetimeService, so their remoting leases never expire. The provider keeps each open
 * dialog in a field, so a repeat request brings that window forward or is refused instead of
 * opening a second copy.
 */
using Commons;
using log4net;
using System;
using System.Windows.Forms;
using Thread = System.Threading.Thread;
using System.Threading.Tasks;
using System.Security.Permissions;
namespace OutlookAddin
{
    [SecurityPermission(SecurityAction.Demand)]
    class OutlookFormsService: MarshalByRefObject, IRemoteOutlookService
    {
        /// <summary>
        /// Written on the UI thread and read from remoting threads; the call/SMS and SMS dialogs
        /// are marshalled through this form, so they depend on it having been created.
        /// </summary>
        private MainForm m_MainForm = null;
        private AddInContext m_Context = null;
        /// <summary>
        /// Created on the first GetFormsUIProvider call and reused afterwards, so every caller
        /// shares one set of open-dialog fields.
        /// </summary>
        private FormsProvider m_Provider = null;
        private ILog m_Logger = LogManager.GetLogger(typeof(OutlookFormsService));

        public OutlookFormsService(AddInContext context)
        {
            m_Context = context;
            // The main form gets its own single-threaded apartment thread with a message loop so
            // the remoting thread that builds this service is never blocked; until that thread
            // runs, m_MainForm is still null.
            Thread thread = new Thread(() => 
            {
                m_Logger.Info("Run main form");
                m_MainForm = new MainForm();
                Application.Run(m_MainForm);
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            // As a background thread it does not keep the process alive once the foreground
            // threads finish.
            thread.IsBackground = true;
            thread.Start();
        }

        public Form GetMainForm()
        {
            return m_MainForm;
        }

        public AddInContext GetContext()
        {
            return m_Context;
        }

        /// <summary>
        /// A null lease means the proxy held by the remote client stays valid however long it goes
        /// without calling, so Ping is only a liveness check.
        /// </summary>
        override public Object InitializeLifetimeService()
        {
            return null;
        }

        public IFormsUIProvider GetFormsUIProvider()
        {
            try
            {
                m_Logger.Info("GetFormsUIProvider");
                if (m_Provider == null)
                {
                    m_Provider = new FormsProvider(this);
                }
                return m_Provider;
            }
            catch (Exception e)
            {
                // On failure the error is logged and null is returned rather than thrown, so
                // remote callers must handle a null provider.
                m_Logger.Error("GetFormsUIProvider failed", e);
            }
            return null;
        }
        public void Ping()
        {
            m_Logger.Info("Ping");
        }
        

        [SecurityPermission(SecurityAction.Demand)]
        public class FormsProvider: MarshalByRefObject, IFormsUIProvider
        {
            private OutlookFormsService m_Service = null;
            private ErrorForm m_ErrorForm = null;
            private SettingsForm m_SettingsForm = null;
            private CallSmsForm m_CallSmsForm = null;
            private SmsForm m_SmsForm = null;
            private ILog m_Logger = LogManager.GetLogger(typeof(FormsProvider));

            public FormsProvider(OutlookFormsService service) {
                m_Service = service;
            }

            /// <summary>
            /// Returns true only when a newly opened dialog closes with OK; if the form is already
            /// open, errorMessage is passed to it and true is returned at once without waiting.
            /// </summary>
            public bool OpenSettingsForm(string errorMessage, bool openNotifications)
            {
                if (m_SettingsForm == null)
                {
                    // The field is set before the modal call and cleared after it, even when the
                    // dialog throws, so a second request while the dialog is open reaches the else
                    // branch and no second dialog is created.
                    using (var mode = m_Service.GetContext().GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
                    {
                        m_SettingsForm = new SettingsForm(m_Service.GetContext(), errorMessage, openNotifications);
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
                else
                {
                    m_SettingsForm.ShowMessage(errorMessage);
                    return true;
                }
            }

            /// <summary>
            /// Unlike the settings form, this dialog does not switch the error processor into Form
            /// mode. A request while it is open returns false and drops the new message.
            /// </summary>
            public bool OpenErrorForm(string errorMessage, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
            {
                if (m_ErrorForm == null)
                {
                    m_ErrorForm = new ErrorForm(m_Service.GetContext(), errorMessage, buttons);
                    try
                    {
                        return m_ErrorForm.ShowDialog() == DialogResult.OK;
                    }
                    finally
                    {
                        m_ErrorForm = null;
                    }
                }
                return false;
            }

            /// <summary>
            /// The three MAPI calls below have no local error handling, so any exception they raise
            /// reaches the remote caller.
            /// </summary>
            public Contact OpenContactForm(string entryId)
            {
                return m_Service.GetContext().GetMapiHelper().OpenContact(entryId);
            }

            public Contact OpenCreateContactForm(string phone, string name)
            {
                return m_Service.GetContext().GetMapiHelper().CreateContact(phone, name);
            }

            public void OpenJournalEntryForm(string entryId)
            {
                m_Service.GetContext().GetMapiHelper().OpenJournalEntry(entryId);
            }

            /// <summary>
            /// Exceptions from the dialog or the mode switch are logged and swallowed, so the
            /// caller never sees a failure.
            /// </summary>
            public void OpenCallSmsForm(Contact contact, int phoneIdx, bool forSms)
            {
                try
                {
                    m_Logger.Info("OpenCallSmsForm");
                    if (m_CallSmsForm == null)
                    {
                        // While the dialog is open, the error processor runs in Form mode; the
                        // using block restores the earlier mode when the call returns, even on an
                        // exception.
                        using (var mode = m_Service.GetContext().GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
                        {
                            // The dialog is built and shown inside the delegate given to the main
                            // form's InvokeIfRequired, so the field is set and cleared on the
                            // thread that shows it.
                            m_Service.GetMainForm().InvokeIfRequired(f =>
                            {
                                m_CallSmsForm = new CallSmsForm(m_Service.GetContext(), contact, phoneIdx, forSms);
                                try
                                {
                                    m_CallSmsForm.ShowDialog();
                                }
                                finally
                                {
                                    m_CallSmsForm = null;
                                }
                            });
                        }
                    }
                    else
                    {
                        m_CallSmsForm.PlaceOnTop();
                    }
                }
                catch (Exception e)
                {
                    m_Logger.Error("OpenCallSmsForm failed.", e);
                }
            }

            /// <summary>
            /// The work runs on a LongRunning task, so the call returns at once and any failure,
            /// including a missing SMS line, is only logged.
            /// </summary>
            public void OpenHistoryForm(string callerId, string smsLine = null)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // When no line is passed, the configured SMS line is used instead; if that
                        // is blank too, SmsLineConfigurationError is thrown and caught below.
                        if (String.IsNullOrWhiteSpace(smsLine))
                        {
                            smsLine = m_Service.GetContext().GetSmsLine();
                            if (String.IsNullOrWhiteSpace(smsLine))
                            {
                                throw new SmsLineConfigurationError();
                            }
                        }
                        // Both numbers are trimmed by StringUtils.TrimPhone, giving the company
                        // URL followed by /messages/index/<trimmed line>/<trimmed caller id>.
                        var url = m_Service.GetContext().GetCompanyUrl() + "/messages/index/" +
                            StringUtils.TrimPhone(smsLine) + "/" + StringUtils.TrimPhone(callerId);
                        SystemUtils.OpenUrl(url);
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error("OpenHistoryForm failed", e);
                    }
                }, TaskCreationOptions.LongRunning);
            }

            /// <summary>
            /// Follows the same pattern as OpenCallSmsForm but has no catch, so exceptions from the
            /// mode switch or the dialog reach the remote caller.
            /// </summary>
            public void OpenSmsMessageForm(SmsMessage message)
            {
                m_Logger.Info("OpenSmsMessageForm");
                if (m_SmsForm == null)
                {
                    using (var mode = m_Service.GetContext().GetErrorProcessor().EnterMode(ErrorProcessor.EMode.Form))
                    {
                        m_Service.GetMainForm().InvokeIfRequired(f =>
                        {
                            m_Logger.Info("OpenSmsMessageForm open");
                            m_SmsForm = new SmsForm(m_Service.GetContext(), message);
                            try
                            {
                                m_SmsForm.ShowDialog();
                            }
                            finally
                            {
                                m_SmsForm = null;
                            }
                            // ShowDialog blocks, so this line is logged only after the dialog has
                            // closed.
                            m_Logger.Info("OpenSmsMessageForm shown");
                        });
                    }
                }
                else {
                    m_SmsForm.PlaceOnTop();
                }
            }

            /// <summary>
            /// Gives the provider proxy the same unlimited lease as the service that hands it out.
            /// </summary>
            override public Object InitializeLifetimeService()
            {
                return null;
            }

        }
    }
}
