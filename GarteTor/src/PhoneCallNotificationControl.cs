/*
 * Shows one phone call inside a notification and keeps the display in step with the call.
 * initialize takes the PhoneCall from the notification, subscribes to its contact and state events
 * and draws both; terminate removes those subscriptions. Each event refreshes the display through
 * InvokeIfRequired. updateStateInfo picks the buttons that fit the call's state and relays them
 * out only when the state has changed. Clicks are told apart by the button's Tag, and contact
 * forms and call actions run on long-running tasks rather than in the click handler.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Commons;

namespace GarteTor
{
    public partial class PhoneCallNotificationControl : NotificationControl
    {
        private PhoneCall m_Call = null;        
        private PhoneCallProcessor m_Processor = null;
        /// <summary>
        /// Horizontal margin taken from the contact button's designer position; it is used on both
        /// sides for the button row, for right-aligning the duration and for placing the begin
        /// time.
        /// </summary>
        private int m_LeftButtonOffset = 0;
        /// <summary>
        /// State seen at the previous update, so buttons are relaid out only on a change. It starts
        /// as the enum's default value, so the first update skips the layout if the call already
        /// has that state.
        /// </summary>
        private PhoneCall.EState m_LastState = default(PhoneCall.EState);

        /// <summary>
        /// The empty handler lets updateStateInfo call Invoke without checking for subscribers.
        /// </summary>
        public event EventHandler CallCompleted = delegate
        {
        };

        public PhoneCallNotificationControl()
        {
            m_Logger = log4net.LogManager.GetLogger(typeof(PhoneCallNotificationControl));

            InitializeComponent();
        }

        protected override void initialize()
        {
            var phoneNotification = Notification as PhoneCallNotification;
            m_Call = phoneNotification.Call;            
            // Must be read before any layout runs, because layoutButtons later moves the contact
            // button.
            m_LeftButtonOffset = m_ContactButton.Left;

            m_Call.ContactChanged += onCallContactChanged;
            m_Call.StateChanged += onCallStateChanged;

            var resources = new System.ComponentModel.ComponentResourceManager(typeof(PhoneCallNotificationControl));
            // The icon follows the call's direction; a missed call later replaces it with the
            // missed icon.
            m_IconPictureBox.Image = (Image)resources.GetObject((m_Call.Direction == EDirection.Incoming ) ? "incomingCallIcon" : "outgoingCallIcon");
            // The designer sets this to 2; zero cancels that enlargement.
            m_ContactPhoneLabel.TypeFontSizeDelta = 0; // Looks better
            
            updateContactInfo();
            updateStateInfo();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Under Mono's font scaling the phone label reaches under the duration label, and
            // Mono may stack the label's window below it; it is raised once all windows exist.
            m_DurationLabel.BringToFront();
        }

        protected override void terminate()
        {
            // Guards the case where initialize never ran, so no call was ever subscribed.
            if (m_Call != null)
            {
                m_Call.ContactChanged -= onCallContactChanged;
                m_Call.StateChanged -= onCallStateChanged;
            }
        }

        void onCallStateChanged(object sender, EventArgs e)
        {            
            this.InvokeIfRequired(ctrl => updateStateInfo());
        }


        void onCallContactChanged(object sender, EventArgs e)
        {
            // A contact change can alter the button texts and layout as well as the labels, so
            // both parts are redrawn.
            this.InvokeIfRequired(ctrl =>
            {
                updateContactInfo();
                updateStateInfo();
            });
        }

        private void onButtonClick(object sender, EventArgs e)
        {
            // Contact, Answer and Comment leave the control open. Reject, CallBack and any other
            // tag, such as Close, mark the notification processed and close it.
            bool processClose = true;
            var button = (Button)sender;

            var result = NotificationForm.FormResult.Processed;
            switch((string) button.Tag)
            {
                case "Contact":
                    doContactAction();
                    processClose = false;
                    break;

                case "Reject":
                    doRejectCall();
                    break;

                case "Answer":
                    doAnswerCall();
                    processClose = false;
                    break;

                case "Comment":
                    doCommentCall();
                    processClose = false;
                    break;

                case "CallBack":
                    doCallBack();
                    break;

                // Only a tag that matches no case, the close button's "Close", reports Closed
                // instead of Processed.
                default:
                    result = NotificationForm.FormResult.Closed;
                    break;
            }

            if (processClose)
            {
                Notification.IsProcessed = true;
                invokeClose(result);
            }
        }

        private void doContactAction()
        {
            // Disabled so a second click cannot open another form while this one is pending.
            m_ContactButton.Enabled = false;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Contact contact = null;

                    if (m_Call.Contact != null)
                    {
                        // With no known contact, the user is offered a new contact prefilled with
                        // the peer's number. A null result leaves the call and the display
                        // unchanged.
                        contact = Context.GetFormsUIProvider().OpenContactForm(m_Call.Contact.EntryId);                        
                    }
                    else
                    {
                        contact = Context.GetFormsUIProvider().OpenCreateContactForm(m_Call.PeerPhone, null);
                    }

                    if (contact != null)
                    {
                        // The form's result is stored on the call, then the labels are redrawn on
                        // the control's thread.
                        m_Call.Contact = contact;
                        this.InvokeIfRequired(ctrl => updateContactInfo());
                    }
                }
                finally
                {
                    // The button serves again once the contact form is done with, whatever its
                    // outcome.
                    this.InvokeIfRequired(ctrl => m_ContactButton.Enabled = true);
                }
            }, TaskCreationOptions.LongRunning); 
        }

        private PhoneCallProcessor getPhoneCallProcessor()
        {
            // Created on first use and then reused by every later call action.
            if (m_Processor == null)
            {
                m_Processor = new PhoneCallProcessor(Context);
            }
            return m_Processor;
        }

        private void doRejectCall()
        {
            Task.Factory.StartNew(() => getPhoneCallProcessor().AbortCall(m_Call), TaskCreationOptions.LongRunning); 
        }

        private void doAnswerCall()
        {            
            Task.Factory.StartNew(() => getPhoneCallProcessor().PickUpCall(m_Call), TaskCreationOptions.LongRunning); 
        }

        private void doCommentCall()
        {
            // With a blank journal entry id the click does nothing, and the control stays open.
            if (!String.IsNullOrWhiteSpace(m_Call.JournalEntryId))
            {
                Task.Factory.StartNew(() => Context.GetFormsUIProvider().OpenJournalEntryForm(m_Call.JournalEntryId), TaskCreationOptions.LongRunning); 
            }
            
        }

        private void doCallBack()
        {
            // Passes the contact, which may be null, together with the raw peer number.
            Task.Factory.StartNew(() => getPhoneCallProcessor().PlaceCall(m_Call.Contact, m_Call.PeerPhone), TaskCreationOptions.LongRunning); 
        }

        private void updateStateInfo()
        {
            bool changed = m_LastState != m_Call.State;
            switch (m_Call.State)
            {
                case PhoneCall.EState.Ringing:                    
                    drawDuration("Ringing", FontStyle.Italic);
                    m_RejectButton.Text = "Reject";
                    m_AnswerButton.Text = (m_Call.Direction == EDirection.Incoming) ? "Answer" : "Pick up";
                    // Relaying out only on a state change keeps repeated updates in the same state
                    // from resizing and moving the buttons again.
                    if (changed)
                    {
                        layoutButtons(m_ContactButton, m_RejectButton, m_AnswerButton);
                    }
                    break;


                case PhoneCall.EState.InProgress:
                    // In progress, the duration text is refreshed on every state update while the
                    // buttons stay put.
                    drawDuration(m_Call.Duration, FontStyle.Regular);
                    m_RejectButton.Text = "Hang up";
                    if (changed)
                    {
                        layoutButtons(m_ContactButton, m_RejectButton);
                    }
                    break;

                case PhoneCall.EState.Aborted:
                    drawBeginTime();
                    // Singular only for exactly one minute: 1 gives "1 minute", while 0 or 3 give
                    // "0 minutes" and "3 minutes".
                    drawDuration(m_Call.DurationMinutes + ((m_Call.DurationMinutes == 1) ? " minute" : " minutes"), FontStyle.Regular);
                    m_CallBackButton.Text = (m_Call.Direction == EDirection.Incoming) ? "Call Back" : "Call Again";
                    if (changed)
                    {
                        layoutButtons(m_ContactButton, m_CommentButton, m_CallBackButton);
                    }
                    // This runs on every update while the call is Aborted, not only on the change
                    // into that state.
                    CallCompleted.Invoke(this, null);
                    break;

                case PhoneCall.EState.Missed:
                    drawBeginTime();
                    drawDuration("", FontStyle.Regular);
                    m_CallBackButton.Text = (m_Call.Direction == EDirection.Incoming) ? "Call Back" : "Call Again";
                    var resources = new System.ComponentModel.ComponentResourceManager(typeof(PhoneCallNotificationControl));
                    m_IconPictureBox.Image = (Image)resources.GetObject("missedCallIcon");                
                    if (changed)
                    {
                        layoutButtons(m_ContactButton, m_CallBackButton);
                    }
                    // This is likewise raised on every update while the call is Missed.
                    CallCompleted.Invoke(this, null);
                    break;


            }

            // Stored after the switch so that "changed" above compares against the state drawn
            // previously.
            m_LastState = m_Call.State;
        }


        private void drawDuration(String text, FontStyle style)
        {
            if (m_DurationLabel.Font.Style != style)
            {
                var oldFont = m_DurationLabel.Font;
                // The old font is disposed only after the label holds the new one. A label already
                // in the wanted style keeps its font.
                m_DurationLabel.Font = new Font(m_DurationLabel.Font, style);
                oldFont.Dispose();
            }
            m_DurationLabel.Text = text;
            // Right-aligns the label with the same margin as the left side. With width 350, offset
            // 6 and label width 50, Left becomes 294.
            m_DurationLabel.Left = this.Width - m_LeftButtonOffset - m_DurationLabel.Width;            
        }

        private void drawBeginTime()
        {
            // Visible doubles as a done flag, so the begin time is placed and the other labels are
            // shifted only once.
            if (!m_BeginTimeLabel.Visible)
            {
                m_BeginTimeLabel.Left = m_LeftButtonOffset;
                m_BeginTimeLabel.Top = m_CloseButton.Top;            
                m_BeginTimeLabel.Text = DateTimeUtils.Format(m_Call.Date);

                // Integer division. A label height of 13 gives 13/4 + 1 = 4 pixels of downward
                // shift.
                int deltaH = m_BeginTimeLabel.Height / 4 + 1;

                // So adding more line doesn't overlap existing
                m_IconPictureBox.Top += deltaH;
                m_ContactNameLabel.Top += deltaH;
                m_ContactPhoneLabel.Top += deltaH;
                m_DurationLabel.Top += deltaH;

                m_BeginTimeLabel.Visible = true;
            }
        }

        private void updateContactInfo()
        {
            m_ContactPhoneLabel.Text = ""; // To shut off edit timer
            if (m_Call.Contact != null)
            {
                m_ContactNameLabel.Text = m_Call.Contact.Name;
                m_ContactPhoneLabel.SetContactPhone(m_Call.Contact.FindPhone(m_Call.PeerPhone));
                m_ContactButton.Text = "Open contact";
            }
            else
            {
                m_ContactNameLabel.Text = m_Call.CallerName;
                m_ContactPhoneLabel.SetPhoneNumber(m_Call.PeerPhone);
                m_ContactButton.Text = "Create new contact";
            }
        }


        private void hideAllButtons()
        {
            m_ContactButton.Visible = false;
            m_RejectButton.Visible = false;
            m_AnswerButton.Visible = false;
            m_CommentButton.Visible = false;
            m_CallBackButton.Visible = false;
        }

        /// <summary>
        /// Lays out a row across the width minus both margins, using one common width that is at
        /// least each button's natural width. Widths are tried from largest down until n buttons of
        /// that width fit, and the leftover space becomes equal gaps. With width 350, offset 6 and
        /// widths 85, 50 and 54, the 338 pixels take 3×85 = 255, each gap is (338−255)/2 = 41, and
        /// the Left values are 6, 132 and 258. If no width fits, or fewer than two buttons are
        /// passed, every button stays hidden.
        /// </summary>
        private void layoutButtons(params Button[] buttons)
        {            
            hideAllButtons();
            if (buttons.Length > 1)
            {
                int nButtons = buttons.Length;
                var sizes = new int[nButtons];

                for (int i = 0; i < nButtons; i++)
                {
                    // AutoSize is turned back on so Width reports the text's natural size, not the
                    // width fixed by an earlier layout.
                    buttons[i].AutoSize = true;
                    sizes[i] = buttons[i].Width;
                }
                Array.Sort(sizes);
                Array.Reverse(sizes);

                int totalWidth = this.Width - 2 * m_LeftButtonOffset;
                for (int sz = 0; sz < nButtons; sz++)
                {
                    if (sizes[sz] * nButtons < totalWidth)
                    {
                        // We can place using that size
                        int minRequiredWidth = 0;

                        for (int i = 0; i < nButtons; i++)
                        {
                            // Buttons wider than the candidate keep their own width, and narrower
                            // ones are widened to it.
                            minRequiredWidth += Math.Max(buttons[i].Width, sizes[sz]);
                        }

                        int deltaX = (totalWidth - minRequiredWidth) / (nButtons - 1);
                        int positionLeft = m_LeftButtonOffset;

                        for (int i = 0; i < nButtons; i++)
                        {
                            buttons[i].Left = positionLeft;
                            int szUsed = Math.Max(buttons[i].Width, sizes[sz]);
                            buttons[i].AutoSize = false;
                            buttons[i].Width = szUsed;
                            positionLeft += deltaX + szUsed;
                            buttons[i].Visible = true;
                        }
                        break;
                    }
                }                
            } 
        }


    }
}
