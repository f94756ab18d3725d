/*
 * Keeps an in-memory list of contacts read from an XML file in the application's data folder. It
 * prefers a per-user file named contacts_ plus the Windows account name, falls back to a shared
 * contacts.xml, and writes changes to the per-user file. Initialize must run first; until then the
 * list is null, and lookups find nothing. Editing and creation show ContactForm modally over the
 * main form and save only when it returns OK. ResolveContactsInFile attaches matching contacts to
 * phone numbers in an items XML file, and ImportContacts merges external contacts by name. A flag
 * set when the file exists but cannot be read makes CreateContact and ImportContacts refuse to
 * save over it.
 */
using System;
using System.Collections.Generic;
using Commons;
using System.IO;
using log4net;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

namespace GarteTor
{
    /// <summary>
    /// Provide internal contacts management.
    /// </summary>
    public class InternalContactsProvider : IMapiHelper
    {
        /// <summary>
        /// Cast to ListenerContext in OpenContact and CreateContact to reach the main form; any
        /// other context type makes those casts throw, which is logged and turned into a null
        /// result.
        /// </summary>
        private AppContext m_Context = null;
        /// <summary>
        /// Null until a file has been loaded, and also null when no file exists or loading failed;
        /// it is the one list that every method reads and saves.
        /// </summary>
        private List<Contact> m_Contacts = null;
        /// <summary>
        /// Set while the contacts file exists but could not be read, so that no save overwrites it.
        /// </summary>
        private bool m_LoadFailed = false;
        private ILog m_Logger = LogManager.GetLogger(typeof(InternalContactsProvider));

        /// <summary>
        /// Initialize the provider.
        /// </summary>
        /// <param name="context">Application context</param>
        public InternalContactsProvider(AppContext context)
        {
            // Nothing is read here; Initialize performs the first load.
            m_Context = context;
        }

        /// <summary>
        /// Return the type of contacts provider.
        /// </summary>
        /// <returns>Internal</returns>
        public MapiType GetMapiType()
        {
            return MapiType.Internal;
        }

        /// <summary>
        /// Is the provider available ?
        /// </summary>
        /// <returns>Always return True</returns>
        public bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// Initialize the contacts database
        /// </summary>
        public void Initialize()
        {
            // The returned list is discarded; the result is kept in m_Contacts.
            LoadContacts();
        }

        /// <summary>
        /// (Re)load the contacts from disk.
        /// </summary>
        /// <returns>Return a list of contacts found.</returns>
        public List<Contact> LoadContacts(bool withPhones = true)
        {
            try
            {
                // Both fields are reset first so that a missing file or a failed read never leaves
                // an earlier list or flag in place.
                m_Contacts = null;
                m_LoadFailed = false;

                string windowsUser = WindowsIdentity.GetCurrent().Name.Replace('\\', '_');
                string f = m_Context.GetDataFolder() + "\\contacts_" + windowsUser + ".xml";
                // The shared contacts.xml is read only when the per-user file is absent; saves
                // always target the per-user file, so after the first save the shared file is no
                // longer read for this user.
                if (File.Exists(f) == false)
                {
                    f = m_Context.GetDataFolder() + "\\contacts.xml";
                }

                // When neither file exists, m_Contacts stays null with m_LoadFailed false, and a
                // later CreateContact or ImportContacts starts a new list.
                if (File.Exists(f) == true)
                {
                    m_Contacts = XmlUtils.DeserializeList<Contact>(f);
                    m_Logger.Info(m_Contacts.Count + " contacts loaded");
                }

                return m_Contacts;
            }
            catch (Exception ex)
            {
                m_Logger.Error("LoadContacts() failed.", ex);
                // The flag separates an unreadable file from an absent one; both leave m_Contacts
                // null.
                m_LoadFailed = true;
                return null;
            }
        }

        /// <summary>
        /// Is the contact present in the database.
        /// </summary>
        /// <param name="entryId">Id of the contact</param>
        /// <returns>True if found.</returns>
        public bool ContactExists(string entryId)
        {
            // Returns false both when nothing is loaded and when the id is not in the list.
            if (m_Contacts != null)
            {
                return m_Contacts.Find(c => c.Id == entryId) != null;
            }

            return false;
        }

