using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;
using Commons;
using log4net;

namespace OutlookAddin {
    /// <summary>
    /// Reads and writes Outlook contacts and journal items; each COM object taken from Outlook is
    /// released with Marshal.ReleaseComObject once the method is done with it.
    /// </summary>
    internal class MapiHelper : IMapiHelper {
        private Outlook._Application m_OutlookApp = null;
        private AddInContext m_Context = null;
        private ILog m_Logger = LogManager.GetLogger(typeof(MapiHelper));
        
        /// <summary>
        /// The context is used only to create temporary file names in ResolveContacts.
        /// </summary>
        public MapiHelper(Outlook._Application hostApp,AddInContext context) {
            this.m_OutlookApp = hostApp;
            this.m_Context = context;
        }

        public MapiType GetMapiType() {
            return MapiType.Outlook;
        }

        public bool IsAvailable() {
            // Since this called from Outlook addin
            // it is always available
            return true;
        }

        public void Initialize() {
        }

        /// <summary>
        /// Errors are logged and rethrown, unlike OpenContact and CreateContact, which log and
        /// return null.
        /// </summary>
        public List<Contact> LoadContacts(bool withPhones = true) {
            try {
                Outlook.NameSpace mapiNamespace = this.m_OutlookApp.GetNamespace("MAPI");
                if (mapiNamespace == null)
                    throw new Exception("LoadContacts() failed. Can't find MAPI.");

                Outlook.MAPIFolder contactsFolder = mapiNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                if (contactsFolder == null) {
                    // The namespace is released here because the exception leaves before the
                    // release at the end of the method.
                    Marshal.ReleaseComObject(mapiNamespace);
                    throw new Exception("LoadContacts() failed. Can't find Contacts folder.");
                }

                List<Contact> list = new List<Contact>();
                Outlook.Items items = contactsFolder.Items;
                if (items != null) {
                    // Only contacts: the folder may also hold distribution lists.
                    foreach (Outlook.ContactItem contactItem in items.OfType<Outlook.ContactItem>()) {
                        Contact contact = createContactListItemFromContact(contactItem);

                        list.Add(contact);
                        Marshal.ReleaseComObject(contactItem);
                    }

                    Marshal.ReleaseComObject(items);
                }

                Marshal.ReleaseComObject(contactsFolder);
                Marshal.ReleaseComObject(mapiNamespace);

                return list;
            }
            catch (Exception e) {
                m_Logger.Error("LoadContacts failed",e);
                throw;
            }
        }

        /// <summary>
        /// Blocks until the user closes the modal window; returns null if the contact is not found,
        /// still has unsaved changes or any step fails.
        /// </summary>
        public Contact OpenContact(string entryId) {
            try {
                Outlook.ContactItem contact = this.findOutlookContact(entryId);
                if (contact != null) {
                    contact.Display(Modal: true);
                    Contact user = null;
                    if (contact.Saved) {
                        user = CreateContactFromOutlookContact(contact);
                    }

                    Marshal.ReleaseComObject(contact);
                    return user;
                }
            }
            catch (Exception e) {
                m_Logger.Error("OpenContact failed",e);
            }

            return null;
        }

        /// <summary>
        /// Returns null unless the user saved the new item in the modal window, because a newly
        /// created item stays unsaved until then.
        /// </summary>
        public Contact CreateContact(string phone, string name) {
            try {
                Outlook.ContactItem contact = (Outlook.ContactItem) this.m_OutlookApp.CreateItem(Outlook.OlItemType.olContactItem);

                if (contact != null) {
                    // Blank or whitespace names get a placeholder; the phone always goes into the
                    // business number field.
                    contact.FullName = string.IsNullOrWhiteSpace(name) ? "New contact" : name;
                    contact.BusinessTelephoneNumber = phone;
                    contact.Display(Modal: true);

                    Contact info = null;
                    if (contact.Saved) {
                        info = CreateContactFromOutlookContact(contact);
                    }

                    Marshal.ReleaseComObject(contact);
                    return info;
                }
            }
            catch (Exception exception) {
                m_Logger.Error("CreateContact failed",exception);
            }

            return null;

        }

        public void OpenJournalEntry(string entryId) {
            try {
                Outlook.JournalItem item = this.findOutlookJournalItem(entryId);
                if (item != null) {
                    item.Display(Modal: true);
                    Marshal.ReleaseComObject(item);
                }
            }
            catch (Exception exception) {
                m_Logger.Error("OpenJournalEntry failed",exception);
            }
        }

