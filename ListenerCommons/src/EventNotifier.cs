/*
 * Shows notifications as a stack of pop-up forms rising from the bottom of the main form's screen,
 * and makes the tray icon blink for them. Every live notice is kept in m_Notifications. Opening,
 * closing and sliding the pop-ups run one transition at a time: while m_Transition is set, new
 * work goes into the sorted m_PopUpQueue. Each transition's completion handler then runs the
 * highest-ranked queued operation. Close requests from forms are gathered for a short timer period
 * and closed as one batch. The icon blinks for the highest-priority notice that has an icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Media;
using System.Threading.Tasks;
using log4net;
using Transitions;


using Commons;

using Timer = System.Threading.Timer;

namespace ListenerCommons
{
	public class EventNotifier
	{
		public class Notification
		{
			public Notification()
			{
				// Ids rise in creation order, and PopUpOperation uses them as the final
				// tie-breaker, so an entry whose first notice is newer ranks higher.
				Id = _nextId++;
				PriorityLevel = 0;
				CreationTime = DateTime.Now;
				AutoClosePeriod = 10;
				IsProcessed = false;
				IsShown = false;
				MoreNotificationsNotificationType = null;
				ControlType = null;
			}

			public int Id
			{ get; private set; }

			public DateTime CreationTime
			{ get; private set; }

			public bool IsProcessed
			{ get; set; }

			public bool IsShown
			{ get; set; }
			
			public int PriorityLevel
			{ get; protected set; }

			public NotificationForm Form
			{ get; protected set; }

			public int AutoClosePeriod
			{ get; protected set; }

			public string IconName
			{ get; protected set; }

			public Type MoreNotificationsNotificationType
			{ get; protected set; }

			public Type ControlType
			{ get; protected set; }
				
			/// <summary>
			/// Builds the form lazily through FormType, which a subclass must set, using a
			/// (AppContext, Notification) constructor. The form is cached until ReleaseForm.
			/// countNotificationsThatCanBeShown calls this only to measure a height, and openPopUp
			/// releases and rebuilds the form before showing it.
			/// </summary>
			public virtual NotificationForm CreateForm( AppContext context )
			{
				if( Form == null )
				{
					Form = (NotificationForm)Activator.CreateInstance(FormType, new object[] { context, this });
				}
				return Form;
			}
				
			/// <summary>
			/// A null or whitespace path means no sound, so the base type plays nothing.
			/// </summary>
			public virtual String GetSoundFilePath( AppContext context )
			{
				return null;
			}

			public virtual void ReleaseForm()
			{
				Form = null;
			}

			protected Type FormType
			{ get; set; }

			private static int _nextId = 0;
		}

		/// <summary>
		/// Stands in for notices that did not fit on screen. It is built through Activator with a
		/// single List&lt;Notification&gt; argument, so any type named by
		/// MoreNotificationsNotificationType needs that constructor. Its list is the same list
		/// object that holds the leftover tail.
		/// </summary>
		public class MoreNotificationsNotification: Notification
		{
			public MoreNotificationsNotification( List<Notification> notifications )
			{
				Notifications = notifications;
			}

			/// <summary>
			/// Decides which open forms close when this summary is processed; with the base type,
			/// none do.
			/// </summary>
			public virtual bool NeedToCloseBeforeShowMore( Notification notification )
			{
				return false;
			}

			public List<Notification> Notifications
			{ get; private set; }
		}
			

		/// <summary>
		/// m_ScreenBottom is read once here, and every pop-up position is measured up from it. The
		/// tray icon's existing context menu is replaced.
		/// </summary>
		public
		EventNotifier( AppContext context, Form mainForm, NotifyIcon notifyIcon )
		{
			m_Context = context;
			m_MainForm = mainForm;
			m_NotifyIcon = notifyIcon;
			m_MainIcon = getIcon("MainIcon");
			m_ScreenBottom = Screen.FromControl(mainForm).WorkingArea.Bottom;

			ContextMenu contextMenu = new ContextMenu();
			contextMenu.Popup += this.onContextMenuPopup;
			m_NotifyIcon.ContextMenu = contextMenu;
			m_NotifyIcon.MouseClick += this.onIconClicked;
			m_NotifyIcon.Icon = m_MainIcon;
		}
			
		public void
		SetNotificationsListFormType( Type value )
		{
			m_NotificationsListFormType = value;
		}
		public void
		ChangeMainIcon( Icon icon )
		{
			m_MainIcon = icon;
			stopIconBlinking();
		}
		/// <summary>
		/// Starting with an empty delegate lets onContextMenuPopup raise the event without a null
		/// check.
		/// </summary>
		public event EventHandler ContextMenuPopup = delegate {};
		public ContextMenu ContextMenu
		{
			get
			{
				return m_NotifyIcon.ContextMenu;
			}
		}

		/// <summary>
		/// Acts only when no pop-up is open. Stored notices are moved out and cleared first,
		/// because AddNotifications adds them back to m_Notifications; otherwise each would be
		/// listed twice.
		/// </summary>
		public void
		ShowLastNotificationsAgain()
		{
			if( m_OpenedForms.Count == 0 )
			{
				List<Notification> notifications = new List<Notification>();
				lock( m_Notifications )
				{
					if( m_Notifications.Count > 0 )
					{
						notifications.AddRange(m_Notifications);
						m_Notifications.Clear();
					}
				}
				AddNotifications(notifications);
			}
		}
		public void
		AddNotification( Notification notification )
		{
			AddNotifications(new List<Notification>(){notification});
		}
		/// <summary>
		/// The notices are recorded first. They are queued when a transition is running, the queue
		/// is not empty, or a summary group is closing, so new notices never overtake queued ones.
		/// Otherwise as many as fit are shown at once.
		/// </summary>
		public void
		AddNotifications( List<Notification> notifications )
		{
			lock( m_Notifications )
			{
				m_Notifications.AddRange(notifications);
			}
			lock( m_PopUpQueue )
			{
				if( m_Transition != null || m_PopUpQueue.Count > 0 || m_GroupClosing )
				{
					queueNotifications(notifications);
				}
				else
				{
					// Example: 5 notices with room for 3 and a summary type. The first 2 are shown
					// plus a summary, making 3 forms, and the summary holds the other 3.
					int count = countNotificationsThatCanBeShown(notifications);
					if( count > 0 )
					{
						if( notifications.Count <= count )
						{
							// показываем все
							openPopUp(notifications);
						}
						else
						{
							if( count > 1 )
							{
								// The summary type is taken from the first notice only and applies
								// to the whole batch.
								Type moreNotificationsNotificationType = notifications[0].MoreNotificationsNotificationType;
								if( moreNotificationsNotificationType != null )
								{
									// берем все, что можно показать, в очищаем список от них
									List<Notification> notificationsToShow = notifications.GetRange(0, count - 1);
									// The caller's list is changed in place; from here it holds
									// only the tail and becomes the summary's list.
									notifications.RemoveRange(0, count - 1);
									// создаем и добавляем к списку уведомлений уведомление об остальных
									Notification moreNotification = (Notification)Activator.CreateInstance(moreNotificationsNotificationType, new object[] { notifications });
									lock( m_Notifications )
									{
										// The tail is replaced by the summary in m_Notifications,
										// so the tray list and blinking see one entry instead of
										// each.
										m_Notifications.RemoveAll(n => notifications.Contains(n));
										m_Notifications.Insert(0, moreNotification);
									}
									// добавляем к тем, что можно показать
									notificationsToShow.Insert(0, moreNotification);
									openPopUp(notificationsToShow);
									return;
								}
							}
							// показываем, что можем, остальное добавляем в очередь
							openPopUp(notifications.GetRange(0, count));
							// With room for only one form, or with no summary type, the fitting
							// part is shown and the rest waits in the queue.
							notifications.RemoveRange(0, count);
							queueNotifications(notifications);
						}
					}
					else
					{
						// добавляем все уведомления в очередь
						queueNotifications(notifications);
					}
				}
			}
		}
			
		public Notification
		FindNotification( Predicate<Notification> match )
		{
			return m_Notifications.Find(match);
		}

		/// <summary>
		/// Marks matches processed and drops them from the store and from pending Open entries.
		/// Forms already on screen stay open; when they later close, IsProcessed makes
		/// onCloseTransitionCompleted release them.
		/// </summary>
		public
		void CloseNotifications( Predicate<Notification> match )
		{
			List<Notification> notifications = null;
			lock( m_Notifications )
			{
				notifications = m_Notifications.FindAll(match);
				m_Notifications.RemoveAll(match);
			}
			if( notifications.Count > 0 )
			{
				lock( m_PopUpQueue )
				{
					foreach( Notification n in notifications )
					{
						// Clearing this lets setupIconBlinking choose a new notice even when it
						// has a lower priority.
						if( n == m_BlinkingNotification )
						{
							m_BlinkingNotification = null;
						}
						n.IsProcessed = true;
						// The Open entry leaves the queue while its notices change, and an emptied
						// one stays out. CompareTo reads m_Notifications[0], so the set finds an
						// entry only by the key it was added with, and cannot order an empty one.
						PopUpOperation op = m_PopUpQueue.FirstOrDefault(po => po.m_Notifications.Contains(n) && po.m_Type == PopUpOperation.Type.Open);
						if( op != null )
						{
							m_PopUpQueue.Remove(op);
							op.m_Notifications.Remove(n);
							if( op.m_Notifications.Count > 0 )
							{
								m_PopUpQueue.Add(op);
							}
						}
					}
				}
				setupIconBlinking();
			}
		}

		/// <summary>
		/// Free height is the top of the highest open form, or bottom plus gap when none are open,
		/// divided by the first form's height plus gap. Example: bottom 1040 and height 100 give
		/// 1044 / 104 = 10; a top form at 520 gives 520 / 104 = 5. Every form in the batch is
		/// assumed to be as tall as the first.
		/// </summary>
		private int
		countNotificationsThatCanBeShown( List<Notification> notifications )
		{
			if( notifications.Count > 0 )
			{
				int position = m_OpenedForms.Count > 0 ? m_OpenedForms.Min(f => f.Top) : m_ScreenBottom + cNotificationsGap;
				NotificationForm form = notifications[0].CreateForm(m_Context);
				return position / (form.Height + cNotificationsGap);
			}
			else
				return 0;
		}

		/// <summary>
		/// Grouping by runtime type gives each Open entry a single kind of notice, so one summary
		/// type and one form height fit the entry. Order within a group is kept.
		/// </summary>
		private void
		queueNotifications( List<Notification> notifications )
		{
			var notificationsByTypes = notifications.GroupBy(n => n.GetType());
			foreach( var nt in notificationsByTypes )
			{
				m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Open, nt.ToList()));
			}
		}

		/// <summary>
		/// Runs one queued operation and is called after every transition ends. An Open entry that
		/// fits nothing stays queued until a later completion calls this again. Exceptions are
		/// logged so a completion handler never throws.
		/// </summary>
		private void
		performNextEnqueuedPopUpOperation()
		{
			try
			{
				lock( m_PopUpQueue )
				{
					if( m_PopUpQueue.Count > 0 )
					{
						// Max picks Close before Slide before Open, following the enum values.
						// Within a type it picks the higher priority, then the newer first notice.
						PopUpOperation popUpOp = m_PopUpQueue.Max();
						switch( popUpOp.m_Type )
						{
							case PopUpOperation.Type.Open:
							{
								int count = countNotificationsThatCanBeShown(popUpOp.m_Notifications);
								if( count > 0 )
								{
									if( popUpOp.m_Notifications.Count <= count )
									{
										m_PopUpQueue.Remove(popUpOp);
										openPopUp(popUpOp.m_Notifications);
									}
									else
									{
										if( count > 1 )
										{
											Type moreNotificationsNotificationType = popUpOp.m_Notifications[0].MoreNotificationsNotificationType;
											if( moreNotificationsNotificationType != null )
											{
												// The entry leaves the queue before its first notice, its sort key,
												// changes.
												m_PopUpQueue.Remove(popUpOp);
												// берем все, что можно показать, в очищаем список от них
												List<Notification> notificationsToShow = popUpOp.m_Notifications.GetRange(0, count - 1);
												popUpOp.m_Notifications.RemoveRange(0, count - 1);
												// создаем уведомление об остальных
												Notification moreNotification = (Notification)Activator.CreateInstance(moreNotificationsNotificationType, new object[] { popUpOp.m_Notifications });
												// добавляем к тем, что можно показать
												notificationsToShow.Insert(0, moreNotification);
												// находим в списке уведомлений сохраненное ранее
												// меняем на новое
												lock( m_Notifications )
												{
													m_Notifications.RemoveAll(n => popUpOp.m_Notifications.Contains(n));
													m_Notifications.Insert(0, moreNotification);
												}
												openPopUp(notificationsToShow);
												return;
											}
										}
										// Partial fit without a summary type: the shown part
										// leaves the entry and the rest is queued again, under its
										// new first notice, for the next pass.
										m_PopUpQueue.Remove(popUpOp);
										openPopUp(popUpOp.m_Notifications.GetRange(0, count));
										popUpOp.m_Notifications.RemoveRange(0, count);
										m_PopUpQueue.Add(popUpOp);
									}
								}
								break;
							}
							// closePopUp itself queues a Slide, so after the batch fades the
							// remaining forms move down before any Open entry runs.
							case PopUpOperation.Type.Close:
								m_PopUpQueue.Remove(popUpOp);
								closePopUp(popUpOp.m_Notifications);
								break;
							case PopUpOperation.Type.Slide:
								m_PopUpQueue.Remove(popUpOp);
								slideDownPopUp();
								break;
						}
					}
				}
			}
			catch( Exception e )
			{
				m_Logger.Error(e);
			}
		}

		/// <summary>
		/// Example: bottom 1040, gap 4 and two open forms 100 high give 1040 - 208 = 832 as the
		/// bottom for the next form.
		/// </summary>
		private int
		getNewFormPosition()
		{
			int position = m_ScreenBottom;
			foreach( NotificationForm form in m_OpenedForms )
			{
				position -= form.Height + cNotificationsGap;
			}
			return position;
		}

		/// <summary>
		/// All forms share one transition, which is built on the UI thread. Each form is rebuilt
		/// and stacked upward, and it stays in m_ProcessingForms until the transition ends. Sound
		/// plays for the first not-yet-shown notice that has a path. Blinking is set up only when a
		/// notice is new, so showing old notices again raises no alert.
		/// </summary>
		private void
		openPopUp( List<Notification> notifications )
		{
			try
			{
				m_MainForm.InvokeIfRequired(( Form mainForm ) =>
				{
					// Setting m_Transition marks the stack busy, so AddNotifications and
					// onCloseFormTimer queue their work instead of starting it.
					m_Transition = new Transition(new TransitionType_Linear(cFadeTransitionTime));
					int formPosition = getNewFormPosition();
					NotificationForm popUpForm;
					foreach( Notification notification in notifications )
					{
						notification.ReleaseForm();
						popUpForm = notification.CreateForm(m_Context);
						popUpForm.WantsToClose += this.onFormWantsToClose;
						m_ProcessingForms.Add(popUpForm);
						popUpForm.ShowUp(m_Transition, formPosition);
						formPosition -= popUpForm.Height + cNotificationsGap;
					}
					m_Transition.TransitionCompletedEvent += this.onOpenTransitionCompleted;
					m_Transition.run();
					Notification notificationWithSound = notifications.Find(n => !n.IsShown && !String.IsNullOrWhiteSpace(n.GetSoundFilePath(m_Context)));
					if( notificationWithSound != null )
					{
						playSound(notificationWithSound.GetSoundFilePath(m_Context));
					}
					if( notifications.Exists(n => !n.IsShown) )
					{
						setupIconBlinking();
						notifications.ForEach(n => n.IsShown = true);
					}
				});
			}
			catch( Exception e )
			{
				m_Logger.Error(e);
			}
		}
			
		/// <summary>
		/// Forms count as open only once their fade-in ends, so position math before then leaves
		/// them out.
		/// </summary>
		private void
		onOpenTransitionCompleted( object sender, Transition.Args e )
		{
			m_OpenedForms.AddRange(m_ProcessingForms);
			m_ProcessingForms.Clear();
			m_Transition = null;
			performNextEnqueuedPopUpOperation();
		}

		/// <summary>
		/// The Slide is queued before the close runs, so that draining the queue after the close
		/// closes the gaps. Each notice's Form must still be set.
		/// </summary>
		private void
		closePopUp( List<Notification> notifications )
		{
			try
			{
				lock( m_PopUpQueue )
				{
					m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Slide, notifications));
				}
				m_MainForm.InvokeIfRequired(( Form mainForm ) =>
				{
					m_Transition = new Transition(new TransitionType_Linear(cSlideTransitionTime));
					foreach( Notification notification in notifications )
					{
						notification.Form.CloseDown(m_Transition);
						m_ProcessingForms.Add(notification.Form);
					}
					m_Transition.TransitionCompletedEvent += this.onCloseTransitionCompleted;
					m_Transition.run();
				});
			}
			catch( Exception e )
			{
				m_Logger.Error(e);
			}
		}
			
		/// <summary>
		/// Unprocessed notices stay in m_Notifications after their forms close, so a tray click or
		/// ShowLastNotificationsAgain can show them again. Processed notices are released and
		/// dropped.
		/// </summary>
		private void
		onCloseTransitionCompleted( object sender, Transition.Args e )
		{
			try
			{
				foreach( NotificationForm form in m_ProcessingForms )
				{
					m_MainForm.InvokeIfRequired(( Form mainForm ) =>
					{
						// Mono ignores Close on a form that a modal dialog has disabled.
						form.Enabled = true;
						form.Close();
					});
					m_OpenedForms.Remove(form);
					if( form.Notification.IsProcessed )
					{
						Notification notification = form.Notification;
						notification.ReleaseForm();
						lock( m_Notifications )
						{
							m_Notifications.Remove(notification);
						}
						setupIconBlinking();
					}
				}
				m_ProcessingForms.Clear();
				m_Transition = null;
				performNextEnqueuedPopUpOperation();
			}
			catch( Exception e1 )
			{
				m_Logger.Error(e1);
			}
		}
			
		/// <summary>
		/// Forms are walked from lowest to highest, while bottom tracks where the next one should
		/// end. Example: bottom 1040, height 100 and gap 4: a form ending at 1040 stays and bottom
		/// becomes 936; the next, ending at 832, slides 104 down. With no forms open, the busy flag
		/// is cleared and the queue drains at once.
		/// </summary>
		private void
		slideDownPopUp()
		{
			if( m_OpenedForms.Count > 0 )
			{
				List<NotificationForm> forms = m_OpenedForms.OrderByDescending(f => f.Top).ToList();
				int bottom = m_ScreenBottom;
				m_MainForm.InvokeIfRequired(( Form mainForm ) =>
				{
					m_Transition = new Transition(new TransitionType_Linear(cSlideTransitionTime));
					foreach( NotificationForm form in forms )
					{
						if( form.Bottom <= bottom )
						{
							if( bottom > form.Bottom )
							{
								form.Slide(m_Transition, bottom - form.Bottom);
							}
							bottom -= form.Height + cNotificationsGap;
						}
					}
					m_Transition.TransitionCompletedEvent += this.onSlideTransitionCompleted;
					m_Transition.run();
				});
			}
			else
			{
				m_Transition = null;
				performNextEnqueuedPopUpOperation();
			}
		}

		private void
		onSlideTransitionCompleted( object sender, Transition.Args e )
		{
			m_Transition = null;
			performNextEnqueuedPopUpOperation();
		}
			
		/// <summary>
		/// Runs once per batch: the timer is disposed on its first tick. Forms that asked to close
		/// during the wait are closed together, or queued as one Close entry while a transition is
		/// busy.
		/// </summary>
		private void
		onCloseFormTimer( Object state )
		{
			lock( m_ClosingForms )
			{
				m_CloseFormTimer.Change(Timeout.Infinite, Timeout.Infinite);
				m_CloseFormTimer.Dispose();
				m_CloseFormTimer = null;
				try
				{
					List<Notification> notifications = m_ClosingForms.Select(form => form.Notification).ToList();
					m_ClosingForms.Clear();
					lock( m_PopUpQueue )
					{
						if( m_Transition != null )
						{
							m_PopUpQueue.Add(new PopUpOperation(PopUpOperation.Type.Close, notifications));
						}
						else
						{
							closePopUp(notifications);
						}
					}
				}
				catch( Exception e )
				{
					m_Logger.Error(e);
				}
			}
		}
			
		/// <summary>
		/// Unsubscribing means each form asks to close only once. A processed summary re-adds its
		/// notices, marked shown so no sound or blink repeats. m_GroupClosing forces them into the
		/// queue, where they follow the Close and Slide. Forms chosen by NeedToCloseBeforeShowMore
		/// join the batch. The first request starts a 700 ms timer, and later ones join the same
		/// batch.
		/// </summary>
		private void
		onFormWantsToClose( object sender, NotificationForm.CloseEventArgs e )
		{
			NotificationForm form = (NotificationForm)sender;
			form.WantsToClose -= this.onFormWantsToClose;
			lock( m_ClosingForms )
			{
				if( form.Notification is MoreNotificationsNotification && e.Result == NotificationForm.FormResult.Processed )
				{
					MoreNotificationsNotification moreNotification = (MoreNotificationsNotification)form.Notification;
					moreNotification.Notifications.ForEach(n => n.IsShown = true);
					m_GroupClosing = true;
					AddNotifications(moreNotification.Notifications);
					m_GroupClosing = false;
					List<NotificationForm> forms2Close = m_OpenedForms.FindAll(delegate( NotificationForm f )
					{
						return moreNotification.NeedToCloseBeforeShowMore(f.Notification);
					});
					if( forms2Close.Count > 0 )
					{
						forms2Close.ForEach(f => f.PrepareToClose());
						m_ClosingForms.AddRange(forms2Close);
					}
				}
				m_ClosingForms.Add(form);
			}
			if( m_CloseFormTimer == null )
			{
				m_CloseFormTimer = new Timer(this.onCloseFormTimer);
				m_CloseFormTimer.Change(cCloseTimeout, cCloseTimeout);
			}
		}
				
		/// <summary>
		/// WAV files go to SoundPlayer and MP3 files go through MCI on the UI thread. Any other
		/// extension is only logged as a warning.
		/// </summary>
		private void
		playSound( string soundFilePath )
		{
			try
			{
				if( !String.IsNullOrWhiteSpace(soundFilePath) )
				{
					String fileExtension = Path.GetExtension(soundFilePath).ToLower();
					if( fileExtension == ".wav" )
					{
						using( SoundPlayer soundPlayer = new SoundPlayer(soundFilePath) )
						{
							soundPlayer.Play();
						}
					}
					else if( fileExtension == ".mp3" )
					{
						Task.Factory.StartNew(() =>
						{
							m_MainForm.InvokeIfRequired((Form f) =>
							{
								try
								{
									// Each play gets a new MCI alias, and the previous play's device
									// is closed first, so no device stays open past the next sound.
									if( m_Mp3AliasNo > 0 )
									{
										Win32Utils.MciSendString("close MediaFile" + (m_Mp3AliasNo - 1), null, 0, IntPtr.Zero);
									}
									String alias = "MediaFile" + (m_Mp3AliasNo++);
									int status = Win32Utils.MciSendString("open \"" + soundFilePath + "\" type mpegvideo" +
	                                          " alias " + alias, null, 0, IntPtr.Zero);
									if( status != 0 )
									{
										m_Logger.Error("mciSendString open failed. Error " + status);
									}
									else
									{
										status = Win32Utils.MciSendString("play " + alias, null, 0, IntPtr.Zero);
										if( status != 0 )
										{
											m_Logger.Error("mciSendString play failed. Error " + status);
										}
									}
								}
								catch( Exception me )
								{
									m_Logger.Error("mp3 error", me);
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
			catch( Exception e )
			{
				m_Logger.Error("playSound(" + soundFilePath + ") failed.", e);
			}
		}

		/// <summary>
		/// Raising the event with null args lets subscribers fill the menu just before it shows.
		/// </summary>
		private void
		onContextMenuPopup( object sender, EventArgs e )
		{
			ContextMenuPopup(this, null);
		}

		/// <summary>
		/// A left click closes every pop-up at once, with no transition. It then gathers the
		/// unprocessed notices, expanding summaries into their unprocessed members, and opens the
		/// list form with the context, that list and the cursor position. A click while the list is
		/// open only brings it forward.
		/// </summary>
		private void
		onIconClicked( object sender, MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Left )
			{
				if( m_NotificationsListForm == null )
				{
					if( m_OpenedForms.Count > 0 )
					{
						m_OpenedForms.ForEach(f => 
						{ 
							f.PrepareToClose();
							f.Enabled = true;
							f.Close();
						});
						m_OpenedForms.Clear();
					}
					List<Notification> notifications = new List<Notification>();
					lock( m_Notifications )
					{
						foreach( Notification notification in m_Notifications )
						{
							if( !notification.IsProcessed )
							{
								if( notification is MoreNotificationsNotification )
								{
									notifications.AddRange((notification as MoreNotificationsNotification).Notifications.FindAll(n => !n.IsProcessed));
								}
								else
								{
									notifications.Add(notification);
								}
							}
						}
					}
					if( notifications.Count > 0 && m_NotificationsListFormType != null )
					{
						m_NotificationsListForm = (Form)Activator.CreateInstance(m_NotificationsListFormType, 
							new object[]{m_Context, notifications, Cursor.Position});
						m_NotificationsListForm.FormClosed += this.onNotificationsListFormClosed;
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
		/// Processed notices are dropped once the list closes, and blinking is recomputed from what
		/// remains.
		/// </summary>
		private void
		onNotificationsListFormClosed( object sender, FormClosedEventArgs e )
		{
			try
			{
				m_Logger.Info("onNotificationsListFormClosed");
				m_NotificationsListForm = null;
				lock( m_Notifications )
				{
					m_Notifications.RemoveAll(n => n.IsProcessed);
				}
				setupIconBlinking();
			}
			catch( Exception ex )
			{
				m_Logger.Error("onNotificationsListFormClosed() failed", ex);
			}
		}



		/// <summary>
		/// Icons are cached by resource name, loaded from the main form's resources and resized to
		/// 16x16.
		/// </summary>
		private Icon
		getIcon( String name )
		{
			if( m_Icons.ContainsKey(name) )
			{
				return m_Icons[name];
			}
			else
			{
				ComponentResourceManager resources = new ComponentResourceManager(m_MainForm.GetType());
				Icon result = (Icon)resources.GetObject(name);
				m_Icons.Add(name, new Icon(result, 16, 16));
				return m_Icons[name];
			}
		}

		/// <summary>
		/// The candidate is the highest-priority notice with an icon; a stable sort lets the
		/// earliest one win ties. A candidate replaces the current one only when nothing is
		/// blinking or it ranks strictly higher. When no notice has an icon, blinking stops.
		/// </summary>
		private void
		setupIconBlinking()
		{
			try
			{
				Notification notification = m_Notifications.OrderByDescending(n => n.PriorityLevel).FirstOrDefault(n => !String.IsNullOrWhiteSpace(n.IconName));
				if( notification != null )
				{
					if( notification != m_BlinkingNotification )
					{
						if( m_BlinkingNotification == null || m_BlinkingNotification.PriorityLevel < notification.PriorityLevel )
						{
							startIconBlinking(notification);
						}
					}
				}
				else
				{
					stopIconBlinking();
				}
			}
			catch( Exception e )
			{
				m_Logger.Error("setupIconBlinking() failed", e);
			}
		}
			
		/// <summary>
		/// Only the first call creates the timer; later calls just swap the icon it alternates
		/// with.
		/// </summary>
		private void
		startIconBlinking( Notification notification )
		{
			m_BlinkIcon = getIcon(notification.IconName);
			m_BlinkingNotification = notification;
			if( m_BlinkTimer == null )
			{
				m_BlinkTimer = new Timer(new TimerCallback(onBlinkTimer));
				m_BlinkTimer.Change(0, cBlinkingPeriod);
				m_BlinkFlag = false;
			}
		}

		private void
		stopIconBlinking()
		{
			m_Logger.Info("stopIconBlinking()");
			if( m_BlinkTimer != null )
			{
				m_BlinkTimer.Change(Timeout.Infinite, Timeout.Infinite);
				m_BlinkTimer.Dispose();
				m_BlinkTimer = null;
			}
			m_BlinkingNotification = null;
			m_NotifyIcon.Icon = m_MainIcon;
			m_BlinkIcon = null;
		}
			
		/// <summary>
		/// Starting with the flag false makes the first tick show the notice icon, and later ticks
		/// alternate every 300 ms.
		/// </summary>
		private void
		onBlinkTimer( Object state )
		{
			m_NotifyIcon.Icon = m_BlinkFlag ? m_MainIcon : m_BlinkIcon;
			m_BlinkFlag = !m_BlinkFlag;
		}

		/// <summary>
		/// cBlinkingPeriod and cCloseTimeout are passed to System.Threading.Timer, so they are
		/// milliseconds.
		/// </summary>
		private const int cNotificationsGap = 4;
		private const int cBlinkingPeriod = 300;
		private const int cFadeTransitionTime = 700;
		private const int cSlideTransitionTime = 700;
		private const int cCloseTimeout = 700;
		private AppContext m_Context = null;
		private Form m_MainForm = null;
		private Icon m_MainIcon = null;
		private NotifyIcon m_NotifyIcon = null;
		private Dictionary<String, Icon> m_Icons = new Dictionary<String, Icon>();
		private List<Notification> m_Notifications = new List<Notification>();
		private int m_ScreenBottom = 0;
		private List<NotificationForm> m_OpenedForms = new List<NotificationForm>();
		private Transition m_Transition = null;
		private List<NotificationForm> m_ProcessingForms = new List<NotificationForm>();
		private List<NotificationForm> m_ClosingForms = new List<NotificationForm>();
		private Timer m_CloseFormTimer = null;
		private bool m_GroupClosing = false;
		private Type m_NotificationsListFormType = null;
		private Form m_NotificationsListForm = null;
		private Notification m_BlinkingNotification = null;
		private Timer m_BlinkTimer = null;
		private Icon m_BlinkIcon = null;
		private bool m_BlinkFlag = false;
		/// <summary>
		/// Also serves as the lock for pop-up state. SortedSet ignores an Add that compares equal
		/// to an entry already present.
		/// </summary>
		private SortedSet<PopUpOperation> m_PopUpQueue = new SortedSet<PopUpOperation>();
		private ILog m_Logger = LogManager.GetLogger(typeof(EventNotifier));
		private int m_Mp3AliasNo = 0;

		/// <summary>
		/// Entries rank by operation type, then by the priority of their first notice, then by that
		/// notice's Id. Because of that, an entry's first notice must not change while it is in the
		/// set.
		/// </summary>
		class PopUpOperation: IComparable<PopUpOperation>
		{
			public enum Type
			{
				Open = 0,
				Slide,
				Close
			}

			public
			PopUpOperation( Type type, List<Notification> notifications )
			{
				m_Type = type;
				m_Notifications = notifications;
			}

			/// <summary>
			/// Example: two Open entries of priority 2 whose first notices have Ids 7 and 9 compare
			/// as -1, so Max picks the one with Id 9.
			/// </summary>
			public int
			CompareTo( PopUpOperation obj )
			{
				if( obj.m_Type != m_Type )
				{
					return m_Type < obj.m_Type ? -1 : 1;
				}
				else
					if( obj.m_Notifications[0].PriorityLevel != m_Notifications[0].PriorityLevel )
					{
						return m_Notifications[0].PriorityLevel.CompareTo(obj.m_Notifications[0].PriorityLevel);
					}
					else
						return m_Notifications[0].Id.CompareTo(obj.m_Notifications[0].Id);
			}

			public Type m_Type;
			public List<Notification> m_Notifications;
		}
	}
}
