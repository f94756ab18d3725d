/*
 * Base class for API callers: it builds an ApiClient from the context's API URL and runs each call
 * through a retry loop that hands exceptions to the context's error processor. Other threads can
 * set the cancellation flag and detach the progress UI, so the flag is only read and written under
 * a lock on the instance.
 */
using System;
using log4net;

namespace Commons
{
    public class ApiProcessor
    {
        protected AppContext m_Context = null;
        protected IOperationProgressUIProvider m_OperationProgressUIProvider = null;
        /// <summary>
        /// Every wrapped call resets this with ClearCancellation before its first attempt, so a
        /// Cancel made before the call starts has no effect on it.
        /// </summary>
        protected bool m_IsCancelled = false;
        protected ApiClient m_ApiClient = null;
        protected ILog m_Logger = null;

        protected delegate T ApiMethod<T>();

        public ApiProcessor(AppContext context)
        {
            m_Context = context;
            m_ApiClient = new ApiClient(context.GetApiUrl());
        }

        public AppContext GetContext()
        {
            return m_Context;
        }

        public void SetProgressUIProvider(IOperationProgressUIProvider opUI)
        {
            m_OperationProgressUIProvider = opUI;
        }

        public void DetachProgressUI()
        {
            lock (this)
            {
                m_OperationProgressUIProvider = null;
            }
        }

        public void Cancel()
        {
            lock (this)
            {
                m_IsCancelled = true;
            }
        }

        public bool IsCancelled()
        {
            lock (this)
            {
                return m_IsCancelled;
            }
        }

        public void ClearCancellation()
        {
            lock (this)
            {
                m_IsCancelled = false;
            }
        }

        /// <summary>
        /// Retries apiMethod for as long as ProcessError returns true for the exception. If
        /// ProcessError returns false, or a cancel is seen before an attempt, the loop ends and the
        /// default of T is returned.
        /// </summary>
        protected T wrapApiMethod<T>(ApiMethod<T> apiMethod)
        {
            T result = default(T);
            ClearCancellation();
            bool hadError = false;
            while (true)
            {
                try
                {
                    if (!IsCancelled())
                    {
                        result = apiMethod();

                        // A success after at least one handled failure clears the NetworkingError
                        // state in the error processor.
                        if (hadError)
                            m_Context.GetErrorProcessor().ClearError(typeof(NetworkingError));
                    }
                }
                catch (Exception ex)
                {
                    if (m_Context.GetErrorProcessor().ProcessError(ex))
                    {
                        hadError = true;
                        continue;
                    }
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// The provider is read once into a local, so a concurrent detach cannot null it between
        /// the check and the call.
        /// </summary>
        protected void changeUIState(string newState)
        {
            var provider = m_OperationProgressUIProvider;
            if (provider != null)
            {
                provider.OnChangeState(newState);
            }
        }
    }
}