        /// <summary>
        /// Uses the same type-to-field mapping as createContactListItemFromContact: BusinessFax to
        /// Business2, HomeFax to Home2, CallBack to Car. An unknown contact ID does nothing; errors
        /// are rethrown.
        /// </summary>
        public void AddPhoneToContact(string entryId, string phone, Contact.Phone.PhoneType type) {
            try {
                Outlook.ContactItem item = this.findOutlookContact(entryId);
                if (item != null) {
                    switch (type) {
                        case Contact.Phone.PhoneType.BUSINESS:
                            item.BusinessTelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.BUSINESS2:
                            item.Business2TelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.HOME:
                            item.HomeTelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.HOME2:
                            item.Home2TelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.MOBILE:
                            item.MobileTelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.COMPANY:
                            item.CompanyMainTelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.CALLBACK:
                            item.CarTelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.PRIMARY:
                            item.PrimaryTelephoneNumber = phone;
                            break;
                        case Contact.Phone.PhoneType.OTHER:
                            item.OtherTelephoneNumber = phone;
                            break;
                        // Unmapped types return here, before Save, so nothing is written.
                        default:
                            return;
                    }

                    item.Save();
                    Marshal.ReleaseComObject(item);
                }
            }
            catch (Exception exception) {
                m_Logger.Error("AddPhoneToContact failed",exception);
                throw;
            }
        }

        /// <summary>
        /// Adds contact_entryid and contact_name to each item element under the root that has a
        /// contact_phone attribute. The file is not touched if it is missing, the contacts folder
        /// is empty or nothing matched.
        /// </summary>
        public void ResolveContactsInFile(string fileName) {
            try {
                if (!File.Exists(fileName))
                    return;

                Outlook.NameSpace mapiNamespace = m_OutlookApp.GetNamespace("MAPI");
                if (mapiNamespace == null)
                    throw new Exception("ResolveContactsInFile() failed. Can't find MAPI.");

                Outlook.MAPIFolder contactsFolder = mapiNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                if (contactsFolder == null) {
                    Marshal.ReleaseComObject(mapiNamespace);
                    throw new Exception("ResolveContactsInFile() failed. Can't find Contacts folder.");
                }

                Outlook.Items items = contactsFolder.Items;

                if (items != null && items.Count > 0) {
                    // Numbers already known to have no contact, so each missing number scans the
                    // folder only once.
                    HashSet<string> numbersWithoutContact = new HashSet<string>();
                    // Matched numbers, so repeated numbers reuse the first contact found instead
                    // of scanning again.
                    Dictionary<string,Outlook.ContactItem> cache = new Dictionary<string, Outlook.ContactItem>();
                    bool changed = false;

                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileName);
                    XmlNodeList nodes = doc.DocumentElement.SelectNodes("item");

                    foreach (XmlElement itemNode in nodes) {
                        if (!itemNode.HasAttribute("contact_phone"))
                            continue;

                        string phone = StringUtils.TrimPhone(itemNode.GetAttribute("contact_phone"));

                        if (numbersWithoutContact.Contains(phone)) {
                            continue;
                        }

                        Outlook.ContactItem contact = null;
                        if (!cache.TryGetValue(phone,out contact)) {
                            // Linear scan of the whole folder; the first contact with the number
                            // in any of its nine phone fields wins.
                            foreach (Outlook.ContactItem ci in items.OfType<Outlook.ContactItem>()) {
                                if (checkIfOutlookContactHasPhone(ci,phone)) {
                                    contact = ci;
                                    break;
                                }
                            }

                            if (contact != null) {
                                cache.Add(phone,contact);
                            }
                            else {
                                numbersWithoutContact.Add(phone);
                            }
                        }

                        if (contact != null) {
                            itemNode.SetAttribute("contact_entryid",contact.EntryID);
                            string name = contact.FullName;
                            // Same fallback order as createContactListItemFromContact, but this
                            // checks IsNullOrEmpty, so a whitespace-only FullName is written as
                            // is.
                            if (string.IsNullOrEmpty(name)) {
                                name = contact.CompanyName;
                                if (string.IsNullOrEmpty(name)) {
                                    name = "<NoName>";
                                }
                            }

                            itemNode.SetAttribute("contact_name",name);
                            changed = true;
                        }
                    }

                    // Cached contacts are still read inside the node loop, so releases wait until
                    // every node is done.
                    foreach (Outlook.ContactItem ci in items.OfType<Outlook.ContactItem>()) {
                        Marshal.ReleaseComObject(ci);   
                    }

                    if (changed) {
                        doc.Save(fileName);
                    }
                }
                if (items != null)
                    Marshal.ReleaseComObject(items);

                Marshal.ReleaseComObject(contactsFolder);

                Marshal.ReleaseComObject(mapiNamespace);
            }
            catch (Exception e) {
                m_Logger.Error("ResolveContactsInFile failed",e);
                throw;
            }
        }

