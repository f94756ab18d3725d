/*
 * Polls for SMS messages newer than the context's last seen timestamp, keeps the incoming ones,
 * attaches resolved contacts and raises Accepted with them. The base timer calls doListen every
 * CheckNewSmsPeriodSecs seconds. The stored timestamp moves to the newest message of each fired
 * batch, so the next poll starts past it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Commons;
using System.Threading;

namespace GarteTor
{
    public class SmsListener : ApiListener
    {
        public class NewSmsEventArgs : ListenerEventArgs
        {
            private List<SmsMessage> m_Messages;

            public List<SmsMessage> Messages
            {
                get { return m_Messages; }
                set { m_Messages = value; }
            }
        }
        
        private SmsProcessor m_Processor = null;

        public SmsListener(ListenerContext context) : base(context)
        {
            m_Processor = new SmsProcessor(context);

            m_Logger = log4net.LogManager.GetLogger(typeof(SmsListener));
        }

        protected override int getListeningPeriod()
        {
            // Converts seconds to the milliseconds the base timer expects: 30 becomes 30000, and 0
            // makes UpdateConfiguration stop the timer.
            return m_Context.GetCheckNewSmsPeriodSecs() * 1000;
        }

        protected override void doListen()
        {
            try
            {
                m_Logger.Info("thread " + Thread.CurrentThread.ManagedThreadId);

                List<SmsMessage> messages = m_Processor.GetSMSMessages(m_Context.GetLastSMSTimestamp());

                if (messages != null && messages.Count > 0)
                {
                    // Outgoing messages are dropped here. If none remain, nothing is fired and the
                    // stored timestamp stays where it was.
                    messages = messages.FindAll(msg => msg.Direction == EDirection.Incoming);

                    if (messages != null && messages.Count > 0)
                    {
                        m_Logger.Info("There are " + messages.Count + " new messages");

                        List<SmsMessage> resolved = m_Context.GetMapiHelper().ResolveContacts<SmsMessage>(messages);
                        resolved.ForEach(rmsg => {
                            // Copies each resolved contact back onto the message with the same Id,
                            // so the event carries the filtered list with contacts filled in.
                            messages.Find(msg => (msg.Id == rmsg.Id)).Contact = rmsg.Contact;
                        });

                        m_Context.SetLastSmsTimestamp(messages.Max(msg => msg.Timestamp));

                        fireAccepted(new NewSmsEventArgs() { Messages = messages });
                    }
                }
                else
                {
                    m_Logger.Info("There are no new messages. thread " + Thread.CurrentThread.ManagedThreadId);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("doListen failed", ex);
                // Rethrown after logging, so onTimer logs it again and then re-enables the timer.
                throw;
            }
        }
    }
}
