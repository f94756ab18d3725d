/*
 * Shows notifications as pop-up forms stacked upward from the bottom of the screen's working area,
 * and makes the tray icon blink for the most urgent one. AddNotifications adds each notification
 * to the active list, then either opens pop-ups at once or puts Open operations into a sorted
 * queue. Every open, close or slide runs as one Transition, and each completion handler starts the
 * next queued operation, so only one animation runs at a time. Forms that ask to close are
 * gathered by a short timer and closed as one batch; a Slide operation then moves the remaining
 * pop-ups down to fill the gaps. A left click on the tray icon replaces the pop-ups with a list of
 * unprocessed notifications, and a sound plays for notifications shown for the first time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Transitions;
using System.Media;
using log4net;
using System.Linq;
using System.IO;
using Commons;
using Timer = System.Threading.Timer;

namespace GarteTor
{
    /// <summary>
    /// Where locks nest in this class, they are taken in the order m_ClosingForms, then
    /// m_PopUpQueue, then m_Notifications.
    /// </summary>
    public class EventNotifier
    {
        #region exported classes

        /// <summary>
        /// Base record of one notification. Subclasses set the form type, icon, priority and
        /// grouping type, and the notifier only reads them. Id comes from a static counter, so
        /// later instances get larger Ids.
        /// </summary>
        public class Notification
        {
            /// <summary>
            /// Defaults are priority 0, not processed, not yet shown and no grouping type. Without
            /// a grouping type, overflowing notifications are queued rather than wrapped.
            /// </summary>
            public Notification()
            {
                Id = _nextId++;
                PriorityLevel = 0;
                CreationTime = DateTime.Now;
                AutoClosePeriod = 10;
                IsProcessed = false;
                IsShown = false;

                MoreNotificationsNotificationType = null;
                ControlType = null;
            }

            #region public properties

            public int Id { get; private set; }
            public DateTime CreationTime { get; private set; }
            /// <summary>
            /// Processed notifications leave the active list when their pop-up finishes closing or
            /// when the list form closes, and the list form leaves them out.
            /// </summary>
            public bool IsProcessed { get; set; }
            /// <summary>
            /// Set after a notification's first pop-up. openPopUp plays no sound for it, and does
            /// not re-evaluate blinking for a batch made only of shown notifications.
            /// </summary>
            public bool IsShown { get; set; }
            /// <summary>
            /// Higher values are taken first from the queue and win the tray-icon blinking.
            /// </summary>
            public int PriorityLevel { get; protected set; }
            /// <summary>
            /// Cached form from CreateForm, reused until ReleaseForm clears it.
            /// </summary>
            public NotificationForm Form { get; protected set; }
            public int AutoClosePeriod { get; protected set; }
            /// <summary>
            /// Resource name of the blink icon; a notification without one never makes the tray
            /// icon blink.
            /// </summary>
            public string IconName { get; protected set; }
            /// <summary>
            /// When set on the first notification of a batch that does not fit on screen, this type
            /// is created with the overflow list and shown in place of those notifications.
            /// </summary>
            public Type MoreNotificationsNotificationType { get; protected set; }
            public Type ControlType { get; protected set; }

            #endregion public properties

            #region public methods

            /// <summary>
            /// Creates the form lazily through the FormType constructor that takes
            /// (ListenerContext, Notification). Later calls return the same instance until
            /// ReleaseForm. countNotificationsThatCanBeShown also calls this, only to read the
            /// form's height.
            /// </summary>
            public virtual NotificationForm CreateForm(ListenerContext context)
            {
                if (Form == null)
                {
                    Form = (NotificationForm)Activator.CreateInstance(FormType, new object[] { context, this });
                }
                return Form;
            }

            /// <summary>
            /// No sound by default. A non-blank path is played only when the notification is shown
            /// for the first time.
            /// </summary>
            public virtual String GetSoundFilePath(ListenerContext context)
            {
                return null;
            }

            /// <summary>
            /// Drops only the reference. openPopUp calls this before CreateForm so that each pop-up
            /// gets a new form.
            /// </summary>
            public virtual void ReleaseForm()
            {
                Form = null;
            }

            #endregion public methods

            #region protected properties

            protected Type FormType { get; set; }

            #endregion protected properties

            #region private data members

            /// <summary>
            /// Shared by all subclasses, so Ids are unique across notification types.
            /// </summary>
            private static int _nextId = 0;

            #endregion private data members
        }

        /// <summary>
        /// Stands for notifications that did not fit on screen. When its form closes with the
        /// Processed result, onFormWantsToClose adds the wrapped notifications back through
        /// AddNotifications.
        /// </summary>
        public class MoreNotificationsNotification : Notification
        {
            /// <summary>
            /// Keeps the given list object itself, which the caller has already trimmed to the
            /// overflow part.
            /// </summary>
            public MoreNotificationsNotification(List<Notification> notifications)
            {
                Notifications = notifications;
            }

            /// <summary>
            /// Returns true for an open pop-up that must be closed in the same batch before the
            /// wrapped notifications are shown. The default closes none.
            /// </summary>
            public virtual bool NeedToCloseBeforeShowMore(Notification notification)
            {
                return false;
            }

            #region properties

            public List<Notification> Notifications { get; private set; }

            #endregion properties
        }

        #endregion exported classes

        #region public events

        /// <summary>
        /// Raised when the tray icon's context menu opens. The empty default handler lets it be
        /// raised without a null check.
        /// </summary>
        public event EventHandler ContextMenuPopup = delegate { };

        #endregion public events

        #region public methods

        /// <summary>
        /// The screen bottom is read once here, from the screen that shows mainForm, and every
        /// pop-up position is computed from it.
        /// </summary>
        public EventNotifier(ListenerContext context, Form mainForm, NotifyIcon notifyIcon)
        {
            m_Context = context;
            m_MainForm = mainForm;
            m_NotifyIcon = notifyIcon;
            m_MainIcon = getIcon("MainIcon");

            m_ScreenBottom = Screen.FromControl(mainForm).WorkingArea.Bottom;

            // A new context menu is attached so its Popup event can be forwarded. The menu is
            // exposed through the ContextMenu property.
            var menu = new ContextMenu();
            menu.Popup += onContextMenuPopup;
            m_NotifyIcon.ContextMenu = menu;
            m_NotifyIcon.MouseClick += onIconClicked;
            m_NotifyIcon.Icon = m_MainIcon;
        }

        /// <summary>
        /// Stopping the blink puts the new main icon on the tray at once. Blinking starts again
        /// only on the next setupIconBlinking call.
        /// </summary>
        public void ChangeMainIcon(Icon icon)
        {
            m_MainIcon = icon;
            stopIconBlinking();
        }

        public ContextMenu ContextMenu
        {
            get
            {
                return m_NotifyIcon.ContextMenu;
            }
        }

        /// <summary>
        /// Does nothing while any pop-up is open. Otherwise every active notification is taken out
        /// and passed to AddNotifications, which puts them back into the active list and schedules
        /// pop-ups; those already marked shown play no sound again.
        /// </summary>
        public void ShowLastNotificationsAgain()
        {
            if (m_OpenedForms.Count == 0)
            {
                var notifications = new List<Notification>();
                // first removing from m_Notifications
                // then add again with adding pop-ups
                lock (m_Notifications)
                {
                    if (m_Notifications.Count > 0)
                    {
                        notifications.AddRange(m_Notifications);
                        m_Notifications.Clear();
                    }
                }
                // now add again
                AddNotifications(notifications);
            }
        }

        /// <summary>
        /// Wraps the notification in a new list, because AddNotifications may trim the list it is
        /// given.
        /// </summary>
        public void AddNotification(Notification notification)
        {
            AddNotifications(new List<Notification>() { notification });
        }

        /// <summary>
        /// The caller's list is modified. When not everything fits, the shown entries are removed
        /// from it, and the remainder becomes the list of a grouping notification or of a queued
        /// operation.
        /// </summary>
        public void AddNotifications(List<Notification> notifications)
        {
            // add to the active notifications queue
            lock (m_Notifications)
            {
                m_Notifications.AddRange(notifications);
            }

            // schedule pop-ups
            lock (m_PopUpQueue)
            {
                // While a transition runs, operations are waiting, or a group is being expanded,
                // new pop-ups go to the queue, so they open in priority order after the pending
                // work instead of overlapping it.
                if ((m_Transition != null) || (m_PopUpQueue.Count > 0) || m_GroupClosing)
                {
                    queueNotifications(notifications);
                }
                else
                {
                    // Example: with room for 3 and 5 notifications whose first has a grouping
                    // type, the first 2 are shown after a grouping notification that wraps the
                    // other 3, so 3 pop-ups open.
                    var canBeShown = countNotificationsThatCanBeShown(notifications);
                    if (canBeShown > 0)
                    {
                        if (notifications.Count <= canBeShown)
                        {
                            openPopUp(notifications);
                        }
                        else
                        {
                            // A grouping notification is used only when at least two slots are
                            // free: one for it and at least one for a regular pop-up.
                            if (canBeShown > 1)
                            {
                                Type moreNotifType = notifications[0].MoreNotificationsNotificationType;
                                if (moreNotifType != null)
                                {
                                    var toShow = notifications.GetRange(0, canBeShown - 1);
                                    notifications.RemoveRange(0, canBeShown - 1);
                                    var moreNotification = (Notification)Activator.CreateInstance(moreNotifType, new object[] { notifications });
                                    // The wrapped notifications leave the active list, and the
                                    // grouping notification takes their place at the front, so the
                                    // active list holds the group instead of its members until it
                                    // is expanded.
                                    lock (m_Notifications)
                                    {
                                        m_Notifications.RemoveAll(n => notifications.Contains(n));
                                        m_Notifications.Insert(0, moreNotification);
                                    }
                                    toShow.Insert(0, moreNotification);
                                    openPopUp(toShow);

                                    return;
                                }
                            }

                            // simply show pop-ups for several notifications
                            openPopUp(notifications.GetRange(0, canBeShown));
                            // Without a grouping type, the pop-ups that fit open now and the rest
                            // go to the queue as Open operations, one per runtime type.
                            notifications.RemoveRange(0, canBeShown);
                            queueNotifications(notifications);
                        }
                    }
                    else
                    {
                        // No free slot, so everything waits in the queue until a close frees
                        // space.
                        queueNotifications(notifications);
                    }
                }
            }
        }

        /// <summary>
        /// Searches only the active list, where the wrapped members of a grouping notification are
        /// not present.
        /// </summary>
        public Notification FindNotification(Predicate<Notification> match)
        {
            return m_Notifications.Find(match);
        }

        /// <summary>
        /// Removes matching notifications from the active list, marks them processed and drops them
        /// from queued Open operations. Pop-ups already on screen stay until their forms close.
        /// </summary>
        public void CloseNotifications(Predicate<Notification> match)
        {
            List<Notification> notifications = null;
            lock (m_Notifications)
            {
                notifications = m_Notifications.FindAll(match);
                m_Notifications.RemoveAll(match);
            }

            if (notifications.Count > 0)
            {
                lock (m_PopUpQueue)
                {
                    foreach (var n in notifications)
                    {
                        if (n == m_BlinkingNotification)
                        {
                            // prevent blinking until the next scheduled update in setupIconBlinking
                            m_BlinkingNotification = null;
                        }

                        n.IsProcessed = true;
                        // Only the first queued Open operation that holds the notification is
                        // updated; Close and Slide operations keep it.
                        var op = m_PopUpQueue.FirstOrDefault(opn => opn.m_Notifications.Contains(n) && (opn.m_Type == PopUpOperation.Type.Open));
                        if (op != null)
                        {
                            // The operation is sorted by its first notification, so it leaves the
                            // queue before its list changes, and comes back while it holds any.
                            m_PopUpQueue.Remove(op);
                            op.m_Notifications.Remove(n);
                            if (op.m_Notifications.Count > 0)
                            {
                                m_PopUpQueue.Add(op);
                            }
                        }
                    }
                }

                // this call also cares of showing blinking of the next priority notifications
                // remained in m_Notifications but not in m_PopUpQueue
                setupIconBlinking();
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Free slots are counted from the top of the highest open pop-up, or from the screen
        /// bottom plus one gap when none is open, using the first notification's form height for
        /// every slot. Example: bottom 1040, form height 100 and no pop-ups give (1040 + 4) / 104 =
        /// 10; with the highest top at 832 it gives 832 / 104 = 8.
        /// </summary>
        private int countNotificationsThatCanBeShown(List<Notification> notifications)
        {
            if (notifications.Count > 0)
            {
                int position = (m_OpenedForms.Count > 0) ? m_OpenedForms.Min(f => f.Top) : m_ScreenBottom + cNotificationsGap;
                // Creates and caches the form only to read its height; openPopUp later releases it
                // and creates a new one.
                var form = notifications[0].CreateForm(m_Context);
                return position / (form.Height + cNotificationsGap);
            }
            return 0;
        }

        /// <summary>
        /// GroupBy keeps the order in which types first appear, and each group keeps its members'
        /// order. Each runtime type becomes one Open operation, sorted by its first member.
        /// </summary>
        private void queueNotifications(List<Notification> notifications)
        {
            var grouped = notifications.GroupBy(n => n.GetType());
            foreach (var g in grouped)
            {
                // SortedSet.Add ignores an operation that compares equal to one already queued.
                m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Open, g.ToList()));
            }
        }

        /// <summary>
        /// Takes the greatest operation: any Close comes before any Slide, and any Slide before any
        /// Open. Among Opens, the higher priority of the first notification wins. An Open that
        /// still has no room stays queued until this method runs again.
        /// </summary>
        private void performNextEnqueuedPopUpOperation()
        {
            try
            {
                lock (m_PopUpQueue)
                {
                    if (m_PopUpQueue.Count > 0)
                    {
                        var popUpOp = m_PopUpQueue.Max();
                        switch (popUpOp.m_Type)
                        {
                            case PopUpOperation.Type.Open:
                                int canBeShown = countNotificationsThatCanBeShown(popUpOp.m_Notifications);
                                if (canBeShown > 0)
                                {
                                    if (popUpOp.m_Notifications.Count <= canBeShown)
                                    {
                                        m_PopUpQueue.Remove(popUpOp);
                                        openPopUp(popUpOp.m_Notifications);
                                    }
                                    else
                                    {
                                        // Same grouping rule as in AddNotifications: with at least
                                        // two free slots and a grouping type on the first
                                        // notification, canBeShown - 1 pop-ups open together with
                                        // one grouping notification that wraps the rest of the
                                        // operation's list.
                                        if (canBeShown > 1)
                                        {
                                            var moreNotifType = popUpOp.m_Notifications[0].MoreNotificationsNotificationType;
                                            if (moreNotifType != null)
                                            {
                                                // The operation leaves the queue before its
                                                // first notification, its sort key, changes.
                                                m_PopUpQueue.Remove(popUpOp);
                                                var toShow = popUpOp.m_Notifications.GetRange(0, canBeShown - 1);
                                                popUpOp.m_Notifications.RemoveRange(0, canBeShown - 1);
                                                var moreNotification = (Notification)Activator.CreateInstance(moreNotifType, new object[] { popUpOp.m_Notifications });
                                                toShow.Insert(0, moreNotification);
                                                lock (m_Notifications)
                                                {
                                                    m_Notifications.RemoveAll(n => popUpOp.m_Notifications.Contains(n));
                                                    m_Notifications.Insert(0, moreNotification);
                                                }
                                                openPopUp(toShow);

                                                return;
                                            }
                                        }

                                        // just show a part of notifications
                                        m_PopUpQueue.Remove(popUpOp);
                                        openPopUp(popUpOp.m_Notifications.GetRange(0, canBeShown));
                                        // The operation goes back to the queue with its
                                        // remaining notifications, under its new first one,
                                        // to be shown once space frees up.
                                        popUpOp.m_Notifications.RemoveRange(0, canBeShown);
                                        m_PopUpQueue.Add(popUpOp);
                                    }
                                }
                                // When no slot is free, the operation is left in the queue
                                // unchanged.
                                break;

                            case PopUpOperation.Type.Close:
                                // A batched close, queued by onCloseFormTimer while a transition
                                // was running.
                                m_PopUpQueue.Remove(popUpOp);
                                closePopUp(popUpOp.m_Notifications);
                                break;

                            case PopUpOperation.Type.Slide:
                                // Queued by closePopUp, so the remaining pop-ups move down after
                                // the close animation.
                                m_PopUpQueue.Remove(popUpOp);
                                slideDownPopUp();
                                break;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions are logged rather than rethrown, since this runs from transition
                // completion handlers.
                m_Logger.Error(e);
            }
        }

        /// <summary>
        /// Treats the open pop-ups as a gap-free stack from the screen bottom, where each open form
        /// takes its height plus the gap. Example: bottom 1040 and two open forms 100 high give
        /// 1040 - 2 * 104 = 832.
        /// </summary>
        private int getNewFormPosition()
        {
            int position = m_ScreenBottom;
            foreach (NotificationForm f in m_OpenedForms)
            {
                position -= f.Height + cNotificationsGap;
            }
            return position;
        }

        /// <summary>
        /// Runs on the main form's thread. All new forms share one Transition, so they animate
        /// together. m_Transition stays set until onOpenTransitionCompleted, which keeps other work
        /// queued in the meantime.
        /// </summary>
        private void openPopUp(List<Notification> notifications)
        {
            try
            {
                m_MainForm.InvokeIfRequired(mainForm =>
                {
                    // create transitions
                    m_Transition = new Transition(new TransitionType_Linear(cFadeTransitionTime));
                    // Pop-ups of this batch stack upward, and the first notification takes the
                    // lowest position.
                    int position = getNewFormPosition();

                    foreach (Notification n in notifications)
                    {
                        // A form kept from an earlier pop-up or from measuring is discarded, so
                        // the notification gets a new one.
                        n.ReleaseForm();
                        NotificationForm form = n.CreateForm(m_Context);
                        // onFormWantsToClose removes this handler again, so each form sends only
                        // one close request.
                        form.WantsToClose += onFormWantsToClose;
                        // New forms stay here until the transition completes, so position and
                        // free-slot calculations do not count them yet.
                        m_ProcessingForms.Add(form);

                        form.ShowUp(m_Transition, position);
                        position -= form.Height + cNotificationsGap;
                    }

                    m_Transition.TransitionCompletedEvent += onOpenTransitionCompleted;
                    m_Transition.run();

                    // At most one sound plays per batch: the one of the first not-yet-shown
                    // notification that has a sound path.
                    var newNotification = notifications.Find(n => !n.IsShown && !String.IsNullOrWhiteSpace(n.GetSoundFilePath(m_Context)));
                    if (newNotification != null)
                    {
                        playSound(newNotification.GetSoundFilePath(m_Context));
                    }

                    // Blinking is re-evaluated only when the batch holds something new. Every
                    // notification in the batch, old ones included, is then marked shown.
                    if (notifications.Exists(n => !n.IsShown))
                    {
                        setupIconBlinking();
                        notifications.ForEach(n => n.IsShown = true);
                    }
                });
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
            }
        }

        /// <summary>
        /// Opened forms join m_OpenedForms only now, after the animation. Clearing m_Transition
        /// lets the next queued operation start.
        /// </summary>
        private void onOpenTransitionCompleted(Object sender, Transition.Args e)
        {
            m_OpenedForms.AddRange(m_ProcessingForms);
            m_ProcessingForms.Clear();

            m_Transition = null;

            performNextEnqueuedPopUpOperation();
        }

        /// <summary>
        /// The Slide operation is queued before the close animation starts. When the completion
        /// handler picks the next operation, it runs after any Close queued meanwhile and before
        /// any Open, filling the gaps left by the closed forms.
        /// </summary>
        private void closePopUp(List<Notification> notifications)
        {
            try
            {
                lock (m_PopUpQueue)
                {
                    m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Slide, notifications));
                }

                m_MainForm.InvokeIfRequired(mainForm =>
                {
                    m_Transition = new Transition(new TransitionType_Linear(cFadeTransitionTime));
                    foreach (var n in notifications)
                    {
                        // Uses each notification's cached form. CloseDown gets the shared
                        // transition, so all forms in the batch close together.
                        n.Form.CloseDown(m_Transition);
                        m_ProcessingForms.Add(n.Form);
                    }

                    m_Transition.TransitionCompletedEvent += onCloseTransitionCompleted;
                    m_Transition.run();
                });
            }
            catch (Exception e)
            {
                m_Logger.Error(e);
            }
        }

        /// <summary>
        /// Each closed form leaves m_OpenedForms. Its notification also leaves the active list only
        /// if processed; otherwise it stays there for the list form and for
        /// ShowLastNotificationsAgain.
        /// </summary>
        private void onCloseTransitionCompleted(Object sender, Transition.Args e)
        {
            try
            {
                // delete closed forms
                foreach (NotificationForm form in m_ProcessingForms)
                {
                    // Mono disables every open form while a modal dialog runs, on any thread, and
                    // ignores Close on a disabled form; enabling it first lets the form go.
                    m_MainForm.InvokeIfRequired(mainForm => { form.Enabled = true; form.Close(); });
                    m_OpenedForms.Remove(form);

                    // also remove notification from the active notifications queue
                    if (form.Notification.IsProcessed)
                    {
                        var notification = form.Notification;
                        notification.ReleaseForm();
                        lock (m_Notifications)
                        {
                            m_Notifications.Remove(notification);
                        }
                        
                        // Re-evaluated after each removal, so blinking stops once no remaining
                        // notification has an icon.
                        setupIconBlinking();
                    }
                }
                m_ProcessingForms.Clear();

                m_Transition = null;

                // Usually runs the Slide operation that closePopUp queued.
                performNextEnqueuedPopUpOperation();
            }
            catch (Exception exception)
            {
                m_Logger.Error(exception);
            }
        }

        /// <summary>
        /// Walks the open forms from the lowest on screen upward, with a running bottom edge that
        /// starts at the screen bottom. Each form at or above that edge slides down to it, and the
        /// edge then moves up by the form's height plus the gap; forms lower than the edge stay
        /// put. Example: bottom 1040, forms 100 high with bottoms at 1040 and 832: the first stays,
        /// the edge becomes 936, and the second slides down 104.
        /// </summary>
        private void slideDownPopUp()
        {
            if (m_OpenedForms.Count > 0)
            {
                var forms = m_OpenedForms.OrderByDescending(f => f.Top).ToList();
                int bottom = m_ScreenBottom;

                m_MainForm.InvokeIfRequired(mainForm =>
                {
                    m_Transition = new Transition(new TransitionType_Linear(cSlideTransitionTime));
                    foreach (NotificationForm form in forms)
                    {
                        if (form.Bottom <= bottom)
                        {
                            if (bottom > form.Bottom)
                            {
                                form.Slide(m_Transition, bottom - form.Bottom);
                            }

                            bottom -= form.Height + cNotificationsGap;
                        }
                    }

                    m_Transition.TransitionCompletedEvent += onSlideTransitionCompleted;
                    m_Transition.run();
                });
            }
            else
            {
                // Nothing to move, so the queue continues at once without a transition.
                m_Transition = null;
                performNextEnqueuedPopUpOperation();
            }
        }

        private void onSlideTransitionCompleted(Object sender, Transition.Args e)
        {
            m_Transition = null;

            performNextEnqueuedPopUpOperation();
        }

        /// <summary>
        /// Runs on a thread-pool thread once per batch. The timer is disposed and cleared under the
        /// lock that guards m_ClosingForms, so a later close request arms a new one.
        /// </summary>
        private void onCloseFormTimer(Object state)
        {
            lock (m_ClosingForms)
            {
                m_CloseFormTimer.Change(Timeout.Infinite, Timeout.Infinite);
                m_CloseFormTimer.Dispose();
                m_CloseFormTimer = null;

                try
                {
                    // The batch's forms are turned into their notifications, because closePopUp
                    // works through Notification.Form.
                    var notifications = m_ClosingForms.Select(form => form.Notification).ToList();
                    m_ClosingForms.Clear();

                    lock (m_PopUpQueue)
                    {
                        // While an animation runs, the close is queued. As the highest-ranked
                        // operation type, it goes ahead of any queued Slide or Open.
                        if (m_Transition != null)
                        {
                            m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Close, notifications));
                        }
                        else
                        {
                            closePopUp(notifications);
                        }
                    }
                }
                catch (Exception exception)
                {
                    m_Logger.Error(exception);
                }
            }
        }

        /// <summary>
        /// Requests are collected in m_ClosingForms and closed together when the timer fires.
        /// </summary>
        private void onFormWantsToClose(Object sender, NotificationForm.CloseEventArgs e)
        {
            NotificationForm form = (NotificationForm)sender;
            form.WantsToClose -= onFormWantsToClose;

            lock (m_ClosingForms)
            {
                // A grouping pop-up closed with the Processed result expands. Its members are
                // marked shown, so they open without a sound, and are re-added while
                // m_GroupClosing makes AddNotifications queue them instead of opening them at
                // once.
                if ((form.Notification is MoreNotificationsNotification) && (e.Result == NotificationForm.FormResult.Processed))
                {
                    var moreNotification = (MoreNotificationsNotification)form.Notification;
                    moreNotification.Notifications.ForEach(n => n.IsShown = true);
                    m_GroupClosing = true;
                    AddNotifications(moreNotification.Notifications);
                    m_GroupClosing = false;

                    // first remove notifications from m_OpenedForms
                    // second add it to close and continue it closing
                    var sameToClose = m_OpenedForms.FindAll(f => moreNotification.NeedToCloseBeforeShowMore(f.Notification));
                    if (sameToClose.Count > 0)
                    {   
                        sameToClose.ForEach(f => f.PrepareToClose());
                        m_ClosingForms.AddRange(sameToClose);
                    }
                }
                
                m_ClosingForms.Add(form);
            }
            
            // Scheduling a timer on the first closing that occurs before the next closing.
            // If a pop-up has closed by timeout (not by user), then its closing will be followed by another couple of pop-ups closing that will occur during fraction of seconds.
            // To avoid closing pop-ups one-by-one the timer delays their closing and closes all pop-ups together.
            if (m_CloseFormTimer == null)
            {
                m_CloseFormTimer = new Timer(onCloseFormTimer);
                // The first request arms the timer once for cCloseTimeout (700 ms). Later requests
                // within that window join the same batch.
                m_CloseFormTimer.Change(cCloseTimeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// WAV files play through SoundPlayer; MP3 files play through MCI commands sent on the main
        /// form's thread from a background task; any other extension only logs a warning. The
        /// extension check ignores case.
        /// </summary>
        private void playSound(String soundFilePath)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(soundFilePath))
                {
                    var ext = Path.GetExtension(soundFilePath).ToLower();
                    if (ext == ".wav")
                    {
                        using (var player = new SoundPlayer(soundFilePath))
                        {
                            player.Play();
                        }
                    }
                    else if (ext == ".mp3")
                    {
                        // The task only hands the MCI calls to the main form's thread, so
                        // playSound returns without waiting for them.
                        Task.Factory.StartNew(() =>
                        {
                            m_MainForm.InvokeIfRequired(f =>
                            {
                                try
                                {
                                    // Each MP3 play opens under a new alias, and the
                                    // previous play's device is closed first, so no
                                    // device stays open past the next sound.
                                    if (m_Mp3AliasNo > 0)
                                    {
                                        Win32Utils.MciSendString("close MediaFile" + (m_Mp3AliasNo - 1), null, 0, IntPtr.Zero);
                                    }
                                    string alias = "MediaFile" + (m_Mp3AliasNo++);
                                    // The path is quoted so that a path with spaces stays one MCI
                                    // argument; mpegvideo is the MCI device type used here for
                                    // MP3.
                                    int error = Win32Utils.MciSendString("open \"" + soundFilePath + "\" type mpegvideo alias " + alias, null, 0, IntPtr.Zero);
                                    if (error != 0)
                                    {
                                        m_Logger.Error("mciSendString open failed. Error " + error);
                                        return;
                                    }

                                    error = Win32Utils.MciSendString("play " + alias, null, 0, IntPtr.Zero);
                                    if (error != 0)
                                    {
                                        m_Logger.Error("mciSendString play failed. Error " + error);
                                        return;
                                    }
                                }
                                catch (Exception e)
                                {
                                    m_Logger.Error("mp3 error", e);
                                }
                            });
                        });
                    }
                    else
                    {
                        m_Logger.Warn("Unsupported sound file format " + soundFilePath);
                    }
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("playSound(" + soundFilePath + ") failed.", e);
            }
        }

        /// <summary>
        /// Subscribers receive null event args.
        /// </summary>
        private void onContextMenuPopup(Object sender, EventArgs e)
        {
            ContextMenuPopup(this, null);
        }

        #region Notifications List Form showing

        /// <summary>
        /// Only left clicks act, leaving the right button to the context menu. While the list form
        /// is open, a click only brings it to the front.
        /// </summary>
        private void onIconClicked(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // show list of active notifications
                if (m_NotificationsListForm == null)
                {
                    // close opened forms
                    if (m_OpenedForms.Count > 0)
                    {
                        // Pop-ups close at once, without transitions, and each is enabled first
                        // for the same Mono rule as in onCloseTransitionCompleted. Queued
                        // operations stay in the queue.
                        m_OpenedForms.ForEach(f => { f.PrepareToClose(); f.Enabled = true; f.Close(); });
                        m_OpenedForms.Clear();
                    }

                    // show Notifications List Form
                    var list = new List<Notification>();

                    lock (m_Notifications)
                    {
                        foreach (var n in m_Notifications)
                        {
                            if (!n.IsProcessed)
                            {
                                // Grouping notifications are flattened into their unprocessed
                                // members, since the list shows individual notifications.
                                if (n is MoreNotificationsNotification)
                                {
                                    list.AddRange((n as MoreNotificationsNotification).Notifications.FindAll(nt => !nt.IsProcessed));
                                }
                                else
                                {
                                    list.Add(n);
                                }
                            }
                        }
                    }

                    // No list form opens when nothing is unprocessed; it opens at the mouse
                    // position otherwise.
                    if (list.Count > 0)
                    {
                        m_NotificationsListForm = new NotificationsListForm(m_Context, list, Cursor.Position);
                        m_NotificationsListForm.FormClosed += onNotificationsListFormClosed;
                        m_NotificationsListForm.Show();
                    }
                }
                else
                {
                    m_NotificationsListForm.BringToFront();
                }
            }
        }

        /// <summary>
        /// Clearing the reference lets the next left click open a new list form. Processed
        /// notifications are then dropped and blinking is re-evaluated.
        /// </summary>
        private void onNotificationsListFormClosed(Object sender, FormClosedEventArgs e)
        {
            m_NotificationsListForm = null;

            // remove all closed notifications
            lock (m_Notifications)
            {
                m_Notifications.RemoveAll(n => n.IsProcessed);
            }

            setupIconBlinking();
        }

        #endregion Notifications List Form showing

        #region Icon blinking methods

        /// <summary>
        /// Icons come from ListenerForm's resources and are cached by name as 16 by 16 copies, so
        /// each name is loaded once.
        /// </summary>
        private Icon getIcon(String name)
        {
            if (m_Icons.ContainsKey(name))
            {
                return m_Icons[name];
            }
            else
            {
                System.ComponentModel.ComponentResourceManager rm = new System.ComponentModel.ComponentResourceManager(typeof(ListenerForm));
                Icon icon = (Icon)rm.GetObject(name);
                m_Icons.Add(name, new Icon(icon, 16, 16));
                return m_Icons[name];
            }
        }

        /// <summary>
        /// Picks the highest-priority active notification that has an icon; the sort is stable, so
        /// among equal priorities the earliest in the list wins. Blinking switches to it only when
        /// nothing is blinking or it outranks the current one. With no candidate, blinking stops.
        /// </summary>
        private void setupIconBlinking()
        {
            Notification prioritizedNotification;
            lock (m_Notifications)
            {
                prioritizedNotification = m_Notifications.OrderByDescending(n => n.PriorityLevel).FirstOrDefault(n => !String.IsNullOrWhiteSpace(n.IconName));
            }
            if (prioritizedNotification != null)
            {
                if (prioritizedNotification != m_BlinkingNotification)
                {
                    if ((m_BlinkingNotification == null) || (m_BlinkingNotification.PriorityLevel < prioritizedNotification.PriorityLevel))
                    {
                        startIconBlinking(prioritizedNotification);
                    }
                }
            }
            else
            {
                stopIconBlinking();
            }
        }

        /// <summary>
        /// A running timer is reused, and its next tick shows the new icon. A new timer ticks at
        /// once and, with the flag reset, first shows the blink icon.
        /// </summary>
        private void startIconBlinking(Notification notification)
        {
            m_BlinkIcon = getIcon(notification.IconName);
            m_BlinkingNotification = notification;
            if (m_BlinkTimer == null)
            {
                m_BlinkTimer = new Timer(onBlinkTimer);
                m_BlinkTimer.Change(0, cBlinkingPeriod);
                m_BlinkFlag = false;
            }
        }

        /// <summary>
        /// Disposes the timer and puts the main icon back, so stopping always leaves the main icon
        /// on the tray.
        /// </summary>
        private void stopIconBlinking()
        {
            if (m_BlinkTimer != null)
            {
                m_BlinkTimer.Change(Timeout.Infinite, Timeout.Infinite);
                m_BlinkTimer.Dispose();
                m_BlinkTimer = null;
            }
            m_BlinkingNotification = null;

            m_NotifyIcon.Icon = m_MainIcon;
            m_BlinkIcon = null;
        }

        private void onBlinkTimer(Object state)
        {
            // Each tick of cBlinkingPeriod (300 ms) alternates between the main icon and the blink
            // icon, so one full blink takes 600 ms.
            m_NotifyIcon.Icon = (m_BlinkFlag) ? m_MainIcon : m_BlinkIcon;
            m_BlinkFlag = !m_BlinkFlag;
        }

        #endregion Icon blinking methods

        #endregion private methods

        #region private data members

        #region constants

        /// <summary>
        /// Vertical gap in pixels between stacked pop-ups.
        /// </summary>
        private const int cNotificationsGap = 4;
        private const int cBlinkingPeriod = 300;
        /// <summary>
        /// Duration in milliseconds of the shared open and close transitions.
        /// </summary>
        private const int cFadeTransitionTime = 700;
        /// <summary>
        /// Duration in milliseconds of the slide that fills gaps after a close.
        /// </summary>
        private const int cSlideTransitionTime = 700;
        private const int cCloseTimeout = 700;

        #endregion constants

        #region elements of constructor

        private ListenerContext m_Context = null;
        private Form m_MainForm = null;
        private Icon m_MainIcon = null;
        private NotifyIcon m_NotifyIcon = null; // algorithm-critical logic: destroy after using
        private Dictionary<String, Icon> m_Icons = new Dictionary<String, Icon>();
        private List<Notification> m_Notifications = new List<Notification>(); // algorithm-critical logic: lock when use
        /// <summary>
        /// Bottom of the working area, captured once in the constructor; all stacking starts here.
        /// </summary>
        private int m_ScreenBottom = 0;

        #endregion elements of constructor

        #region opening and closing

        /// <summary>
        /// Pop-ups fully shown and not yet closed. Only these count for positions and free slots.
        /// </summary>
        private List<NotificationForm> m_OpenedForms = new List<NotificationForm>(); // algorithm-critical logic: atomic operations, change on UI thread only
        /// <summary>
        /// Non-null while an open, close or slide animation runs. While it is set, new work is
        /// queued instead of started.
        /// </summary>
        private Transition m_Transition = null; // algorithm-critical logic: atomic operations

        #region opening

        /// <summary>
        /// Forms taking part in the running transition. The completion handler moves them to
        /// m_OpenedForms or closes them.
        /// </summary>
        private List<NotificationForm> m_ProcessingForms = new List<NotificationForm>(); // algorithm-critical logic: atomic operations

        #endregion opening

        #region closing

        /// <summary>
        /// Forms that asked to close since the timer was armed; they are closed together as one
        /// batch.
        /// </summary>
        private List<NotificationForm> m_ClosingForms = new List<NotificationForm>(); // algorithm-critical logic: lock when use
        private Timer m_CloseFormTimer = null; // algorithm-critical logic: lock m_ClosingForms when use
        /// <summary>
        /// True only while onFormWantsToClose re-adds a group's members, which makes
        /// AddNotifications queue them.
        /// </summary>
        private bool m_GroupClosing = false;

        #endregion closing

        #endregion opening and closing

        #region Notifications List

        /// <summary>
        /// Non-null while the list form is open.
        /// </summary>
        NotificationsListForm m_NotificationsListForm = null;

        #endregion Notifications List

        #region icon blinking

        /// <summary>
        /// Notification whose icon is currently blinking; setupIconBlinking compares candidates
        /// against it.
        /// </summary>
        private Notification m_BlinkingNotification = null;
        private Timer m_BlinkTimer = null; // algorithm-critical logic: create only on UI thread and destroy on UI thread (not in callback)
        private Icon m_BlinkIcon = null;
        private bool m_BlinkFlag = false; // algorithm-critical logic: read and write in m_BlinkTimer callback only

        #endregion icon blinking

        #region PopUp queue operations

        /// <summary>
        /// One queued unit of pop-up work. Its sort key is its type plus the priority and Id of the
        /// first notification in its list, so it must leave the set before that list changes and
        /// may return only while the list is non-empty.
        /// </summary>
        class PopUpOperation : IComparable<PopUpOperation>
        {
            public enum Type { Open, Slide, Close };

            public Type m_Type;
            public List<Notification> m_Notifications;

            public PopUpOperation(Type type, List<Notification> notifications)
            {
                m_Type = type;
                m_Notifications = notifications;
            }

            /// <summary>
            /// Orders by type first (Close above Slide above Open, by enum value), then by the
            /// first notification's priority, then by its Id. Two operations compare equal only
            /// when all three match, and the set then keeps just one of them.
            /// </summary>
            public int CompareTo(PopUpOperation obj)
            {
                if (obj.m_Type != m_Type)
                {
                    // if types are different then compare by type,
                    //   the maximum type must be popped first
                    return (m_Type < obj.m_Type) ? -1 : 1;
                }
                else
                {
                    // if types are equivalent then compare by the first notification from the list
                    if (obj.m_Notifications[0].PriorityLevel != m_Notifications[0].PriorityLevel)
                    {
                        // if the first notification has different priorities 
                        //   then compare by it,
                        //   the maximum priority must be popped first
                        return m_Notifications[0].PriorityLevel.CompareTo(obj.m_Notifications[0].PriorityLevel);
                    }
                    else
                    {
                        // if priorities are the same then compare by id
                        //   it means that the first added must be popped first
                        return m_Notifications[0].Id.CompareTo(obj.m_Notifications[0].Id);
                    }
                }
            }
        }

        /// <summary>
        /// Read with Max, so the greatest operation by CompareTo runs next.
        /// </summary>
        private SortedSet<PopUpOperation> m_PopUpQueue = new SortedSet<PopUpOperation>();

        #endregion PopUp queue operations

        #region logger

        private ILog m_Logger = LogManager.GetLogger(typeof(EventNotifier));

        #endregion logger

        #region audio

        /// <summary>
        /// Counts MP3 opens. Each play uses the alias for the current value and closes the alias of
        /// the previous one.
        /// </summary>
        private int m_Mp3AliasNo = 0;

        #endregion audio

        #endregion private data members
    }
}
