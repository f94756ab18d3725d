/*
 * Turns exceptions into user-facing error reports, choosing the style by a stack of modes whose
 * top is the current one. The constructor pushes Default. EnterMode returns a disposable scope
 * that pushes a mode only if it differs from the current one and pops it on Dispose, so scopes
 * must be disposed in reverse order. ProcessError logs the error, builds a message from its exact
 * type and reports it through the context, or through forms in Form mode.
 */
using System;
using System.Collections.Generic;

using log4net;

namespace Commons
{
    public class ErrorProcessor
    {
        public enum EMode
        {
            Default,
            Operation,
            Form
        }

        /// <summary>
        /// Bit flags. ReportRetry reuses bit 1, the Settings bit, so its value is 3, equal to
        /// Report | Settings.
        /// </summary>
        public enum Buttons
        {
            NoButtons   = 0,
            Settings    = 1,
            Report      = 1 << 1,
            ReportRetry = Report | 1
        }

        public class ErrorMode: IDisposable
        {
            ErrorProcessor Processor = null;
            bool           ExitMode  = false;

            public ErrorMode(ErrorProcessor processor, EMode mode, string operationName = null)
            {
                Processor = processor;
                // Only the mode is compared, not the operation name: entering Operation "Send"
                // inside Operation "Save" pushes nothing, and messages keep saying "Save".
                if(mode != Processor.getCurrentMode())
                {
                    ExitMode = true;
                    Processor.enterMode(mode, operationName);
                }
            }

            public void Dispose()
            {
                if(ExitMode)
                {
                    Processor.exitCurrentMode();
                }
            }
        }

        private AppContext                              m_Context = null;
        /// <summary>
        /// Each entry pairs a mode with an optional operation name used as a message prefix.
        /// </summary>
        private Stack<Tuple<EMode, string>>             m_Modes   = new Stack<Tuple<EMode, string>>();
        private ILog                                    m_Logger  = LogManager.GetLogger(typeof(ErrorProcessor));


        public ErrorProcessor(AppContext context)
        {
            m_Context = context;
            enterMode(EMode.Default);
        }

        public ErrorMode EnterMode(EMode mode, string operationName = null)
        {
            return new ErrorMode(this, mode, operationName);
        }

        /// <summary>
        /// Returns true only for a NetworkingError in Default mode, or when the error form opened
        /// in Form mode returns true; otherwise it returns false, including when the stack is
        /// empty.
        /// </summary>
        public bool ProcessError(Exception error)
        {
            if(m_Modes.Count > 0)
            {
                m_Logger.Error(error);
                var mode = m_Modes.Peek();
                switch(mode.Item1)
                {
                    case EMode.Default:
                    {
                        return processDefaultMode(error);
                    }
                    case EMode.Operation:
                    {
                        return processOperationMode(error, mode.Item2);
                    }
                    case EMode.Form:
                    {
                        return processFormMode(error);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the message with no error text, so for ServerApiError it matches only the
        /// default "Server API Error." text.
        /// </summary>
        public void ClearError(Type errorType)
        {
            if(m_Modes.Count > 0)
            {
                m_Context.ClearError(buildErrorMessage(errorType, null, m_Modes.Peek().Item2));
            }
        }

        private EMode getCurrentMode()
        {
            return (m_Modes.Count > 0)? m_Modes.Peek().Item1: EMode.Default;
        }

        private void enterMode(EMode mode, string operationName = null)
        {
            m_Modes.Push(new Tuple<EMode, string>(mode, operationName));
        }

        private void exitCurrentMode()
        {
            if(m_Modes.Count > 0)
            {
                m_Modes.Pop();
            }
        }

        /// <summary>
        /// Types are compared exactly, so a subclass of a listed error gets the fallback text.
        /// Example: operation "Send SMS" with a NetworkingError gives "Send SMS failed.\nNetworking
        /// Error.".
        /// </summary>
        private string buildErrorMessage(Type errorType, string message, string operationName)
        {
            string errorMessage = (!String.IsNullOrWhiteSpace(operationName))? operationName + " failed.\n": "";

            if(errorType == typeof(ServerAuthError))
            {
                errorMessage += "Authentication Failed.";
            }
            else if(errorType == typeof(InternalServerError))
            {
                errorMessage += "Internal Server Error.";
            }
            else if(errorType == typeof(NetworkingError))
            {
                errorMessage += "Networking Error.";
            }
            else if(errorType == typeof(PhoneLineConfigurationError))
            {
                errorMessage += "Please, configure the Phone line.";
            }
            else if(errorType == typeof(SmsLineConfigurationError))
            {
                errorMessage += "Please, configure the SMS line.";
            }
            else if(errorType == typeof(AccountConfigurationError))
            {
                errorMessage += "Please, enter valid Login/Password information.";
            }
            else if(errorType == typeof(ServerApiError))
            {
                if(String.IsNullOrWhiteSpace(message))
                {
                    message = "Server API Error.";
                }
                errorMessage += message;
            }
            else
            {
                errorMessage += "Internal Application Error.";
            }

            return errorMessage;
        }

        private void notifyError(Exception error, string operationName)
        {
            string message = buildErrorMessage(error.GetType(), error.Message, operationName);
            // Uses is, so subclasses of ConfigurationError also get the Settings button;
            // everything else gets Report.
            Buttons buttons = (((error is ServerAuthError) || (error is ConfigurationError))? Buttons.Settings: Buttons.Report);
            m_Context.NotifyError(message, buttons);
        }

        private bool processDefaultMode(Exception error)
        {
            notifyError(error, null);
            return (error is NetworkingError);
        }

        private bool processOperationMode(Exception error, string operationName)
        {
            notifyError(error, operationName);
            return false;
        }

        /// <summary>
        /// Ignores the operation name. Auth and configuration errors open the settings form, and
        /// networking errors open an error form with ReportRetry, whose result is returned.
        /// </summary>
        private bool processFormMode(Exception error)
        {
            string message = buildErrorMessage(error.GetType(), error.Message, null);
            if((error is ServerAuthError) || (error is ConfigurationError))
            {
                m_Context.GetFormsUIProvider().OpenSettingsForm(message, false);
                return false;
            }
            else if(error is NetworkingError)
            {
                return m_Context.GetFormsUIProvider().OpenErrorForm(message, Buttons.ReportRetry);
            }
            else
            {
                m_Context.GetFormsUIProvider().OpenErrorForm(message, Buttons.Report);
                return false;
            }
        }
    }
}
