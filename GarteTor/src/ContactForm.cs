/*
 * A modal dialog that edits one contact's name and phone list. The constructor puts the name in a
 * text box and binds the grid to a new BindingList filled with each phone's Clone, so rows are
 * edited in that list and not in the contact's own Phones list. All three buttons share one click
 * handler, which picks its action from the button's Tag. Cancel closes with DialogResult.Cancel.
 * Delete asks for confirmation, then sets Deleted and closes with OK. Save rejects a blank name,
 * or else writes the name and the grid's rows into the contact and closes with OK. After
 * ShowDialog returns, callers read DialogResult, Deleted and the changed Contact.
 */
using Commons;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;

namespace GarteTor
{
    /// <summary>
    /// Internal contact form.
    /// </summary>
    public class ContactForm : Form
    {
        private IContainer components = null;
        private AppContext m_Context = null;
        private ILog m_Logger = LogManager.GetLogger(typeof(ContactForm));
        /// <summary>
        /// The same instance the caller passed in; Save changes it in place, so the caller sees the
        /// edits through its own reference.
        /// </summary>
        private Contact m_Contact;
        /// <summary>
        /// Only the confirmed Delete branch sets this to true; the form removes nothing itself and
        /// leaves that to the caller.
        /// </summary>
        private bool m_Deleted;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_NameTextBox;
        private System.Windows.Forms.Button m_SaveButton;
        private System.Windows.Forms.Button m_CancelButton;
        private System.Windows.Forms.Button m_DeleteButton;
        private System.Windows.Forms.DataGridView m_PhonesDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_NumberColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn m_TypeColumn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose; base.Dispose then
            // releases the form's controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContactForm));
            this.label1 = new System.Windows.Forms.Label();
            this.m_NameTextBox = new System.Windows.Forms.TextBox();
            this.m_SaveButton = new System.Windows.Forms.Button();
            this.m_CancelButton = new System.Windows.Forms.Button();
            this.m_DeleteButton = new System.Windows.Forms.Button();
            this.m_PhonesDataGridView = new System.Windows.Forms.DataGridView();
            this.m_NumberColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_TypeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_PhonesDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(24, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name";
            // 
            // m_NameTextBox
            // 
            this.m_NameTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_NameTextBox.Location = new System.Drawing.Point(79, 14);
            this.m_NameTextBox.Name = "m_NameTextBox";
            this.m_NameTextBox.Size = new System.Drawing.Size(341, 24);
            this.m_NameTextBox.TabIndex = 3;
            // 
            // m_SaveButton
            // 
            this.m_SaveButton.AutoSize = true;
            this.m_SaveButton.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.m_SaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_SaveButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_SaveButton.Location = new System.Drawing.Point(359, 241);
            this.m_SaveButton.Name = "m_SaveButton";
            this.m_SaveButton.Size = new System.Drawing.Size(75, 30);
            this.m_SaveButton.TabIndex = 6;
            this.m_SaveButton.Tag = "Save";
            this.m_SaveButton.Text = "Save";
            this.m_SaveButton.UseVisualStyleBackColor = false;
            this.m_SaveButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_CancelButton
            // 
            this.m_CancelButton.AutoSize = true;
            this.m_CancelButton.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.m_CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_CancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_CancelButton.Location = new System.Drawing.Point(270, 241);
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.Size = new System.Drawing.Size(75, 30);
            this.m_CancelButton.TabIndex = 7;
            this.m_CancelButton.Tag = "Cancel";
            this.m_CancelButton.Text = "Cancel";
            this.m_CancelButton.UseVisualStyleBackColor = false;
            this.m_CancelButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_DeleteButton
            // 
            this.m_DeleteButton.AutoSize = true;
            this.m_DeleteButton.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.m_DeleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_DeleteButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.m_DeleteButton.Location = new System.Drawing.Point(11, 241);
            this.m_DeleteButton.Name = "m_DeleteButton";
            this.m_DeleteButton.Size = new System.Drawing.Size(75, 30);
            this.m_DeleteButton.TabIndex = 8;
            this.m_DeleteButton.Tag = "Delete";
            this.m_DeleteButton.Text = "Delete";
            this.m_DeleteButton.UseVisualStyleBackColor = false;
            this.m_DeleteButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_PhonesDataGridView
            // 
            this.m_PhonesDataGridView.AllowUserToResizeRows = false;
            this.m_PhonesDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_PhonesDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_NumberColumn,
            this.m_TypeColumn});
            this.m_PhonesDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.m_PhonesDataGridView.Location = new System.Drawing.Point(11, 51);
            this.m_PhonesDataGridView.MultiSelect = false;
            this.m_PhonesDataGridView.Name = "m_PhonesDataGridView";
            this.m_PhonesDataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.m_PhonesDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_PhonesDataGridView.Size = new System.Drawing.Size(423, 159);
            this.m_PhonesDataGridView.TabIndex = 9;
            // 
            // m_NumberColumn
            // 
            this.m_NumberColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.m_NumberColumn.DataPropertyName = "Number";
            this.m_NumberColumn.HeaderText = "Number";
            this.m_NumberColumn.Name = "m_NumberColumn";
            // 
            // m_TypeColumn
            // 
            this.m_TypeColumn.DataPropertyName = "TypeName";
            this.m_TypeColumn.HeaderText = "Type";
            this.m_TypeColumn.Items.AddRange(new object[] {
            "business",
            "home",
            "fax",
            "mobile",
            "other"});
            this.m_TypeColumn.Name = "m_TypeColumn";
            this.m_TypeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.m_TypeColumn.Width = 120;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new System.Drawing.Point(10, 218);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(293, 15);
            this.label2.TabIndex = 10;
            this.label2.Text = "Double click to edit or press \'Del\' to delete the phone";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label3.Location = new System.Drawing.Point(419, 19);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(14, 18);
            this.label3.TabIndex = 11;
            this.label3.Text = "*";
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn1.DataPropertyName = "Number";
            this.dataGridViewTextBoxColumn1.HeaderText = "Number";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // ContactForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(446, 282);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_PhonesDataGridView);
            this.Controls.Add(this.m_DeleteButton);
            this.Controls.Add(this.m_CancelButton);
            this.Controls.Add(this.m_SaveButton);
            this.Controls.Add(this.m_NameTextBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContactForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dorvilor: Contact";
            ((System.ComponentModel.ISupportInitialize)(this.m_PhonesDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Construct the form.
        /// </summary>
        /// <param name="context">Application context</param>
        /// <param name="contact">Contact to edit</param>
        public ContactForm(AppContext context, Contact contact)
        {
            // The check runs before InitializeComponent, so no controls are built for a missing
            // contact.
            if (contact == null)
            {
                throw new System.NullReferenceException("Null contact to edit");
            }

            m_Context = context;
            this.Contact = contact;

            // Reset before the controls exist, so a reused or cancelled form never reports a
            // deletion.
            this.Deleted = false;
            InitializeComponent();

            // The name is only displayed here; it is written back to the contact only when Save
            // passes validation.
            this.m_NameTextBox.Text = contact.Name;

            List<Contact.Phone> list = new List<Contact.Phone>();

            // A contact with null Phones gives an empty grid; a later Save still leaves the
            // contact with a non-null, possibly empty list.
            if (this.Contact.Phones != null)
            {
                foreach (Contact.Phone phone in this.Contact.Phones)
                {
                    list.Add(phone.Clone());
                }
            }
            
            // Without this the grid would add a column for every public property of Contact.Phone
            // besides the designer's Number and TypeName columns.
            m_PhonesDataGridView.AutoGenerateColumns = false;
            // The grid's window is made before it is bound: Mono's grid, bound first, ends the
            // edit that EditOnEnter began when its window is made, and writes an empty number.
            IntPtr gridHandle = m_PhonesDataGridView.Handle;
            // Rows the user adds or deletes change this BindingList, and Save later reads the
            // DataSource back as this same type.
            m_PhonesDataGridView.DataSource = new BindingList<Contact.Phone>(list);
            // Mono's EditOnEnter begins the edit before the row holds its values; the edit box
            // is given the number it shows and later writes back.
            m_PhonesDataGridView.RefreshEdit();
        }

        /// <summary>
        /// Instance of edited contact.
        /// </summary>
        public Contact Contact
        {
            get
            {
                return this.m_Contact;
            }

            // Only the constructor assigns the contact, so it cannot be swapped while the dialog
            // is open.
            private set
            {
                this.m_Contact = value;
            }
        }

        /// <summary>
        /// True if this contact has been deleted.
        /// </summary>
        public bool Deleted
        {
            get
            {
                return this.m_Deleted;
            }

            // Only onButtonClick's Delete branch sets this after the user confirms.
            private set
            {
                this.m_Deleted = value;
            }
        }

        /// <summary>
        /// Window is shown, bring to active always.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Restores the window if it was minimized before Activate brings it to the front.
            this.WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Handle buttons event.
        /// </summary>
        private void onButtonClick(object sender, EventArgs e)
        {
            // The Tag strings set in InitializeComponent choose the branch; a tag matching none of
            // the three cases does nothing.
            Button b = (Button)sender;
            string tag = (string)b.Tag;
            switch (tag)
            {
                case "Cancel":
                    // Cancel writes nothing to the contact, so its name and phones stay as they
                    // were before the dialog opened.
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    break;

                case "Delete":
                    // Answering No leaves the dialog open and Deleted false.
                    if (MessageBox.Show("Do you really want to delete the contact ?", "Dorvilor: Delete Contact", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        this.Deleted = true;
                        // Delete also reports OK, so callers must check Deleted to tell a deletion
                        // from a save.
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                    break;

                case "Save":
                    // A name of only spaces, such as "   ", shows the error and keeps the dialog
                    // open with nothing written.
                    if (String.IsNullOrWhiteSpace(m_NameTextBox.Text) == true)
                    {
                        MessageBox.Show("Contact's name can't be empty !", "Dorvilor: Contact", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // The name is stored exactly as typed, without trimming, so " Bob " keeps
                        // its spaces.
                        this.Contact.Name = m_NameTextBox.Text;
                        // A fresh list replaces the old one, so rows deleted in the grid disappear
                        // from the contact.
                        this.Contact.Phones = new List<Contact.Phone>();
                        // The grid's rows are copied into the new list in their display order.
                        this.Contact.Phones.AddRange(m_PhonesDataGridView.DataSource as BindingList<Contact.Phone>);

                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    }
                    break;
            }
        }
    }
}
