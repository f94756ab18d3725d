// Stand-in for MapiUtils.exe, the helper through which the listener reaches the mail client's
// address book and journal (GarteTor.MapiHelper). The mail client's store is two files in the data
// folder of the settings: mail-contacts.xml and mail-journal.xml, in the XML of XmlUtils and the
// model classes. It opens no window: where the mail client would show a contact or a journal
// entry, it answers as if the user saved it. Command lines and exit codes are MapiHelper's:
//   --dump-contacts FILE 1|0                  the contacts (with their phones or not) to FILE
//   --open-contact ENTRYID FILE               the contact to FILE; -1 when there is none
//   --create-contact PHONE [NAME] FILE        a new contact with that business phone, to FILE
//   --add-phone-to-contact ENTRYID PHONE TYPE the phone added; 1 when there is no such contact
//   --resolve-contacts FILE                   each item whose contact_phone a contact has gets
//                                             that contact's <contact> element
//   --add-to-journal FILE                     the calls journaled; FILE gets their entry ids
//   --open-journal ENTRYID                    1 when there is no such entry
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Commons;

namespace MapiUtils
{
    class StoreContext : Commons.AppContext
    {
        public StoreContext() : base("MapiUtils") { }
        public override IMapiHelper GetMapiHelper() { return null; }
        public override IFormsUIProvider GetFormsUIProvider() { return null; }
        public override void NotifyError(string message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons) { Console.Error.WriteLine(message); }
        public override void ClearError(string message) { }
    }

    class Program
    {
        static string s_ContactsFile, s_JournalFile;

        static int Main(string[] args)
        {
            try
            {
                string dataFolder = new StoreContext().GetDataFolder();
                s_ContactsFile = Path.Combine(dataFolder, "mail-contacts.xml");
                s_JournalFile = Path.Combine(dataFolder, "mail-journal.xml");
                switch (args[0])
                {
                    case "--dump-contacts":
                    {
                        var contacts = load<Contact>(s_ContactsFile);
                        if (args[2] == "0")
                            contacts.ForEach(c => c.Phones = new List<Contact.Phone>());
                        XmlUtils.SerializeList(contacts, "Contacts", args[1]);
                        return 0;
                    }
                    case "--open-contact":
                    {
                        var contact = load<Contact>(s_ContactsFile).Find(c => c.EntryId == args[1]);
                        if (contact == null)
                            return -1;
                        XmlUtils.SerializeList(new List<Contact> { contact }, "Contacts", args[2]);
                        return 0;
                    }
                    case "--create-contact":
                    {
                        var contacts = load<Contact>(s_ContactsFile);
                        var contact = new Contact
                        {
                            EntryId = Guid.NewGuid().ToString("N"),
                            Name = args.Length > 3 ? args[2] : "New contact",
                            Phones = { new Contact.Phone(args[1], Contact.Phone.PhoneType.BUSINESS) }
                        };
                        contacts.Add(contact);
                        XmlUtils.SerializeList(contacts, "Contacts", s_ContactsFile);
                        XmlUtils.SerializeList(new List<Contact> { contact }, "Contacts", args[args.Length - 1]);
                        return 0;
                    }
                    case "--add-phone-to-contact":
                    {
                        var contacts = load<Contact>(s_ContactsFile);
                        var contact = contacts.Find(c => c.EntryId == args[1]);
                        if (contact == null)
                            return 1;
                        contact.Phones.Add(new Contact.Phone(args[2], (Contact.Phone.PhoneType)int.Parse(args[3])));
                        XmlUtils.SerializeList(contacts, "Contacts", s_ContactsFile);
                        return 0;
                    }
                    case "--resolve-contacts":
                        resolve(args[1]);
                        return 0;
                    case "--add-to-journal":
                    {
                        var journal = load<PhoneCall>(s_JournalFile);
                        var calls = XmlUtils.DeserializeList<PhoneCall>(args[1]);
                        calls.ForEach(c => c.JournalEntryId = Guid.NewGuid().ToString("N"));
                        journal.AddRange(calls);
                        XmlUtils.SerializeList(journal, "Journal", s_JournalFile);
                        XmlUtils.SerializeList(calls, "items", args[1]);
                        return 0;
                    }
                    case "--open-journal":
                        return load<PhoneCall>(s_JournalFile).Exists(c => c.JournalEntryId == args[1]) ? 0 : 1;
                    default:
                        Console.Error.WriteLine("Unknown command " + args[0]);
                        return 2;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 3;
            }
        }

        static List<T> load<T>(string file) where T : Commons.IXmlSerializable, new()
        {
            return File.Exists(file) ? XmlUtils.DeserializeList<T>(file) : new List<T>();
        }

        /// <summary>
        /// Appends to each item the contact that has one of its contact_phone numbers.
        /// </summary>
        static void resolve(string file)
        {
            var contacts = load<Contact>(s_ContactsFile);
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement item in doc.DocumentElement.SelectNodes("item"))
            {
                var contact = item.GetAttribute("contact_phone").Split('|')
                    .Select(phone => contacts.Find(c => c.FindPhone(phone) != null))
                    .FirstOrDefault(c => c != null);
                if (contact != null)
                    contact.Serialize((XmlElement)item.AppendChild(doc.CreateElement("contact")));
            }
            doc.Save(file);
        }
    }
}