        /// <summary>
        /// Round-trips the list through a temporary XML file and returns the deserialized copy
        /// rather than updating the list passed in. Only item elements with a contact_phone
        /// attribute are resolved, so T's XML form decides what can match.
        /// </summary>
        public List<T> ResolveContacts<T>(List<T> list) where T : IXmlSerializable,new() {
            string tmpXmlFile = null;
            try {
                tmpXmlFile = m_Context.CreateTempFileName("xml");
                XmlUtils.SerializeList<T>(list,"items",tmpXmlFile);
                this.ResolveContactsInFile(tmpXmlFile);
                return XmlUtils.DeserializeList<T>(tmpXmlFile);
            }
            catch (Exception e) {
                m_Logger.Error("ResolveContacts failed.",e);
                throw;
            }
            finally {
                // Runs on success and failure, so the temporary file does not outlive the call.
                File.Delete(tmpXmlFile);
            }
        }

        public void AddCompletedCallsToJournal(List<PhoneCall> calls) {
            try {
                // Stops at the first failing call: earlier calls are already saved with
                // JournalEntryId set, later ones are not written.
                calls.ForEach((call) => createCallJournalItem(call));
            }
            catch (Exception e) {
                m_Logger.Error("AddCompletedCallsToJournal failed.",e);
                throw;
            }
        }


        public Contact CreateContactFromOutlookContact(Outlook.ContactItem outlookContact) {
            return createContactListItemFromContact(outlookContact);
        }

        /// <summary>
        /// A contact ID that is no longer found still produces a journal item, just without a link.
        /// </summary>
        private void createCallJournalItem(PhoneCall callInfo) {
            try {
                Outlook.ContactItem contact = null;
                if (callInfo.Contact != null) {
                    contact = this.findOutlookContact(callInfo.Contact.EntryId);
                }

                Outlook.JournalItem journalItem = (Outlook.JournalItem)m_OutlookApp.CreateItem(Outlook.OlItemType.olJournalItem);
                journalItem.Type = "Phone call";
                if (callInfo.Direction == EDirection.Incoming) {
                    journalItem.Subject = "Call from " + callInfo.PeerInfo;
                }
                else {
                    journalItem.Subject = "Call to " + callInfo.PeerInfo;
                }

                journalItem.Start = callInfo.Date;
                // Whole minutes only, cut toward zero: a 2.9-minute call is stored as 2 and ends 2
                // minutes after Start.
                journalItem.Duration = (int)callInfo.DurationMinutes;
                journalItem.End = callInfo.Date.AddMinutes(journalItem.Duration);
                if (contact != null) {
                    journalItem.Links.Add(contact);
                    Marshal.ReleaseComObject(contact);
                }

                journalItem.Save();
                m_Logger.Info("Journal item added");
                // Read only after Save, when the item has its ID; this writes it back into the
                // caller's PhoneCall.
                callInfo.JournalEntryId = journalItem.EntryID;
                Marshal.ReleaseComObject(journalItem);
            }
            catch (Exception e) {
                m_Logger.Error("createCallJournalItem failed.",e);
                throw;
            }
        }

        /// <summary>
        /// Expects phone already passed through StringUtils.TrimPhone, since each stored field is
        /// trimmed the same way before comparing.
        /// </summary>
        private bool checkIfOutlookContactHasPhone(Outlook.ContactItem contact,string phone) {
            return StringUtils.TrimPhone(contact.BusinessTelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.Business2TelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.HomeTelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.Home2TelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.MobileTelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.CompanyMainTelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.CarTelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.PrimaryTelephoneNumber) == phone ||
                   StringUtils.TrimPhone(contact.OtherTelephoneNumber) == phone;
        }

