using System.Collections.Generic;
using Commons;

namespace Tests
{
    /// <summary>
    /// An AppContext for tests: settings in the registry of the user running the tests, errors
    /// and forms recorded instead of shown.
    /// </summary>
    public class TestContext : AppContext, IFormsUIProvider
    {
        /// <summary>
        /// The lock on Errors also guards ErrorButtons, so the two lists stay index-aligned.
        /// </summary>
        public List<string> Errors = new List<string>();
        public List<ErrorProcessor.Buttons> ErrorButtons = new List<ErrorProcessor.Buttons>();
        public List<string> OpenedForms = new List<string>();
        public IMapiHelper MapiHelper;

        public TestContext(string apiUrl = null) : base("Tests")
        {
            Reset();
            // With no apiUrl, the default points at port 1 on loopback, so no test reaches a real
            // server unless it passes a URL.
            writeGlobalValue("ApiUrl", apiUrl ?? "http://127.0.0.1:1/");
            // Stored credentials are cleared so each context starts without a login.
            writeGlobalValue("User", null);
            writeGlobalValue("Password", null);
        }

        /// <summary>The PBX stand-in's demo account with its phone and SMS lines.</summary>
        public static TestContext DemoAccount(string apiUrl)
        {
            var context = new TestContext(apiUrl);
            context.SetGlobal("CompanyUrl", apiUrl.TrimEnd('/'));
            context.SetUserName("demo");
            context.SetPassword("demo123");
            context.SetPhoneLine(new PhoneLine("SIP/101", "5555550101", "101"));
            context.SetSmsLine("5555550199");
            return context;
        }

        public void SetGlobal(string name, object value) { writeGlobalValue(name, value); }
        public void SetCommon(string name, object value) { writeCommonValue(name, value); }

        /// <summary>
        /// Null until a test assigns one, such as a ContactBook.
        /// </summary>
        public override IMapiHelper GetMapiHelper() { return MapiHelper; }
        public override IFormsUIProvider GetFormsUIProvider() { return this; }
        public override void NotifyError(string message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons)
        {
            lock (Errors) { Errors.Add(message); ErrorButtons.Add(buttons); }
        }
        /// <summary>
        /// List.Remove drops only the first matching message.
        /// </summary>
        public override void ClearError(string message) { lock (Errors) Errors.Remove(message); }

        /// <summary>
        /// Each form call is recorded as "Kind:detail" and returns false or null. Tests assert on
        /// OpenedForms instead of a shown window.
        /// </summary>
        public bool OpenSettingsForm(string errorMessage, bool openNotifications) { OpenedForms.Add("Settings:" + errorMessage); return false; }
        public bool OpenErrorForm(string errorMessage, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons) { OpenedForms.Add("Error:" + errorMessage + ":" + buttons); return false; }
        public Contact OpenContactForm(string entryId) { OpenedForms.Add("Contact:" + entryId); return null; }
        public Contact OpenCreateContactForm(string phone, string name) { OpenedForms.Add("CreateContact:" + phone); return null; }
        public void OpenJournalEntryForm(string entryId) { OpenedForms.Add("Journal:" + entryId); }
        public void OpenCallSmsForm(Contact contact = null, int phoneIdx = -1, bool forSms = false) { OpenedForms.Add("CallSms:" + forSms); }
        public void OpenSmsMessageForm(SmsMessage message) { OpenedForms.Add("Sms:" + message.Id); }
        public void OpenHistoryForm(string callerId, string smsLine = null) { OpenedForms.Add("History:" + callerId); }
    }
}

namespace Tests
{
    /// <summary>
    /// An address book in memory, for the dialogs' contact lists.
    /// </summary>
    public class ContactBook : IMapiHelper
    {
        private readonly List<Contact> m_Contacts;

        public ContactBook(params Contact[] contacts) { m_Contacts = new List<Contact>(contacts); }

        public MapiType GetMapiType() { return MapiType.Internal; }
        public bool IsAvailable() { return true; }
        public void Initialize() { }
        /// <summary>
        /// Returns the book's own list, not a copy, so callers that change it change the book.
        /// </summary>
        public List<Contact> LoadContacts(bool withPhones = true) { return m_Contacts; }
        /// <summary>
        /// Gives null when no contact has this EntryId.
        /// </summary>
        public Contact OpenContact(string entryId) { return m_Contacts.Find(c => c.EntryId == entryId); }
        /// <summary>
        /// Always returns null and adds nothing to the book.
        /// </summary>
        public Contact CreateContact(string phone, string name) { return null; }
        public void OpenJournalEntry(string entryId) { }
        public void AddPhoneToContact(string entryId, string phone, Contact.Phone.PhoneType type) { }
        public void ResolveContactsInFile(string fileName) { }
        public List<T> ResolveContacts<T>(List<T> list) where T : IXmlSerializable, new() { return list; }
        public void AddCompletedCallsToJournal(List<PhoneCall> calls) { }
    }
}