        /// <summary>
        /// Open a contact.
        /// </summary>
        /// <param name="entryId">Id of the contact.</param>
        /// <returns>The edited contact, or null if not found or the edition was cancelled.</returns>
        public Contact OpenContact(string entryId)
        {
            try
            {
                // If nothing is loaded, Find is called on null and throws; the catch below logs it
                // and returns null.
                Contact contact = m_Contacts.Find(c => c.Id == entryId);
                if (contact != null)
                {
                    ((ListenerContext)m_Context).GetMainForm().InvokeIfRequired(f =>
                    {
                        // The dialog edits the stored instance itself, so a saved change is
                        // already in m_Contacts when the list is serialized.
                        using (ContactForm form = new ContactForm(this.m_Context, contact))
                        {
                            if (form.ShowDialog(((ListenerContext)m_Context).GetMainForm()) == DialogResult.OK)
                            {
                                // After a deletion the removed contact is still returned to the
                                // caller, not null.
                                if (form.Deleted == true)
                                {
                                    this.m_Contacts.Remove(contact);
                                }
                                // Any OK result, save or delete, rewrites the whole list to the
                                // per-user file, even when it was loaded from the shared file.
                                string windowsUser = WindowsIdentity.GetCurrent().Name.Replace('\\', '_');
                                string fileName = m_Context.GetDataFolder() + "\\contacts_" + windowsUser + ".xml";
                                XmlUtils.SerializeList<Contact>(m_Contacts, "Contacts", fileName);
                            }
                            else
                            {
                                // A cancelled dialog returns null; the form wrote nothing to the
                                // contact, so the stored entry is unchanged.
                                contact = null;
                            }
                        }
                    });
                }

                return contact;
            }
            catch (Exception ex)
            {
                // Failures, including those raised while the dialog runs, are logged and reported
                // as null rather than rethrown.
                m_Logger.Error("OpenContact() failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// Create a new contact.
        /// </summary>
        /// <param name="phone">Phone of the new contact</param>
        /// <param name="name">Name of the new contact</param>
        /// <returns>New Contact</returns>
        public Contact CreateContact(string phone, string name)
        {
            try
            {
                Contact contact = new Contact();
                // Each created contact gets a new GUID string as its EntryId.
                contact.EntryId = Guid.NewGuid().ToString();
                // Only null gets the placeholder; an empty string is kept, and the form then
                // refuses to save until a name is typed.
                contact.Name = (name == null) ? "New contact" : name;
                contact.Phones = new List<Contact.Phone>();
                // The given number starts as the contact's single phone, with type BUSINESS.
                contact.Phones.Add(new Contact.Phone(phone, Contact.Phone.PhoneType.BUSINESS));

                ((ListenerContext)m_Context).GetMainForm().InvokeIfRequired(f =>
                {
                    using (ContactForm form = new ContactForm(this.m_Context, contact))
                    {
                        if (form.ShowDialog(((ListenerContext)m_Context).GetMainForm()) == DialogResult.OK)
                        {
                            // No contacts file existed at load time; one that could not be read is kept as it is.
                            if (this.m_Contacts == null)
                            {
                                if (m_LoadFailed)
                                    throw new IOException("The contacts file could not be loaded and is not overwritten.");
                                this.m_Contacts = new List<Contact>();
                            }

                            // The contact joins the list only after OK, so a cancelled new contact
                            // is never stored or saved.
                            this.m_Contacts.Add(contact);

                            string windowsUser = WindowsIdentity.GetCurrent().Name.Replace('\\', '_');
                            string fileName = m_Context.GetDataFolder() + "\\contacts_" + windowsUser + ".xml";
                            XmlUtils.SerializeList<Contact>(m_Contacts, "Contacts", fileName);
                        }
                        else
                        {
                            // A cancelled creation returns null.
                            contact = null;
                        }
                    }
                });

                return contact;
            }
            catch (Exception ex)
            {
                m_Logger.Error("CreateContact() failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// Dummy implementation
        /// </summary>
        public void OpenJournalEntry(string entryId)
        {
            // Only a warning is logged; nothing is stored.
            m_Logger.Warn("OpenJournalEntry(" + entryId + ")");
        }

        /// <summary>
        /// Dummy implementation
        /// </summary>
        public void AddCompletedCallsToJournal(List<PhoneCall> calls)
        {
            // The calls are neither stored nor saved; only a warning is logged.
            m_Logger.Warn("AddCompletedCallsToJournal()");
        }

        /// <summary>
        /// Add a phone to a contact.
        /// Type is passed for external provider like Outlook but ignored here.
        /// </summary>
        /// <param name="entryId">Id of the contact</param>
        /// <param name="phone">Phone to add</param>
        /// <param name="type">Phone type</param>
        public void AddPhoneToContact(string entryId, string phone, Contact.Phone.PhoneType type)
        {
            try
            {
                // Nothing happens, and nothing is logged, when no list is loaded or the id is
                // unknown.
                if (m_Contacts != null)
                {
                    Contact contact = m_Contacts.Find(c => c.Id == entryId);

                    if (contact != null)
                    {
                        Contact.Phone p = new Contact.Phone();
                        p.Number = phone;
                        // The type is stored exactly as passed, without the mapping that
                        // ImportContacts applies.
                        p.Type = type;

                        // The list is saved to the per-user file, as every other change is.
                        contact.Phones.Add(p);
                        // A contact whose Phones is null makes the Add above throw, so the catch
                        // logs it and nothing is saved.
                        string windowsUser = WindowsIdentity.GetCurrent().Name.Replace('\\', '_');
                        string f = m_Context.GetDataFolder() + "\\contacts_" + windowsUser + ".xml";
                        XmlUtils.SerializeList<Contact>(m_Contacts, "Contacts", f);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("AddPhoneToContact() failed.", ex);
            }
        }

        /// <summary>
        /// Add to contacts name and entryId to the taken parameters in the xml file.
        /// </summary>
        /// <param name="fileName">File to resolve.</param>
        public void ResolveContactsInFile(string fileName)
        {
            try
            {
                // A missing file is ignored without an error.
                if (File.Exists(fileName) == false)
                {
                    return;
                }

                // With no contacts loaded there is nothing to match, and the file is left
                // untouched.
                if ((m_Contacts != null) && (m_Contacts.Count > 0))
                {
                    // Trimmed numbers already known to match no contact, so later items skip the
                    // scan of all contacts.
                    HashSet<string> notUsedPhones = new HashSet<string>();
                    // Trimmed numbers already matched, mapped to their contact; both caches last
                    // for this call only.
                    Dictionary<string, Contact> contactsByPhone = new Dictionary<string, Contact>();

                    bool xmlModified = false;

                    XmlDocument doc = new XmlDocument();
                    // With XmlResolver set to null, Load does not resolve external resources the
                    // document refers to.
                    doc.XmlResolver = null;
                    doc.Load(fileName);
                    // Only direct children of the root element named item are examined.
                    XmlNodeList list = doc.DocumentElement.SelectNodes("item");

                    foreach (XmlElement item in list)
                    {
                        if (item.HasAttribute("contact_phone"))
                        {
                            // The attribute may hold several numbers separated by '|', such as
                            // "111|222"; empty pieces from doubled or trailing separators are
                            // dropped.
                            string phones = item.GetAttribute("contact_phone");

                            foreach (string phone in phones.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // The trimmed number is used both as the cache key and for
                                // FindPhone.
                                string trimPhone = StringUtils.TrimPhone(phone);

                                if (notUsedPhones.Contains(trimPhone) == false)
                                {
                                    Contact contact = null;

                                    if (!contactsByPhone.TryGetValue(trimPhone, out contact))
                                    {
                                        // When several contacts share a number, the first one in
                                        // list order wins.
                                        foreach (Contact candidate in m_Contacts)
                                        {
                                            if (candidate.FindPhone(trimPhone) != null)
                                            {
                                                contact = candidate;
                                                break;
                                            }
                                        }

                                        if (contact != null)
                                        {
                                            contactsByPhone.Add(trimPhone, contact);
                                        }
                                        else
                                        {
                                            notUsedPhones.Add(trimPhone);
                                        }
                                    }

                                    // A contact found by the scan or cached by an earlier item
                                    // gets the same treatment.
                                    if (contact != null)
                                    {
                                        XmlElement newnode = doc.CreateElement("contact");
                                        item.AppendChild(newnode);

                                        contact.Serialize(newnode);

                                        xmlModified = true;
                                        // Only the first matching number of an item is used; with
                                        // "111|222" where both match, only the contact for 111 is
                                        // appended.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (xmlModified)
                    {
                        // The file is rewritten only if at least one item received a contact
                        // element.
                        doc.Save(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("ResolveContactsInFile failed", e);
                // Unlike OpenContact, failures here are logged and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Resolve the contacts of the items through a temporary xml file.
        /// </summary>
        /// <typeparam name="T">Type of the items</typeparam>
        /// <param name="list">Items to resolve</param>
        /// <returns>Return the list of items with their resolved contacts.</returns>
        public List<T> ResolveContacts<T>(List<T> list) where T : IXmlSerializable, new()
        {
            try
            {
                // The items go through a file so the same resolution as ResolveContactsInFile
                // applies to in-memory objects.
                string fileName = m_Context.CreateTempFileName("xml");
                // Items are resolved only if T writes each one as an item element carrying a
                // contact_phone attribute under this root.
                XmlUtils.SerializeList<T>(list, "items", fileName);
                ResolveContactsInFile(fileName);

                // The result is read back from the file, so the caller gets the deserialized
                // objects and not the list it passed in.
                return XmlUtils.DeserializeList<T>(fileName);
            }
            catch (Exception e)
            {
                m_Logger.Error("ResolveContacts failed.", e);
                throw;
            }
        }

        /// <returns>Return the list of phone contacts</returns>
        public List<Contact> GetContacts()
        {
            // Returns the live list, not a copy, or null before a successful load.
            return m_Contacts;
        }

        /// <summary>
        /// Import contacts list into current contacts list.
        /// Will not import phone if a contact already exist and already has phone recorded
        /// </summary>
        /// <param name="contacts">List of contacts to import</param>
        /// <param name="importedContactsCount">Count of imported contacts (new contact) if method returns True</param>
        /// <param name="updatedContactsCount">Count of updated contacts (new phone) if method returns True</param>
        /// <param name="failedPhonesCount">Number of failed phones if method returns True</param>
        /// <returns>True if database has been modified</returns>
        public bool ImportContacts(List<Contact> contacts, out int importedContactsCount, out int updatedContactsCount, out int failedPhonesCount)
        {
            // The out counts are zeroed first, so they read zero on every early return or
            // exception.
            importedContactsCount = 0;
            updatedContactsCount = 0;
            failedPhonesCount = 0;

            try
            {
                // A null or empty input returns false without checking m_LoadFailed or touching
                // the file.
                if ((contacts == null) || (contacts.Count == 0))
                {
                    return false;
                }

                bool updated = false;

                // A contacts file that could not be loaded is not overwritten.
                if (m_LoadFailed)
                    throw new IOException("The contacts file could not be loaded and is not overwritten.");

                // With no local contacts, every external contact is imported without name
                // matching, so duplicate names in the input are all kept.
                if ((m_Contacts == null) || (m_Contacts.Count == 0))
                {
                    m_Logger.Info("Import all the " + contacts.Count + " contacts");
                    // Each contact passes through importContact, which gives it a new EntryId and
                    // maps its phone types.
                    m_Contacts = contacts.ConvertAll<Contact>(c => importContact(c));
                    importedContactsCount = m_Contacts.Count;
                    updated = true;
                }
                else
                {
                    foreach (Contact extContact in contacts)
                    {
                        // Names are compared trimmed and lower-cased, so " Help Desk" matches
                        // "help desk"; the first local match wins.
                        Contact localContact = m_Contacts.Find(c => c.Name.Trim().ToLower() == extContact.Name.Trim().ToLower());

                        if (localContact == null)
                        {
                            m_Logger.Info("Contact [" + extContact.Name + "] not found. import");
                            m_Contacts.Add(importContact(extContact));
                            importedContactsCount++;
                            updated = true;
                        }
                        else if (extContact.Phones != null && extContact.Phones.Count > 0)
                        {
                            m_Logger.Info("Contact [" + extContact.Name + "] found. ");

                            // A local contact with no phones takes all of the external phones and
                            // counts as one update.
                            if (localContact.Phones == null || localContact.Phones.Count == 0)
                            {
                                m_Logger.Info("Import all phones");
                                localContact.Phones = extContact.Phones.ConvertAll<Contact.Phone>(p => importPhone(p));
                                updatedContactsCount++;
                                updated = true;
                            }
                            else
                            {
                                bool mustUpdate = false;

                                foreach (Contact.Phone phone in extContact.Phones)
                                {
                                    // Numbers are compared after StringUtils.TrimPhone on both
                                    // sides; a number repeated in the external list is added once,
                                    // because the list being checked grows as phones are added.
                                    if (localContact.Phones.Exists(p => StringUtils.TrimPhone(p.Number) == StringUtils.TrimPhone(phone.Number)) == false)
                                    {
                                        m_Logger.Info("Import " + phone.Number);
                                        localContact.Phones.Add(importPhone(phone));
                                        updated = true;
                                        mustUpdate = true;
                                    }
                                    else
                                    {
                                        m_Logger.Info("Found " + phone.Number);
                                    }
                                }

                                // A contact counts once however many phones it gains.
                                if (mustUpdate)
                                {
                                    updatedContactsCount++;
                                }
                            }
                        }
                    }
                }

                m_Logger.Info("importedContactsCount=" + importedContactsCount + " updatedContactsCount=" + updatedContactsCount);

                // Only a changed list is written, always to the per-user file.
                if (updated)
                {
                    string windowsUser = WindowsIdentity.GetCurrent().Name.Replace('\\', '_');
                    string f = m_Context.GetDataFolder() + "\\contacts_" + windowsUser + ".xml";
                    XmlUtils.SerializeList<Contact>(m_Contacts, "Contacts", f);
                }

                return updated;
            }
            catch (Exception e)
            {
                m_Logger.Error("ImportContacts() failed.", e);
                // Changes already made to m_Contacts before the failure stay in memory even though
                // nothing was saved.
                throw;
            }
        }

        /// <summary>
        /// Folds the many phone types into the five the form offers; for example, CELLULAR2 becomes
        /// MOBILE, and any type not listed, OTHER included, becomes OTHER.
        /// </summary>
        private Contact.Phone.PhoneType importPhoneType(Contact.Phone.PhoneType type)
        {
            switch (type)
            {
                case Contact.Phone.PhoneType.HOME:
                case Contact.Phone.PhoneType.HOME2:
                    return Contact.Phone.PhoneType.HOME;

                case Contact.Phone.PhoneType.BUSINESS:
                case Contact.Phone.PhoneType.BUSINESS2:
                    return Contact.Phone.PhoneType.BUSINESS;

                case Contact.Phone.PhoneType.FAX:
                    return Contact.Phone.PhoneType.FAX;

                case Contact.Phone.PhoneType.MOBILE:
                case Contact.Phone.PhoneType.CELLULAR:
                case Contact.Phone.PhoneType.CELLULAR2:
                    return Contact.Phone.PhoneType.MOBILE;
            }

            return Contact.Phone.PhoneType.OTHER;
        }

        private Contact.Phone importPhone(Contact.Phone phone)
        {
            // The clone's type is then mapped, so the stored phone has one of the five basic
            // types.
            Contact.Phone p = phone.Clone();
            p.Type = importPhoneType(phone.Type);
            return p;
        }

        private Contact importContact(Contact contact)
        {
            Contact c = contact.Clone();
            // The source's id is replaced, so an imported contact never shares an EntryId with its
            // source.
            c.EntryId = Guid.NewGuid().ToString();
            if (c.Phones != null)
            {
                // A contact without phones is imported with Phones still null.
                c.Phones.ForEach(p => p.Type = importPhoneType(p.Type));
            }

            return c;
        }
    }
}
