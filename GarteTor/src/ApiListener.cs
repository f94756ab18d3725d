/*
 * Runs a subclass's polling work on a repeating System.Timers.Timer and publishes results through
 * the Accepted event. Subclasses supply the period in milliseconds through getListeningPeriod and
 * the work through doListen. UpdateConfiguration uses that period to start, retune or stop the
 * timer. Each tick goes through onTimer, which pauses the timer, runs doListen under a lock via
 * Invoke, logs any exception and re-enables the timer. Subclasses raise Accepted through
 * fireAccepted, which stamps this listener onto the event arguments.
 */
using System;
using System.Timers;

namespace GarteTor
{
    public abstract class ApiListener
    {
        public class ListenerEventArgs : EventArgs
        {
            private ApiListener m_Sender;

            public ApiListener Sender
            {
                get { return m_Sender; }
                set { m_Sender = value; }
            }
        }

        /// <summary>
        /// Initialized with an empty handler so Accepted can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<ListenerEventArgs> Accepted = delegate {};

        protected ListenerContext m_Context = null;
        /// <summary>
        /// Left null here; SmsListener assigns it in its constructor, and onTimer uses it to log
        /// failures.
        /// </summary>
        protected log4net.ILog m_Logger = null;
        protected abstract int getListeningPeriod();
        protected abstract void doListen();

        public ApiListener(ListenerContext context)
        {
            m_Context = context;
        }

        public ListenerContext GetContext()
        {
            return m_Context;
        }

        private Timer m_Timer = null;

        /// <summary>
        /// The first call creates the timer. Later calls only change the interval when the period
        /// differs, so a second timer is never created.
        /// </summary>
        public void StartListening()
        {
            if (m_Timer == null)
            {
                m_Timer = new System.Timers.Timer(getListeningPeriod());
                m_Timer.Elapsed += new ElapsedEventHandler(onTimer);
                m_Timer.AutoReset = true;
                m_Timer.Enabled = true;
            }
            else 
            {
                if (getListeningPeriod() != m_Timer.Interval)
                {
                    m_Timer.Interval = getListeningPeriod();
                }
            }
        }

        public void StopListening()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        public void UpdateConfiguration()
        {
            if (getListeningPeriod() > 0)
            {
                StartListening();
            }
            else
            {
                StopListening();
            }
        }

        public void Invoke()
        {
            // Locking on the instance serializes doListen between timer ticks and any direct
            // callers of Invoke.
            lock(this) {
                doListen();
            }
        }

        protected void fireAccepted(ListenerEventArgs eventArgs)
        {
            eventArgs.Sender = this;
            Accepted(this, eventArgs);
        }

        private void onTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Disabled while the work runs so a slow poll cannot overlap the next tick; the
                // finally block restarts it unless it was stopped meanwhile.
                m_Timer.Enabled = false;
                Invoke();
            }
            catch (Exception ex)
            {
                m_Logger.Error("onTimer failed", ex);
            }
            finally
            {
                // Only the timer still in use restarts: StopListening or a period of zero may
                // have stopped and dropped this one meanwhile.
                var timer = m_Timer;
                if (timer == sender)
                {
                    timer.Enabled = true;
                }
            }
        }
    }
}