        /// <summary>
        /// EntryIDs are compared case-insensitively. Non-matching items are released; the match is
        /// returned unreleased, so the caller must release it. Returns null when nothing matches or
        /// any step fails, after logging.
        /// </summary>
        private Outlook.ContactItem findOutlookContact(string entryId) {
            Outlook.ContactItem result = null;

            try {
                Outlook.NameSpace mapiNamespace = this.m_OutlookApp.GetNamespace("MAPI");
                if (mapiNamespace == null)
                    throw new Exception("findOutlookContact() failed. Can't find MAPI.");

                Outlook.MAPIFolder contactsFolder = mapiNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                if (contactsFolder == null) {
                    Marshal.ReleaseComObject(mapiNamespace);
                    throw new Exception("findOutlookContact() failed. Can't find Contacts folder.");
                }


                Outlook.Items items = contactsFolder.Items;
                if (items != null) {
                    foreach (Outlook.ContactItem contactItem in items.OfType<Outlook.ContactItem>()) {
                        if (string.Compare(contactItem.EntryID,entryId,true) == 0) {
                            result = contactItem;
                            break;
                        }

                        Marshal.ReleaseComObject(contactItem);
                    }

                    Marshal.ReleaseComObject(items);
                }
                Marshal.ReleaseComObject(contactsFolder);

                Marshal.ReleaseComObject(mapiNamespace);
            }
            catch (Exception e) {
                m_Logger.Error("findOutlookContact failed",e);
            }
            return result;
        }

        /// <summary>
        /// Same search as findOutlookContact, over the default journal folder.
        /// </summary>
        private Outlook.JournalItem findOutlookJournalItem(string entryId) {
            Outlook.JournalItem result = null;

            try {
                Outlook.NameSpace mapiNamespace = this.m_OutlookApp.GetNamespace("MAPI");
                if (mapiNamespace == null)
                    throw new Exception("findOutlookJournalItem() failed. Can't find MAPI.");

                Outlook.MAPIFolder journalFolder = mapiNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderJournal);
                if (journalFolder == null) {
                    Marshal.ReleaseComObject(mapiNamespace);
                    throw new Exception("findOutlookJournalItem() failed. Can't find Journal folder.");
                }

                Outlook.Items items = journalFolder.Items;
                if (items != null) {
                    foreach (Outlook.JournalItem journalItem in items) {
                        if (string.Compare(journalItem.EntryID,entryId,true) == 0) {
                            result = journalItem;
                            break;
                        }

                        Marshal.ReleaseComObject(journalItem);
                    }

                    Marshal.ReleaseComObject(items);
                }
                Marshal.ReleaseComObject(journalFolder);

                Marshal.ReleaseComObject(mapiNamespace);
            }
            catch (Exception e) {
                m_Logger.Error("findOutlookJournalItem failed",e);
            }
            return result;
        }

        /// <summary>
        /// Adds only non-blank numbers, in a fixed field order and with the number text kept as
        /// stored. The name falls back from FullName to CompanyName to a placeholder.
        /// </summary>
        private Contact createContactListItemFromContact(Outlook.ContactItem contact) {
            List<Contact.Phone> phones = new List<Contact.Phone>();
            if (!string.IsNullOrWhiteSpace(contact.BusinessTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.BUSINESS, Number = contact.BusinessTelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.Business2TelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.BUSINESS2,Number = contact.Business2TelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.HomeTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.HOME,Number = contact.HomeTelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.Home2TelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.HOME2,Number = contact.Home2TelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.MobileTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.MOBILE,Number = contact.MobileTelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.CompanyMainTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.COMPANY,Number = contact.CompanyMainTelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.CarTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.CALLBACK,Number = contact.CarTelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.PrimaryTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.PRIMARY,Number = contact.PrimaryTelephoneNumber });
            }
            if (!string.IsNullOrWhiteSpace(contact.OtherTelephoneNumber)) {
                phones.Add(new Contact.Phone() { Type = Contact.Phone.PhoneType.OTHER,Number = contact.OtherTelephoneNumber });
            }
            
            string name = contact.FullName;
            if (string.IsNullOrWhiteSpace(name)) {
                name = contact.CompanyName;
            
                if (string.IsNullOrWhiteSpace(name)) {
                    name = "<NoName>";
                }
            }

            return new Contact() { EntryId = contact.EntryID,Name = name,Phones = phones };
        }
    }
}
