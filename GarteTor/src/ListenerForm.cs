using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Commons;

namespace GarteTor
{
    public partial class ListenerForm : Form
    {
        private List<ApiListener> m_Listeners = new List<ApiListener>();
        private List<ApiListenerEventProcessor> m_Processors = new List<ApiListenerEventProcessor>();
        private EventNotifier m_Notifier = null;

        private ListenerContext m_Context = null;
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(ListenerForm));

        private bool m_OpenSettingsOnStart = false;

        public ListenerForm(bool openSettings)
        {
            m_OpenSettingsOnStart = openSettings;
            // The context comes first because logging, the notifier and every processor need it.
            m_Context = new ListenerContext(this);
            Logger.Init(m_Context);
            m_Context.StartRemoteService();
            InitializeComponent();
            // This must follow InitializeComponent, which creates m_NotifyIcon.
            m_Notifier = new EventNotifier(m_Context, this, m_NotifyIcon);
            m_Notifier.ContextMenuPopup += onContextMenuPopup;

            // Processors are registered before any listener is created, so the first Accepted
            // event already finds its processor.
            m_Processors.Add(new SoftwareUpdateEventProcessor(m_Context, typeof(SoftwareUpdatesListener), m_Notifier));
            m_Processors.Add(new SmsEventProcessor(m_Context, typeof(SmsListener), m_Notifier));
            m_Processors.Add(new PhoneCallEventProcessor(m_Context, typeof(PhoneCallsListener), m_Notifier));

            m_Context.SetErrorEventProcessor(new ErrorEventProcessor(m_Context, m_Notifier));

            m_Logger.Info("Thread id " + System.Threading.Thread.CurrentThread.ManagedThreadId);

            if (m_OpenSettingsOnStart)
            {
                m_Context.GetFormsUIProvider().OpenSettingsForm(null, false);
            }

            updateListener<SmsListener>();
            updateListener<SoftwareUpdatesListener>();
            updateListener<PhoneCallsListener>();
        }

        public NotifyIcon NotifyIcon { get { return m_NotifyIcon; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // The extra window style is applied only at run time, where no IDesignerHost
                // service exists.
                if (this.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) == null)
                {
                    createParams.ExStyle |= 0x80;
                }
                return createParams;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Stops the remote service started in the constructor.
            m_Context.StopRemoteService();
        }

        private T getListener<T>() where T: ApiListener
        {
            // Matches the exact type, not subclasses. Returns null if updateListener never created
            // that type.
            return (T)m_Listeners.Find((ApiListener l) => (l.GetType() == typeof(T)));
        }

        private void updateListener<T>() where T : ApiListener
        {
            // Keeps one listener per type. A second call only reconfigures the existing one.
            ApiListener listener = m_Listeners.Find((ApiListener l) => (l.GetType() == typeof(T)));
            if (listener == null)
            {
                // The listener type must have a public constructor that takes the ListenerContext.
                listener = (T)Activator.CreateInstance(typeof(T), m_Context);
                listener.Accepted += onListenerAccepted;
                m_Listeners.Add(listener);
            }
            listener.UpdateConfiguration();
        }


