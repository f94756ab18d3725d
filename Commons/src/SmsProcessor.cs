using System.Collections.Generic;
using System.Globalization;
using log4net;

namespace Commons
{
    /// <summary>
    /// SMS jobs over ApiClient with the account and SMS line of the context. Failures go to the
    /// context's ErrorProcessor and give null or false.
    /// </summary>
    public class SmsProcessor : ApiProcessor
    {
        public SmsProcessor(AppContext context)
            : base(context)
        {
            m_Logger = LogManager.GetLogger(typeof(SmsProcessor));
        }

        /// <summary>
        /// The messages of the configured SMS line newer than the given unix time.
        /// </summary>
        public List<SmsMessage> GetSMSMessages(double since)
        {
            return wrapApiMethod(() => m_ApiClient.GetSmsList(m_Context.GetUserName(), m_Context.GetPassword(), getSmsLine(), since.ToString("F0", CultureInfo.InvariantCulture)));
        }

        public bool SendSMS(string line, string to, string text)
        {
            return wrapApiMethod(() =>
            {
                m_ApiClient.SendSms(m_Context.GetUserName(), m_Context.GetPassword(), checkLine(line), to, text);
                return true;
            });
        }

        public bool DeleteSMS(string line, string id)
        {
            return wrapApiMethod(() =>
            {
                m_ApiClient.DeleteSms(m_Context.GetUserName(), m_Context.GetPassword(), checkLine(line), id);
                return true;
            });
        }

        private string getSmsLine()
        {
            return checkLine(m_Context.GetSmsLine());
        }

        private static string checkLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                throw new SmsLineConfigurationError();
            return line;
        }
    }
}
