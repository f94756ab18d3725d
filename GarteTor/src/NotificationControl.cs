/*
 * Base user control for notification content. It is constructed empty, then Initialize supplies
 * the context and notification, optionally makes the control borderless and transparent for use
 * inside a form, subscribes to the parent form's close, and calls the subclass hook initialize.
 * The subclass hook terminate runs when that parent form closes, and subclasses call invokeClose
 * to raise Close with a result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarteTor
{
    public class NotificationControl : UserControl
    {
        public ListenerContext Context { get; private set; } 
        public EventNotifier.Notification Notification { get; private set; }

        public class CloseEventArgs : EventArgs
        {
            public NotificationForm.FormResult Result;
        }

        /// <summary>
        /// The empty default handler lets Close be raised without a null check even when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler<CloseEventArgs> Close = (c, e) => 
        {
        };

        protected log4net.ILog m_Logger = null;
    
        public NotificationControl()
        {
            Context = null;
            Notification = null;
            InitializeComponent();
        }
        
        public void Initialize(ListenerContext context, EventNotifier.Notification notification, bool isFormContent)
        {
            Context = context;
            Notification = notification;

            // This second InitializeComponent call sets BackColor back to white, so it must come
            // before the transparency override below or that override would be lost.
            InitializeComponent();

            if(isFormContent)
            {
                BorderStyle = BorderStyle.None;
                BackColor = Color.Transparent;
            }

            // ParentForm must already exist, so the control has to be placed on a form before
            // Initialize is called; otherwise this line throws.
            ParentForm.FormClosed += new FormClosedEventHandler(onParentFormClosed);

            initialize();
        }
        
        protected virtual void initialize()
        {
        }
        
        protected virtual void terminate()
        {
        }

        protected void invokeClose(NotificationForm.FormResult result)
        {
            Close(this, new CloseEventArgs { Result = result});
        }

        private void onParentFormClosed(object sender, FormClosedEventArgs e)
        {
            terminate();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // NotificationControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Name = "NotificationControl";
            this.ResumeLayout(false);
        }
    }
}
