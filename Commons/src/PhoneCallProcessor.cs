using System.Collections.Generic;
using log4net;

namespace Commons
{
    /// <summary>
    /// Call jobs over ApiClient with the account and phone line of the context. Failures go to the
    /// context's ErrorProcessor and give null or false.
    /// </summary>
    public class PhoneCallProcessor : ApiProcessor
    {
        public PhoneCallProcessor(AppContext context)
            : base(context)
        {
            m_Logger = LogManager.GetLogger(typeof(PhoneCallProcessor));
        }

        /// <summary>
        /// The calls the PBX lists as active, or null when the request failed.
        /// </summary>
        public List<PhoneCall> GetActiveCalls()
        {
            return wrapApiMethod(() => m_ApiClient.GetActiveCallsList(m_Context.GetUserName(), m_Context.GetPassword()));
        }

        /// <summary>
        /// Has the PBX ring the configured phone line (its internal number) and then the number. The placed call is
        /// announced to the context, so the calls listener knows it as ours, and the number goes
        /// to the recent numbers. Returns null when the call was not placed.
        /// </summary>
        public PhoneCall PlaceCall(Contact contact, string number)
        {
            PhoneCall call = wrapApiMethod(() =>
            {
                PhoneLine line = getPhoneLine();
                var ids = m_ApiClient.MakeCall(m_Context.GetUserName(), m_Context.GetPassword(), line.CallerInternalId, number, number, line.CallerId, m_Context.GetPhoneAutoAnswer(), false);
                return new PhoneCall()
                {
                    CallId = ids.Item1,
                    UniqueId = ids.Item2,
                    SType = "api",
                    IsOutlookCall = true,
                    Contact = contact,
                    CallerIdInternal = line.CallerInternalId,
                    CalledNumber = number,
                    DNumber = number
                };
            });
            if (call != null)
            {
                m_Logger.Info("Call placed: " + call.CallId);
                m_Context.NotifyAboutNewPlacedCall(call);
                m_Context.SetLastNumber(number);
            }
            return call;
        }

        public bool AbortCall(PhoneCall call)
        {
            return wrapApiMethod(() =>
            {
                m_ApiClient.AbortCall(m_Context.GetUserName(), m_Context.GetPassword(), call.CallId, call.UniqueId);
                return true;
            });
        }

        /// <summary>
        /// Answers the call on the configured phone line.
        /// </summary>
        public bool PickUpCall(PhoneCall call)
        {
            return wrapApiMethod(() =>
            {
                m_ApiClient.PickUpCall(m_Context.GetUserName(), m_Context.GetPassword(), call.CallId, getPhoneLine().CallerInternalId);
                return true;
            });
        }

        private PhoneLine getPhoneLine()
        {
            PhoneLine line = m_Context.GetPhoneLine();
            if (line == null)
                throw new PhoneLineConfigurationError();
            return line;
        }
    }
}
