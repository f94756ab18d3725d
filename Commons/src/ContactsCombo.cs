/*
 * A phone-number input control: a text box plus History and Contacts buttons that open a drop-down
 * popup of numbers to pick from. Init supplies the application context and the list font, and
 * RefreshList or FilterList builds m_LookUpList from contacts and recent numbers. Each text change
 * runs lookUpString over that list, and 1 to 10 hits open or refill an autocomplete popup. Only
 * one popup exists at a time: it is held in m_PopUp until its FormClosed handler clears it, and
 * ProcessKeyPreview forwards navigation keys to it. Picking an item writes the number, and its
 * contact if any, into the text box and raises NumberChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using log4net;

namespace Commons
{
    public partial class ContactsCombo : UserControl
    {
        /// <summary>
        /// One searchable entry, either a contact's phone or a history-only number. m_NumberIdx and
        /// m_NameIdx are overwritten by every lookUpString run with the match position, -1 meaning
        /// no match.
        /// </summary>
        private class LookUpItem
        {
            public string m_Number = null;
            public string m_Name = null;
            /// <summary>
            /// Null for history-only entries; m_ContactPhoneIdx then stays -1.
            /// </summary>
            public Contact m_Contact = null;
            public int m_ContactPhoneIdx = -1;
            public int m_NumberIdx = -1;
            public int m_NameIdx = -1;
            /// <summary>
            /// Set when the number is in the history list, whether or not it also belongs to a
            /// contact.
            /// </summary>
            public bool m_FromHistory = false;
        }

        /// <summary>
        /// Starts as an empty handler so it can be raised without a null check; raised after every
        /// handled text change and every popup selection.
        /// </summary>
        public event EventHandler NumberChanged = (object c, EventArgs e) => { };

        /// <summary>
        /// Container the designer creates the ToolTip in; Dispose releases it.
        /// </summary>
        private IContainer components = null;

        private AppContext m_Context = null;
        /// <summary>
        /// Contacts from the last RefreshList, or the single contact given to FilterList;
        /// add-to-contacts appends here.
        /// </summary>
        private List<Contact> m_Contacts = null;
        private List<string> m_History = null;
        /// <summary>
        /// After RefreshList: history-only items first, then one item per contact phone.
        /// </summary>
        private List<LookUpItem> m_LookUpList = null;
        /// <summary>
        /// The one open popup, or null; openPopUp does nothing while this is set.
        /// </summary>
        private ContactsPopUpForm m_PopUp = null;
        private PrivateFontCollection m_PrivateFonts = null;

        private Font m_ListFont = null;
        private bool m_ReadOnly = false;
        private bool m_DropDownOnly = false;
        /// <summary>
        /// Last item picked in the popup; OnLeave uses it to keep the contact binding, and a text
        /// change with no popup clears it.
        /// </summary>
        private ContactsPopUpForm.ListItem m_SelectedItem = null;
        private ILog m_Logger = LogManager.GetLogger(typeof(ContactsCombo));

        public ContactsCombo()
        {
            InitializeComponent();
            // DropDownOnly disables the text box, so its text colour is forced back to black here.
            m_TextBox.EnabledChanged += (object o, EventArgs ev) => m_TextBox.ForeColor = Color.Black;
        }

        public Font ListFont
        {
            get { return m_ListFont; }
        }

        public bool ReadOnly
        {
            get { return m_ReadOnly; }
            // Read-only disables the whole control and both buttons, and also blocks OnEnter from
            // making the text editable.
            set
            {
                m_ReadOnly = value;
                this.Enabled = (!value);
                m_TextBox.ReadOnly = m_ReadOnly;
                m_ContactsButton.Enabled = (!m_ReadOnly);
                m_HistoryButton.Enabled = (!m_ReadOnly);
            }
        }

        public bool DropDownOnly
        {
            get { return m_DropDownOnly; }
            // The text box is disabled and read-only, so a number can only come from the popups;
            // OnEnter leaves it read-only.
            set
            {
                m_DropDownOnly = value;
                m_TextBox.Enabled = (!value);
                m_TextBox.ReadOnly = value;
            }
        }

        /// <summary>
        /// Loads the icon font from the application folder and builds ListFont at 9 points from its
        /// first family. The null check means later calls only replace the context; failures are
        /// logged and leave ListFont null.
        /// </summary>
        public void Init(AppContext context)
        {
            try
            {
                m_Context = context;

                if (m_PrivateFonts == null)
                {
                    m_PrivateFonts = new PrivateFontCollection();
                    m_PrivateFonts.AddFontFile(m_Context.GetAppFolder() + "\\fontawesome-webfont.ttf");
                    m_ListFont = new Font(m_PrivateFonts.Families[0], 9, FontStyle.Regular);
                }
            }
            catch(Exception e)
            {
                m_Logger.Error("Init() failed.", e);
            }
        }

        /// <summary>
        /// Opens only if no popup is open and some contact has a phone.
        /// </summary>
        public void OpenContactsDropDown()
        {
            m_Logger.Info("OpenContactsDropDown");
            openPopUp(ContactsPopUpForm.OpenMode.Contacts);
        }

        /// <summary>
        /// Narrows the lookup to one contact: one item per phone, no history items, and the History
        /// button disabled. m_History is left as it was.
        /// </summary>
        public void FilterList(Contact contact)
        {
            try
            {
                m_LookUpList = new List<LookUpItem>();

                m_Contacts = new List<Contact>{contact};
                m_ContactsButton.Enabled = true;

                var phones = contact.Phones;
                for(int i = 0; i < phones.Count; ++i)
                {
                    var item    = new LookUpItem();
                    item.m_Contact          = contact;
                    item.m_ContactPhoneIdx  = i;
                    item.m_Number           = phones[i].Number;
                    item.m_Name             = contact.Name.ToLower();
                    m_LookUpList.Add(item);
                }

                m_HistoryButton.Enabled = false;

            }
            catch (Exception e)
            {
                m_Logger.Error("FilterList() failed.", e);
            }
        }

        /// <summary>
        /// Reloads contacts and recent numbers, rebuilds the lookup list and enables each button
        /// only when its source has entries. It then rebinds the current text to the reloaded
        /// contacts. Any failure, including a missing context, is logged and leaves whatever was
        /// built so far.
        /// </summary>
        public void RefreshList()
        {
            try
            {
                m_LookUpList = new List<LookUpItem>();

                m_Contacts = m_Context.GetMapiHelper().LoadContacts(true);

                var combinedList = new List<LookUpItem>();
                if(m_Contacts != null && m_Contacts.Count > 0)
                {
                    m_ContactsButton.Enabled = true;
                    foreach(var contact in m_Contacts)
                    {
                        var phones = contact.Phones;
                        for(int i = 0; i < phones.Count; ++i)
                        {
                            var item    = new LookUpItem();
                            item.m_Contact          = contact;
                            item.m_ContactPhoneIdx  = i;
                            item.m_Number           = phones[i].Number;
                            item.m_Name             = contact.Name.ToLower();
                            combinedList.Add(item);
                        }
                    }
                }
                else
                {
                    m_ContactsButton.Enabled = false;
                }

                m_History = m_Context.GetLastNumbers();
                if(m_History != null && m_History.Count > 0)
                {
                    m_HistoryButton.Enabled = true;
                    foreach(var number in m_History)
                    {
                        // Exact string match, so a history number written differently from the
                        // contact's copy becomes a separate history-only item.
                        var item = combinedList.Find((LookUpItem it) => it.m_Number == number);
                        if(item == null)
                        {
                            item                = new LookUpItem();
                            item.m_Number       = number;
                            item.m_FromHistory  = true;
                            m_LookUpList.Add(item);
                        }
                        else
                        {
                            item.m_FromHistory  = true;
                        }
                    }
                }
                else
                {
                    m_HistoryButton.Enabled = false;
                }

                // Contact items go after the history-only items. Example: history ["123","555"]
                // and contact A with phone "555" give [history-only 123, A/555 marked from
                // history].
                m_LookUpList.AddRange(combinedList);

                // A bound contact is matched by trimmed, case-insensitive name plus the number;
                // otherwise the typed text is looked up as a number in any contact.
                var selectedContact = m_TextBox.Contact;
                Contact contactFound = null;
                string selectedNumber = null;
                if(m_Contacts != null)
                {
                    if(selectedContact != null)
                    {
                        // Relies on ContactPhoneIdx being a valid index into the bound contact's
                        // phones.
                        selectedNumber = StringUtils.TrimPhone(selectedContact.Phones[m_TextBox.ContactPhoneIdx].Number);
                        contactFound   = m_Contacts.Find((Contact c) => {
                            return c.Name.Trim().ToLower() == selectedContact.Name.Trim().ToLower() &&
                                   c.FindPhone(selectedNumber) != null;
                        });
                    }
                    else
                    {
                        selectedNumber = StringUtils.TrimPhone(m_TextBox.Text);
                        contactFound   = m_Contacts.Find((Contact c) => {
                            return c.FindPhone(selectedNumber) != null;
                        });
                    }
                }

                if(contactFound != null)
                {
                    var phone = contactFound.FindPhone(selectedNumber);
                    // The index is re-read from the found contact, because the reloaded contact
                    // may list its phones in a different order.
                    m_TextBox.SetContactPhone(contactFound, contactFound.Phones.IndexOf(phone));
                }
                else if(selectedContact != null && selectedNumber != null)
                {
                    // The old contact is gone, so only its number is kept in the box.
                    m_TextBox.SetPhone(selectedNumber);
                }
            }
            catch(Exception e)
            {
                m_Logger.Error("RefreshList() failed.", e);
            }
        }

        public Contact GetContact()
        {
            return m_TextBox.Contact;
        }

        public int GetContactPhoneIdx()
        {
            // Returns -1 when no contact is bound, whatever index the text box still holds.
            return (m_TextBox.Contact == null)? -1: m_TextBox.ContactPhoneIdx;
        }

        public string GetPhoneNumber()
        {
            return m_TextBox.Text;
        }

        /// <summary>
        /// The contact is bound only while the text box is read-only, that is, not being edited;
        /// while editable, only the number is placed. phoneIdx must be a valid index into
        /// contact.Phones.
        /// </summary>
        public void SetContactPhone(Contact contact, int phoneIdx)
        {
            if(m_TextBox.ReadOnly)
            {
                m_TextBox.SetContactPhone(contact, phoneIdx);
            }
            else
            {
                m_TextBox.SetPhone(contact.Phones[phoneIdx].Number);
            }
        }

        public void SetPhoneNumber(string number)
        {
            m_TextBox.SetPhone(number);
        }

        /// <summary>
        /// Right-aligns both buttons, overlapping them by one pixel, and lets the text fill the
        /// rest. Example: width 275 with 30-pixel buttons gives Contacts at 245, History at 216 and
        /// text width 216.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            m_ContactsButton.Left = this.Width - m_ContactsButton.Width;
            m_HistoryButton.Left  = m_ContactsButton.Left - m_HistoryButton.Width + 1;
            m_TextBox.Width       = m_HistoryButton.Left;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if((!m_ReadOnly) && (!m_DropDownOnly))
            {
                m_TextBox.ReadOnly = false;
            }
        }

        /// <summary>
        /// On leaving, re-applies the picked contact, or reduces the text to a plain number. It
        /// then makes the box read-only, so outside SetContactPhone calls bind the contact again.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            if(m_SelectedItem != null)
            {
                if(m_SelectedItem.GetContact() != null)
                {
                    m_TextBox.SetContactPhone(m_SelectedItem.GetContact(), m_SelectedItem.GetContactPhoneIdx());
                }
                else
                {
                    m_TextBox.SetPhone(m_TextBox.Text ?? "");
                }
            }
            else
            {
                m_TextBox.SetPhone(m_TextBox.Text ?? "");
            }
            m_TextBox.ReadOnly = true;
            base.OnLeave(e);
        }

        /// <summary>
        /// Key-downs inside the control arrive here before the text box sees them. With a popup
        /// open, Up, Down, Return and Escape are consumed and forwarded, and all other keys pass
        /// through. With no popup, Down is always consumed.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m)
        {
            try
            {
                if(m.Msg == (int)Win32.WMessages.WM_KEYDOWN)
                {
                    // Masks off modifier bits, so Shift+Down still counts as Down.
                    Keys keyCode = (Keys)((int)m.WParam & (int)Keys.KeyCode);
                    if(m_PopUp != null)
                    {
                        switch(keyCode)
                        {
                            case Keys.Up:
                            {
                                m_PopUp.MoveLineUp();
                                return true;
                            }
                            case Keys.Down:
                            {
                                m_PopUp.MoveLineDown();
                                return true;
                            }
                            case Keys.Return:
                            {
                                m_PopUp.SelectCurrentItem();
                                return true;
                            }
                            case Keys.Escape:
                            {
                                m_PopUp.Close();
                                return true;
                            }
                            default:
                            {
                            }
                            break;
                        }
                    }
                    else
                    {
                        switch(keyCode)
                        {
                            case Keys.Down:
                            {
                                // The history list opens only where its button may open it.
                                if(m_HistoryButton.Enabled)
                                    openPopUp(ContactsPopUpForm.OpenMode.History);
                                return true;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                m_Logger.Error("ProcessKeyPreview() failed.", e);
            }

            return base.ProcessKeyPreview(ref m);
        }

        /// <summary>
        /// For each item, records where the pattern occurs in the number. Only when it is absent
        /// there does it search the lowercased name, whose position is recorded instead. Returns
        /// how many items matched either way. Example: pattern "An" against number "5551234" and
        /// name "anna" gives number -1, name 0, and counts 1. An empty pattern matches every item
        /// at position 0.
        /// </summary>
        private int lookUpString(string pattern)
        {
            int count = 0;

            if(m_LookUpList != null)
            {
                foreach(var item in m_LookUpList)
                {
                    item.m_NumberIdx = item.m_Number.IndexOf(pattern);
                    if((item.m_NumberIdx == -1) && (item.m_Name != null))
                    {
                        item.m_NameIdx = item.m_Name.IndexOf(pattern.ToLower());
                        if(item.m_NameIdx >= 0)
                        {
                            ++count;
                        }
                    }
                    else
                    {
                        item.m_NameIdx = -1;
                        if(item.m_NumberIdx >= 0)
                        {
                            ++count;
                        }
                    }
                }
            }

            return count;
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Both buttons share this handler and are told apart by the Tag strings set in the
                // designer.
                var name = (string)((Button)sender).Tag;
                switch(name)
                {
                    case "History":
                    {
                        openPopUp(ContactsPopUpForm.OpenMode.History);
                        break;
                    }
                    case "Contacts":
                    {
                        openPopUp(ContactsPopUpForm.OpenMode.Contacts);
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                m_Logger.Error("onButtonClick() failed.", ex);
            }
        }

        /// <summary>
        /// With 1 to 10 matches, opens an autocomplete popup, or refills whatever popup is open
        /// with autocomplete rows. With 0 or more than 10, it closes the popup, forgets the picked
        /// item and treats the text as a plain number.
        /// </summary>
        private void onTextChanged(object sender, EventArgs e)
        {
            try
            {
                var pattern = m_TextBox.Text;
                int count = (pattern != null)? lookUpString(pattern): 0;
                if((count > 0) && (count <= 10))
                {
                    if(m_PopUp == null)
                    {
                        openPopUp(ContactsPopUpForm.OpenMode.Autocomplete);
                    }
                    else
                    {
                        m_PopUp.SetData(buildAutoCompleteList());
                    }
                }
                else
                {
                    if(m_PopUp != null)
                    {
                        m_PopUp.Close();
                    }
                    m_SelectedItem = null;
                    m_TextBox.SetPhone(m_TextBox.Text);
                }

                NumberChanged(this, null);
            }
            catch(Exception ex)
            {
                m_Logger.Error("onTextChanged() failed.", ex);
            }
        }

        /// <summary>
        /// Does nothing when a popup is already open or the built list is empty. The popup gets the
        /// same width as the control and sits just below it, in screen coordinates, so the control
        /// needs a parent.
        /// </summary>
        private void openPopUp(ContactsPopUpForm.OpenMode openMode)
        {
            try
            {
                if(m_PopUp == null)
                {
                    var list = buildPopUpList(openMode);
                    if(list != null && list.Count > 0)
                    {
                        m_PopUp             = new ContactsPopUpForm(openMode, m_ListFont);
                        // onPopUpClosed clears m_PopUp, which is what allows the next popup to
                        // open.
                        m_PopUp.FormClosed += onPopUpClosed;
                        m_PopUp.ItemSelected += onPopUpItemSelected;
                        m_PopUp.ItemRemove += onPopUpItemRemove;
                        m_PopUp.ItemAddToContacts += onPopUpItemAddToContacts;
                        m_PopUp.Shown += onPopUpShown;
                        m_PopUp.Width = this.Width;
                        var pos = this.Parent.PointToScreen(this.Location);
                        pos.Y += this.Height;
                        m_PopUp.Location = pos;
                        m_PopUp.SetData(list);
                        // Owned by the form typed in, so it closes with it.
                        m_PopUp.Show(this.FindForm());
                    }
                }
            }
            catch(Exception e)
            {
                m_Logger.Error("openPopUp() failed.", e);
            }
        }

        /// <summary>
        /// Closes the popup, creates a contact from the row's number and, on success, reopens the
        /// same mode. The reopen depends on Close having already cleared m_PopUp through
        /// onPopUpClosed. The new contact is not added to m_LookUpList, so autocomplete misses it
        /// until RefreshList.
        /// </summary>
        private void onPopUpItemAddToContacts(object sender, ContactsPopUpForm.ItemSelectedEventArgs e)
        {
            try
            {
                var openMode = m_PopUp.FormOpenMode;
                m_PopUp.Close();

                var number  = e.SelectedItem.GetPhoneNumber();
                var contact = m_Context.GetMapiHelper().CreateContact(number, null);
                if(contact != null)
                {
                    m_Contacts.Add(contact);
                    openPopUp(openMode);
                }
            }
            catch(Exception ex)
            {
                m_Logger.Error("onPopUpItemAddToContacts() failed.", ex);
            }
        }

        /// <summary>
        /// Forgets the number in memory and in the stored recent numbers, then refreshes the open
        /// popup in its current mode, closing it if nothing is left.
        /// </summary>
        private void onPopUpItemRemove(object sender, ContactsPopUpForm.ItemSelectedEventArgs e)
        {
            try
            {
                var number = e.SelectedItem.GetPhoneNumber();
                // List.Remove drops only the first copy of the number.
                m_History.Remove(number);
                if(m_LookUpList != null)
                {
                    // Removes every lookup item with this number and the row's contact; for a
                    // number-only row, that contact is null.
                    m_LookUpList.RemoveAll((LookUpItem item) => item.m_Contact == e.SelectedItem.GetContact() && number == item.m_Number);
                }
                m_Context.RemoveLastNumber(number);

                var list = buildPopUpList(m_PopUp.FormOpenMode);
                if(list != null && list.Count > 0)
                {
                    m_PopUp.SetData(list);
                }
                else
                {
                    m_PopUp.Close();
                }
            }
            catch(Exception ex)
            {
                m_Logger.Error("onPopUpItemRemove() failed.", ex);
            }
        }

        /// <summary>
        /// If setting Text triggers onTextChanged, that handler runs first and may clear
        /// m_SelectedItem. Storing the selection after the assignment keeps it.
        /// </summary>
        private void onPopUpItemSelected(object sender, ContactsPopUpForm.ItemSelectedEventArgs e)
        {
            m_TextBox.Text = StringUtils.TrimPhone(e.SelectedItem.GetPhoneNumber());
            m_SelectedItem = e.SelectedItem;
            if(m_SelectedItem.GetContact() != null)
            {
                m_TextBox.SetContactPhone(m_SelectedItem.GetContact(), m_SelectedItem.GetContactPhoneIdx());
            }
            else
            {
                m_TextBox.SetPhone(m_TextBox.Text);
            }
            NumberChanged(this, null);
        }

        /// <summary>
        /// Puts focus back in the text box with the caret at the end, so typing can continue while
        /// the popup is visible.
        /// </summary>
        private void onPopUpShown(object sender, EventArgs e)
        {
            m_TextBox.SelectionStart  = m_TextBox.Text.Length;
            m_TextBox.SelectionLength = 0;
            m_TextBox.Focus();
        }

        private void onPopUpClosed(object sender, FormClosedEventArgs e)
        {
            m_PopUp = null;
        }

        /// <summary>
        /// Returns null for an unknown mode, which openPopUp treats as nothing to show.
        /// </summary>
        private List<ContactsPopUpForm.ListItem> buildPopUpList(ContactsPopUpForm.OpenMode openMode)
        {
            switch(openMode)
            {
                case ContactsPopUpForm.OpenMode.Contacts:
                    return buildContactsList();
                case ContactsPopUpForm.OpenMode.History:
                    return buildHistoryList();
                case ContactsPopUpForm.OpenMode.Autocomplete:
                    return buildAutoCompleteList();
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// One row per phone of every contact, in contact order, none marked as history.
        /// </summary>
        private List<ContactsPopUpForm.ListItem> buildContactsList()
        {
            List<ContactsPopUpForm.ListItem> list = new List<ContactsPopUpForm.ListItem>();

            if(m_Contacts != null)
            {
                foreach(var c in m_Contacts)
                {
                    var phones = c.Phones;
                    if(phones != null && phones.Count > 0)
                    {
                        for(int i = 0; i < phones.Count; ++i)
                        {
                            list.Add(new ContactsPopUpForm.ListItem(c, i, false));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// One row per history number, in history order. The first contact holding the number turns
        /// it into a contact row; otherwise it is a number-only row.
        /// </summary>
        private List<ContactsPopUpForm.ListItem> buildHistoryList()
        {
            List<ContactsPopUpForm.ListItem> list = new List<ContactsPopUpForm.ListItem>();

            if(m_History != null)
            {
                foreach(var number in m_History)
                {
                    var contact = (m_Contacts == null)? null: m_Contacts.Find((Contact c) => c.FindPhone(number) != null);
                    if(contact != null)
                    {
                        var phone = contact.FindPhone(number);
                        list.Add(new ContactsPopUpForm.ListItem(contact, contact.Phones.IndexOf(phone), true));
                    }
                    else
                    {
                        list.Add(new ContactsPopUpForm.ListItem(number, true));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Turns the items matched by the last lookUpString run into rows and passes the match
        /// positions and the typed length to each row. Only reached after a lookup found matches,
        /// so m_LookUpList is not null here.
        /// </summary>
        private List<ContactsPopUpForm.ListItem> buildAutoCompleteList()
        {
            List<ContactsPopUpForm.ListItem> list = new List<ContactsPopUpForm.ListItem>();

            foreach(var item in m_LookUpList)
            {
                if((item.m_NumberIdx >= 0) || (item.m_NameIdx >= 0))
                {
                    var li = (item.m_Contact != null)? new ContactsPopUpForm.ListItem(item.m_Contact, item.m_ContactPhoneIdx, item.m_FromHistory): new ContactsPopUpForm.ListItem(item.m_Number, true);
                    li.SetLookUpResult(item.m_NumberIdx, item.m_NameIdx, m_TextBox.Text.Length);
                    list.Add(li);
                }
            }

            // Orders rows by GetHistory() in descending order; List.Sort is unstable, so rows with
            // equal values may not keep lookup order.
            list.Sort((ContactsPopUpForm.ListItem i1, ContactsPopUpForm.ListItem i2) => i2.GetHistory().CompareTo(i1.GetHistory()));

            return list; 
        }
   }
}
