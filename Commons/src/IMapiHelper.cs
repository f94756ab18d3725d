/*
 * Declares the contact and journal operations that a MAPI backend provides, along with reporting
 * its MapiType and its availability, and an Initialize call.
 */
using System.Collections.Generic;

namespace Commons{
    public interface IMapiHelper {
        MapiType GetMapiType();
        bool IsAvailable();
        void Initialize();
        List<Contact> LoadContacts(bool withPhones = true);
        Contact OpenContact(string entryId);
        Contact CreateContact(string phone, string name);
        void OpenJournalEntry(string entryId);
        void AddPhoneToContact(string entryId, string phone, Contact.Phone.PhoneType type);
        void ResolveContactsInFile(string fileName);
        /// <summary>
        /// T must implement IXmlSerializable and have a parameterless constructor, and a list of
        /// the same type is returned.
        /// </summary>
        List<T> ResolveContacts<T>(List<T> list) where T : IXmlSerializable, new();
        void AddCompletedCallsToJournal(List<PhoneCall> calls);
    }
}
