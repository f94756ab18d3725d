using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Commons
{
    /// <summary>
    /// The drop-down list of ContactsCombo: one row per contact phone or history number, drawn by
    /// DataGridViewContactColumn, with a remove button on history rows and an add-to-contacts
    /// button on rows without a contact. It never takes the focus from the combo, which passes it
    /// the arrow, Return and Escape keys.
    /// </summary>
    public class ContactsPopUpForm : Form
    {
        public enum OpenMode
        {
            Contacts,
            History,
            Autocomplete
        }

        /// <summary>
        /// One row: a contact's phone, or a bare number from the history. The look-up result marks
        /// where the typed pattern matched the number or the name; -1 means no match.
        /// </summary>
        public class ListItem
        {
            private Contact m_Contact = null;
            private int m_ContactPhoneIdx = -1;
            private string m_PhoneNumber = null;
            private bool m_History = false;
            private int m_NumberIdx = -1;
            private int m_NameIdx = -1;
            private int m_PatternLen = 0;

            /// <summary>
            /// phoneIdx must index the contact's Phones, and the number is copied from that phone
            /// at construction.
            /// </summary>
            public ListItem(Contact contact, int phoneIdx, bool history)
            {
                m_Contact = contact;
                m_ContactPhoneIdx = phoneIdx;
                m_PhoneNumber = contact.Phones[phoneIdx].Number;
                m_History = history;
            }

            /// <summary>
            /// A row without a contact keeps index -1 and gets the add-to-contacts button.
            /// </summary>
            public ListItem(string number, bool history)
            {
                m_PhoneNumber = number;
                m_History = history;
            }

            public Contact GetContact() { return m_Contact; }
            public int GetContactPhoneIdx() { return m_ContactPhoneIdx; }
            public string GetPhoneNumber() { return m_PhoneNumber; }
            public bool GetHistory() { return m_History; }
            public int GetNumberIdx() { return m_NumberIdx; }
            public int GetNameIdx() { return m_NameIdx; }
            public int GetPatternLen() { return m_PatternLen; }

            public void SetLookUpResult(int numberIdx, int nameIdx, int patternLen)
            {
                m_NumberIdx = numberIdx;
                m_NameIdx = nameIdx;
                m_PatternLen = patternLen;
            }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ListItem SelectedItem { get; set; }
        }

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a subscriber check.
        /// </summary>
        public event EventHandler<ItemSelectedEventArgs> ItemSelected = (s, e) => { };
        public event EventHandler<ItemSelectedEventArgs> ItemRemove = (s, e) => { };
        public event EventHandler<ItemSelectedEventArgs> ItemAddToContacts = (s, e) => { };

        /// <summary>
        /// FontAwesome glyphs for the row buttons: a trash can and a user with a plus.
        /// </summary>
        private const string cRemoveGlyph = "\uf014";
        private const string cAddContactGlyph = "\uf234";
        private const int cMaxVisibleRows = 10;

        private OpenMode m_OpenMode;
        private List<ListItem> m_Items = new List<ListItem>();
        private DataGridView m_Grid;
        private DataGridViewContactColumn m_ItemColumn;
        private DataGridViewTextBoxColumn m_ActionColumn;

        public ContactsPopUpForm(OpenMode openMode, Font font)
        {
            m_OpenMode = openMode;
            InitializeComponent();
            // The combo's icon font draws the row buttons; without it they show as text.
            if (font != null)
            {
                m_ActionColumn.DefaultCellStyle.Font = font;
            }
        }

        public OpenMode FormOpenMode { get { return m_OpenMode; } }

        /// <summary>
        /// Showing the list does not activate it.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }

        /// <summary>
        /// Typing goes on in the owner's focused control: where showing the list activated it
        /// anyway, the focus is handed back.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Mono leaves an owned form open when its owner closes.
            if (Owner != null)
                Owner.FormClosed += (sender, args) => Close();
            // Deferred so it runs after showing and activation have finished.
            BeginInvoke((Action)returnFocus);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Any activation, such as a click on a row, hands the focus straight back.
            BeginInvoke((Action)returnFocus);
        }

        private void returnFocus()
        {
            // Follows ActiveControl down to the innermost focused control of the owner.
            Control focused = Owner;
            while (focused is ContainerControl && ((ContainerControl)focused).ActiveControl != null)
            {
                focused = ((ContainerControl)focused).ActiveControl;
            }
            // With no owner, focused is null and nothing is done.
            if (focused != null && !focused.IsDisposed)
            {
                // The owner is activated first, since focus only lands in the active form.
                Owner.Activate();
                focused.Focus();
            }
        }

        public void SetData(List<ListItem> items)
        {
            // Rows are added in the order of items, so a row index is also an index into m_Items.
            // Clicks and SelectCurrentItem rely on that.
            m_Items = items;
            m_Grid.Rows.Clear();
            foreach (var item in items)
            {
                // Rows without a contact get the add button. History rows get the remove button
                // only when the list is opened in History mode. All other rows get none.
                string action = (item.GetContact() == null) ? cAddContactGlyph : (item.GetHistory() && m_OpenMode == OpenMode.History) ? cRemoveGlyph : "";
                m_Grid.Rows.Add(item, action);
            }
            // The height fits 1 to 10 rows, and the 2 extra pixels are for the grid's FixedSingle
            // border. Example: 3 items give 22*3+2 = 68, 0 items give 24, and 25 items give 222
            // with the grid scrolling.
            Height = m_Grid.RowTemplate.Height * Math.Min(Math.Max(items.Count, 1), cMaxVisibleRows) + 2;
            if (m_Grid.Rows.Count > 0)
            {
                // The first row is made current, so Return picks it without an arrow press.
                m_Grid.CurrentCell = m_Grid.Rows[0].Cells[0];
            }
        }

        public void MoveLineUp()
        {
            moveLine(-1);
        }

        public void MoveLineDown()
        {
            moveLine(1);
        }

        /// <summary>
        /// Picks the current row, as a click on it does, and closes the list.
        /// </summary>
        public void SelectCurrentItem()
        {
            if (m_Grid.CurrentRow != null)
            {
                var item = m_Items[m_Grid.CurrentRow.Index];
                // Raised while the list is still open, so the text the pick writes refreshes this
                // list instead of opening another one.
                ItemSelected(this, new ItemSelectedEventArgs { SelectedItem = item });
                Close();
            }
        }

        private void moveLine(int delta)
        {
            if (m_Grid.Rows.Count == 0)
                return;
            // With no current row, the first row is taken in either direction. Otherwise the move
            // is clamped and never wraps. Example: Up on row 0 stays on row 0.
            int idx = (m_Grid.CurrentRow == null) ? 0 : m_Grid.CurrentRow.Index + delta;
            idx = Math.Max(0, Math.Min(m_Grid.Rows.Count - 1, idx));
            m_Grid.CurrentCell = m_Grid.Rows[idx].Cells[0];
        }

        private void onCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks come with row index -1 and are ignored.
            if (e.RowIndex < 0 || e.RowIndex >= m_Items.Count)
                return;
            var item = m_Items[e.RowIndex];
            var args = new ItemSelectedEventArgs { SelectedItem = item };
            string action = (string)m_Grid.Rows[e.RowIndex].Cells[1].Value;
            // A click in the action column of a row without a glyph falls through and picks the
            // row.
            if (e.ColumnIndex == 1 && action == cRemoveGlyph)
            {
                ItemRemove(this, args);
            }
            else if (e.ColumnIndex == 1 && action == cAddContactGlyph)
            {
                ItemAddToContacts(this, args);
            }
            else
            {
                m_Grid.CurrentCell = m_Grid.Rows[e.RowIndex].Cells[0];
                SelectCurrentItem();
            }
        }

        private void InitializeComponent()
        {
            this.m_Grid = new System.Windows.Forms.DataGridView();
            this.m_ItemColumn = new Commons.DataGridViewContactColumn();
            this.m_ActionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_Grid)).BeginInit();
            this.SuspendLayout();
            // 
            // m_Grid
            // 
            this.m_Grid.AllowUserToAddRows = false;
            this.m_Grid.AllowUserToDeleteRows = false;
            this.m_Grid.AllowUserToResizeRows = false;
            this.m_Grid.BackgroundColor = System.Drawing.Color.White;
            this.m_Grid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_Grid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.m_Grid.ColumnHeadersVisible = false;
            this.m_Grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.m_ItemColumn, this.m_ActionColumn });
            this.m_Grid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightSteelBlue;
            this.m_Grid.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            this.m_Grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Grid.MultiSelect = false;
            this.m_Grid.Name = "m_Grid";
            this.m_Grid.ReadOnly = true;
            this.m_Grid.RowHeadersVisible = false;
            this.m_Grid.RowTemplate.Height = 22;
            this.m_Grid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_Grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_Grid.TabStop = false;
            this.m_Grid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.onCellClick);
            // 
            // m_ItemColumn
            // 
            this.m_ItemColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.m_ItemColumn.Name = "m_ItemColumn";
            this.m_ItemColumn.ReadOnly = true;
            // 
            // m_ActionColumn
            // 
            this.m_ActionColumn.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.m_ActionColumn.Name = "m_ActionColumn";
            this.m_ActionColumn.ReadOnly = true;
            this.m_ActionColumn.Width = 24;
            // 
            // ContactsPopUpForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(275, 100);
            this.Controls.Add(this.m_Grid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ContactsPopUpForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.m_Grid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