        private void onListenerAccepted(object sender, ApiListener.ListenerEventArgs e)
        {
            try
            {
                // The processor is picked by the exact runtime type of the sender.
                ApiListenerEventProcessor processor = m_Processors.Find((proc) => proc.ListenerType == ((ApiListener)sender).GetType());
                if (processor != null)
                {
                    processor.Process(e);
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and not passed back into the raising listener.
                m_Logger.Error("onListenerAccepted failed.", ex);
            }
        }


        private void onFormVisibleChanged(object sender, EventArgs e)
        {
            // The form only hosts the tray icon, so any attempt to show it is undone.
            if (this.Visible)
            {
                this.Visible = false;
            }
        }

        private void onContextMenuPopup(object sender, EventArgs e)
        {
            ContextMenu menu = m_Notifier.ContextMenu;
            if (menu != null)
            {
                // The menu is rebuilt on every popup so the Updates item shows Install or Check
                // according to the current notifications.
                menu.MenuItems.Clear();
                MenuItem menuItem = null;

                menuItem = new MenuItem("Make Call / Send SMS", onMenuItemClick);
                // Tags are matched by onMenuItemClick and must match its case labels.
                menuItem.Tag = "CallSms";
                menu.MenuItems.Add(menuItem);

                menuItem = new MenuItem("Settings", onMenuItemClick);
                menuItem.Tag = "Settings";
                menu.MenuItems.Add(menuItem);

                if (m_Notifier.FindNotification((n) => (n is SoftwareUpdateNotification)) != null)
                {
                    menuItem = new MenuItem("Install Updates", onMenuItemClick);
                }
                else
                {
                    menuItem = new MenuItem("Check For Updates", onMenuItemClick);
                }
                menuItem.Tag = "Updates";
                menu.MenuItems.Add(menuItem);

                menuItem = new MenuItem("About", onMenuItemClick);
                menuItem.Tag = "About";
                menu.MenuItems.Add(menuItem);


                menu.MenuItems.Add("-");
                menuItem = new MenuItem("Exit", onMenuItemClick);
                menuItem.Tag = "Exit";
                menu.MenuItems.Add(menuItem);
            }
        }

        private void onFormResize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                m_NotifyIcon.Visible = true;
                this.Hide();
            }
            else if (FormWindowState.Normal == this.WindowState)
            {
                m_NotifyIcon.Visible = false;
            }
        }

        private void onMenuItemClick(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            switch((String)item.Tag)
            {
                case "CallSms":
                    makeCallOrSendSms();
                    break;
                case "ShowHistory":
                    showSMSHistory();
                    break;
                case "Settings":
                    editSettings();
                    break;
                case "Updates":
                    processSoftwareUpdates();
                    break;
                case "About":
                    showAbout();
                    break;
                case "Exit":
                    Close();
                    break;
                case "TryIcon":
                    tryMainIcon();
                    break;
            }
        }

        private void tryMainIcon()
        {
            using (var openFileDlg = new OpenFileDialog())
            {
                openFileDlg.Filter = "Icon Files|*.ico";
                openFileDlg.Title = "Select an Icon File";
                openFileDlg.AutoUpgradeEnabled = false;

                if (openFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        m_Notifier.ChangeMainIcon(new Icon(openFileDlg.FileName));
                    }
                    catch
                    {
                        MessageBox.Show("Invalid icon file. Pleas, try another one.");
                    }
                }
            }
        }

        private void showAbout()
        {
            (m_Context.GetFormsUIProvider() as FormsProvider).OpenAboutForm();
        }

        private void makeCallOrSendSms()
        {
            m_Context.GetFormsUIProvider().OpenCallSmsForm(null, -1, false);
        }

        private void editSettings()
        {
            if (m_Context.GetFormsUIProvider().OpenSettingsForm(null, false))
            {
                // Listeners are reconfigured only when the settings form reports a change.
                m_Listeners.ForEach((ApiListener listener) => listener.UpdateConfiguration());
            }
        }

        private void showSMSHistory()
        {
        }

        private void processSoftwareUpdates()
        {
            // An update that is already pending is installed straight away. Otherwise the check
            // runs on a background task so the UI thread is not blocked.
            SoftwareUpdateNotification notif = (m_Notifier.FindNotification((n) => (n is SoftwareUpdateNotification)) as SoftwareUpdateNotification);
            if (notif != null)
            {
                installSoftwareUpdates(notif.UpdateInfo);
            }
            else
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        SoftwareUpdateInfo updatesInfo = getListener<SoftwareUpdatesListener>().CheckForUpdates();
                        if (updatesInfo != null)
                        {
                            installSoftwareUpdates(updatesInfo);
                        }
                        else
                        {
                            MessageBox.Show("There are no updates available.", "Dorvilor: Software Updates");
                        }
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Error("Check for updates failed.", ex);
                    }
                }, System.Threading.Tasks.TaskCreationOptions.LongRunning);

            }
        }

        private void installSoftwareUpdates(SoftwareUpdateInfo updatesInfo)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Each install uses its own processor, separate from the one the listener checks
                // with.
                SoftwareUpdateProcessor processor = new SoftwareUpdateProcessor(m_Context);
                processor.InstallUpdates(updatesInfo);
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }
    }
}
