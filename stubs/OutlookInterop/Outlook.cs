// Stand-in for the mail client's interop assembly (Microsoft.Office.Interop.Outlook), which no
// package registry serves. Only the types and members the add-in calls, over an address book and
// a journal kept in memory. Application is the host's mail client: it holds the default folders
// and the explorer whose selection the add-in reads. Display opens no window: it answers as if
// the user saved the item.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olContactItem = 2, olJournalItem = 4 }
    public enum OlDefaultFolders { olFolderContacts = 10, olFolderJournal = 11 }

    public interface _Application
    {
        NameSpace GetNamespace(string type);
        object CreateItem(OlItemType itemType);
        Explorer ActiveExplorer();
    }

    public class Application : _Application
    {
        private readonly NameSpace m_Namespace = new NameSpace();
        private readonly Explorer m_Explorer = new Explorer();

        public NameSpace GetNamespace(string type) { return m_Namespace; }
        public Explorer ActiveExplorer() { return m_Explorer; }

        public object CreateItem(OlItemType itemType)
        {
            if (itemType == OlItemType.olContactItem)
                return new ContactItem(m_Namespace.GetDefaultFolder(OlDefaultFolders.olFolderContacts));
            return new JournalItem(m_Namespace.GetDefaultFolder(OlDefaultFolders.olFolderJournal));
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> m_Folders = new Dictionary<OlDefaultFolders, MAPIFolder>
        {
            { OlDefaultFolders.olFolderContacts, new MAPIFolder() },
            { OlDefaultFolders.olFolderJournal, new MAPIFolder() }
        };

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder) { return m_Folders[folder]; }
    }

    public class MAPIFolder
    {
        public MAPIFolder() { Items = new Items(); }
        public Items Items { get; private set; }
    }

    public class Items : IEnumerable
    {
        internal readonly List<object> List = new List<object>();
        public int Count { get { return List.Count; } }
        public IEnumerator GetEnumerator() { return List.ToArray().GetEnumerator(); }
    }

    public class Explorer
    {
        public Explorer() { Selection = new Selection(); }
        public Selection Selection { get; private set; }
    }

    /// <summary>
    /// The selected items, numbered from 1 as the mail client does; the host sets them.
    /// </summary>
    public class Selection
    {
        public readonly List<object> Items = new List<object>();
        public int Count { get { return Items.Count; } }
        public object this[object index] { get { return Items[Convert.ToInt32(index) - 1]; } }
    }

    public class Links
    {
        public readonly List<object> Items = new List<object>();
        public void Add(object item) { Items.Add(item); }
    }

    /// <summary>
    /// An item of a folder: Save stores it there and gives it its entry id.
    /// </summary>
    public abstract class OutlookItem
    {
        private readonly MAPIFolder m_Folder;

        protected OutlookItem(MAPIFolder folder) { m_Folder = folder; }

        public string EntryID { get; private set; }
        public bool Saved { get; private set; }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Guid.NewGuid().ToString("N").ToUpper();
                m_Folder.Items.List.Add(this);
            }
            Saved = true;
        }

        public void Display(object Modal = null) { Save(); }
    }

    public class ContactItem : OutlookItem
    {
        public ContactItem(MAPIFolder folder) : base(folder) { }

        public string FullName { get; set; }
        public string CompanyName { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
    }

    public class JournalItem : OutlookItem
    {
        public JournalItem(MAPIFolder folder) : base(folder) { Links = new Links(); }

        public string Type { get; set; }
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public int Duration { get; set; }
        public Links Links { get; private set; }
    }
}
