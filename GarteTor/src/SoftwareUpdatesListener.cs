using System;
using Commons;

namespace GarteTor
{
    internal class SoftwareUpdatesListener : ApiListener
    {
        private SoftwareUpdateProcessor m_Processor = null;

        public SoftwareUpdatesListener(ListenerContext context)
            : base(context)
        {
            m_Processor = new SoftwareUpdateProcessor(context);
            m_Logger = log4net.LogManager.GetLogger(typeof(SoftwareUpdatesListener));
        }

        public class SoftwareUpdatesAvailableEventArgs: ListenerEventArgs
        {
            private SoftwareUpdateInfo m_UpdateInfo = null;
            public SoftwareUpdateInfo UpdateInfo { get { return m_UpdateInfo; } set { m_UpdateInfo = value; } }
        }

        public SoftwareUpdateInfo CheckForUpdates()
        {
            // Calls made through this method are serialised on the shared processor.
            lock (m_Processor)
            {
                return m_Processor.CheckForUpdates();
            }
        }

        protected override int getListeningPeriod()
        {
            // The setting is in seconds and the base class wants milliseconds, e.g. 3600 gives
            // 3,600,000.
            return m_Context.GetCheckSoftwareUpdatesPeriodSecs() * 1000;
        }

        protected override void doListen()
        {
            try
            {
                SoftwareUpdateInfo updatesInfo = CheckForUpdates();
                // An event is raised only when an update is available. A failure is logged and
                // then rethrown to the base listener.
                if (updatesInfo != null)
                {
                    fireAccepted(new SoftwareUpdatesAvailableEventArgs() { UpdateInfo = updatesInfo });
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("doListen failed", ex);
                throw;
            }
        }
    }
}
