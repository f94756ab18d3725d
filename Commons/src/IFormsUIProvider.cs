/*
 * Declares the form-opening calls that a UI layer must supply, keyed by entry ids, contacts, phone
 * numbers and messages.
 */
namespace Commons{
    public interface IFormsUIProvider {
        bool OpenSettingsForm(string errorMessage, bool openNotifications);
        bool OpenErrorForm(string errorMessage, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons);
        Contact OpenContactForm(string entryId);
        Contact OpenCreateContactForm(string phone, string name);
        void OpenJournalEntryForm(string entryId);
        /// <summary>
        /// With the defaults this means no contact, a phone index of -1 and forSms set to false.
        /// </summary>
        void OpenCallSmsForm(Contact contact = null, int phoneIdx = -1, bool forSms = false);
        void OpenSmsMessageForm(SmsMessage message);
        void OpenHistoryForm(string callerId, string smsLine = null);
    }
}
