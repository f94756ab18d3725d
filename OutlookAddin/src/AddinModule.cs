/*
 * Runs an Outlook add-in built on Add-in Express. The constructor creates the shared context and
 * logging, and the generated setup builds the command bars, the context menu and the ribbon
 * buttons, then wires their handlers. On startup a background task registers an IPC remoting
 * channel and publishes an OutlookFormsService as "OutlookFormsUIProvider". That task also starts
 * the notifications executable when no process with that name is running, and it hands the
 * service, or null on failure, to the context. Button and menu clicks are routed by tag to
 * handlers that convert the first selected Outlook contact and run call or form work on
 * long-running tasks. On quit, the service is withdrawn and the channel is unregistered.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;
using System.Windows.Forms;
using Commons;
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddin
{
	/// <summary>
	/// The fixed GUID and ProgId identify the add-in to COM, and AddinRegister and AddinUnregister
	/// pass the type to the Add-in Express registration routines.
	/// </summary>
	[GuidAttribute("528E3E32-0A9B-4B16-B8C8-7440BB9E1409"), ProgId("OutlookAddin.AddinModule")]
	public class AddinModule : AddinExpress.MSO.ADXAddinModule
	{
		/// <summary>
		/// Created with this module and shared with the logger, the forms service, the MAPI helper
		/// and the call processor.
		/// </summary>
		private AddInContext m_Context = null;
		/// <summary>
		/// Set by the startup task and read by the SMS and form handlers from other threads. It is
		/// null until that task succeeds, after that task fails, and after quit.
		/// </summary>
		private OutlookFormsService m_FormsProvider = null;
		/// <summary>
		/// Kept so onAddInQuit can unregister the same channel that startup registered.
		/// </summary>
		private IpcServerChannel m_IpcChannel = null;
		private log4net.ILog m_Logger = null;

		private AddinExpress.MSO.ADXOlExplorerCommandBar m_MainCommandBar = null;
		private AddinExpress.MSO.ADXCommandBarButton m_CommandBarConnectButton;
		private ImageList m_CommandBarIcons;

		/// <summary>
		/// The context must exist before Logger.Init, and both happen before InitializeComponent,
		/// so handlers wired there can log from their first call.
		/// </summary>
		public AddinModule()
		{
			m_Context = new AddInContext(this);

			Commons.Logger.Init(m_Context);
			m_Logger = log4net.LogManager.GetLogger(typeof(AddinModule));

			System.Windows.Forms.Application.EnableVisualStyles();

			InitializeComponent();
		}

		#region COM Registration
		[ComRegisterFunction]
		public static void AddinRegister(System.Type t)
		{
			AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
		}

		[ComUnregisterFunction]
		public static void AddinUnregister(System.Type t)
		{
			AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
		}
		#endregion

		#region Add-In Express automatic code

		// Required by Add-in Express - do not modify
		// the methods within this region

		public override System.ComponentModel.IContainer GetContainer()
		{
			// The container is created on first request, so it works whether InitializeComponent
			// has run or not.
			if (components == null)
				components = new System.ComponentModel.Container();
			return components;
		}

		public override void UninstallControls()
		{
			base.UninstallControls();
		}

		/// <summary>
		/// Yields null when the current Add-in Express instance is not an AddinModule.
		/// </summary>
		public static AddinModule CurrentInstance
		{
			get
			{
				return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule;
			}
		}

		public _Application OutlookApp
		{
			get
			{
				return HostApplication as _Application;
			}
		}

		private AddinExpress.MSO.ADXRibbonTab m_ContactRibbon;
		private AddinExpress.MSO.ADXRibbonGroup m_ContactRibbonGroup;
		private AddinExpress.MSO.ADXRibbonButton m_MakeCallRibbonButton;
		private AddinExpress.MSO.ADXCommandBarPopup m_DorvilorSubmenu;
		private AddinExpress.MSO.ADXCommandBarPopup m_MakeCallSubmenu;
		private AddinExpress.MSO.ADXCommandBarPopup m_SendSmsSubmenu;
		private AddinExpress.MSO.ADXOlInspectorCommandBar m_ContactCommandBar;
		private AddinExpress.MSO.ADXCommandBarButton m_ContactCommandBarButton;
		private ImageList m_RibbonIcons;
		private AddinExpress.MSO.ADXRibbonTab m_MainRibbon;
		private AddinExpress.MSO.ADXRibbonGroup m_MainRibbonGroup;
		private AddinExpress.MSO.ADXRibbonButton m_MainRibbonButton;
		private AddinExpress.MSO.ADXRibbonTab m_ContactsRibbon;
		private AddinExpress.MSO.ADXRibbonGroup m_ContactsRibbonGroup;
		private AddinExpress.MSO.ADXRibbonButton m_ContactsRibbonButton;
		private AddinExpress.MSO.ADXOutlookAppEvents m_OutlookEvents;
		private AddinExpress.MSO.ADXContextMenu m_ContactContextMenu;
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
			this.m_MainCommandBar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
			this.m_CommandBarConnectButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
			this.m_CommandBarIcons = new System.Windows.Forms.ImageList(this.components);
			this.m_ContactContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
			this.m_DorvilorSubmenu = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
			this.m_MakeCallSubmenu = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
			this.m_SendSmsSubmenu = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
			this.m_OutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
			this.m_ContactRibbon = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.m_ContactRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.m_MakeCallRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.m_RibbonIcons = new System.Windows.Forms.ImageList(this.components);
			this.m_ContactCommandBar = new AddinExpress.MSO.ADXOlInspectorCommandBar(this.components);
			this.m_ContactCommandBarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
			this.m_MainRibbon = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.m_MainRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.m_MainRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.m_ContactsRibbon = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.m_ContactsRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.m_ContactsRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
			// 
			// m_MainCommandBar
			// 
			this.m_MainCommandBar.CommandBarName = "Dorvilor";
			this.m_MainCommandBar.CommandBarTag = "f41130dd-08ff-4a22-ac7a-cd115452ce04";
			this.m_MainCommandBar.Controls.Add(this.m_CommandBarConnectButton);
			this.m_MainCommandBar.ItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeAllItems;
			this.m_MainCommandBar.Temporary = true;
			this.m_MainCommandBar.UpdateCounter = 32;
			// 
			// m_CommandBarConnectButton
			// 
			this.m_CommandBarConnectButton.Caption = "Call | Text";
			this.m_CommandBarConnectButton.ControlTag = "f769f9bc-2aaf-4f8e-a97a-4328c046a891";
			this.m_CommandBarConnectButton.Image = 0;
			this.m_CommandBarConnectButton.ImageList = this.m_CommandBarIcons;
			this.m_CommandBarConnectButton.ImageTransparentColor = System.Drawing.Color.White;
			this.m_CommandBarConnectButton.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeMailItem;
			this.m_CommandBarConnectButton.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
			this.m_CommandBarConnectButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
			this.m_CommandBarConnectButton.Tag = "MakeCallOrSendSMS";
			this.m_CommandBarConnectButton.Temporary = true;
			this.m_CommandBarConnectButton.UpdateCounter = 37;
			this.m_CommandBarConnectButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.onCommandBarButtonClick);
			// 
			// m_CommandBarIcons
			// 
			this.m_CommandBarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_CommandBarIcons.ImageStream")));
			this.m_CommandBarIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.m_CommandBarIcons.Images.SetKeyName(0, "DorvilorIcon.bmp");
			// 
			// m_ContactContextMenu
			// 
			this.m_ContactContextMenu.CommandBarName = "Context Menu";
			this.m_ContactContextMenu.CommandBarTag = "d56b8662-49cb-4946-8071-c26bcd8b0b8b";
			this.m_ContactContextMenu.Controls.Add(this.m_DorvilorSubmenu);
			this.m_ContactContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
			this.m_ContactContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
			this.m_ContactContextMenu.Temporary = true;
			this.m_ContactContextMenu.UpdateCounter = 17;
			// 
			// m_DorvilorSubmenu
			// 
			this.m_DorvilorSubmenu.BeginGroup = true;
			this.m_DorvilorSubmenu.Caption = "Dorvilor";
			this.m_DorvilorSubmenu.Controls.Add(this.m_MakeCallSubmenu);
			this.m_DorvilorSubmenu.Controls.Add(this.m_SendSmsSubmenu);
			this.m_DorvilorSubmenu.ControlTag = "ecd2e209-15db-4d58-9a52-60e29041e3cb";
			this.m_DorvilorSubmenu.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeMailItem;
			this.m_DorvilorSubmenu.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
			this.m_DorvilorSubmenu.Temporary = true;
			this.m_DorvilorSubmenu.UpdateCounter = 5;
			// 
			// m_MakeCallSubmenu
			// 
			this.m_MakeCallSubmenu.Caption = "Call";
			this.m_MakeCallSubmenu.ControlTag = "43893787-7b00-4fdc-bec6-030b6a9f33b9";
			this.m_MakeCallSubmenu.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeMailItem;
			this.m_MakeCallSubmenu.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
			this.m_MakeCallSubmenu.Temporary = true;
			this.m_MakeCallSubmenu.UpdateCounter = 5;
			// 
			// m_SendSmsSubmenu
			// 
			this.m_SendSmsSubmenu.Caption = "Send SMS";
			this.m_SendSmsSubmenu.ControlTag = "8c9cb72e-50b3-4ec0-95fe-2e2625836511";
			this.m_SendSmsSubmenu.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeMailItem;
			this.m_SendSmsSubmenu.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
			this.m_SendSmsSubmenu.Temporary = true;
			this.m_SendSmsSubmenu.UpdateCounter = 4;
			// 
			// m_OutlookEvents
			// 
			this.m_OutlookEvents.Startup += new System.EventHandler(this.onAddInStartup);
			this.m_OutlookEvents.Quit += new System.EventHandler(this.onAddInQuit);
			this.m_OutlookEvents.ItemContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.onItemContextMenuDisplay);
			// 
			// m_ContactRibbon
			// 
			this.m_ContactRibbon.Caption = "ContactRibbon";
			this.m_ContactRibbon.Controls.Add(this.m_ContactRibbonGroup);
			this.m_ContactRibbon.Id = "adxRibbonTab_24f20d2acf3546138ec457bedfe5be7e";
			this.m_ContactRibbon.IdMso = "TabContact";
			this.m_ContactRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			// 
			// m_ContactRibbonGroup
			// 
			this.m_ContactRibbonGroup.Caption = "Dorvilor";
			this.m_ContactRibbonGroup.Controls.Add(this.m_MakeCallRibbonButton);
			this.m_ContactRibbonGroup.Id = "adxRibbonGroup_cd91dfb08ada4595b427a3c1d94ca5aa";
			this.m_ContactRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.m_ContactRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			// 
			// m_MakeCallRibbonButton
			// 
			this.m_MakeCallRibbonButton.Caption = "Call Text";
			this.m_MakeCallRibbonButton.Id = "adxRibbonButton_19f412cd9d974964b07f827357a61888";
			this.m_MakeCallRibbonButton.Image = 1;
			this.m_MakeCallRibbonButton.ImageList = this.m_RibbonIcons;
			this.m_MakeCallRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.m_MakeCallRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			this.m_MakeCallRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
			this.m_MakeCallRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.onRibbonButtonClick);
			// 
			// m_RibbonIcons
			// 
			this.m_RibbonIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_RibbonIcons.ImageStream")));
			this.m_RibbonIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.m_RibbonIcons.Images.SetKeyName(0, "DorvilorIcon1.png");
			this.m_RibbonIcons.Images.SetKeyName(1, "logo32x32.png");
			// 
			// m_ContactCommandBar
			// 
			this.m_ContactCommandBar.CommandBarName = "Dorvilor";
			this.m_ContactCommandBar.CommandBarTag = "1efc9bd4-2475-4283-b91a-b08354391b9e";
			this.m_ContactCommandBar.Controls.Add(this.m_ContactCommandBarButton);
			this.m_ContactCommandBar.ItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
			this.m_ContactCommandBar.Temporary = true;
			this.m_ContactCommandBar.UpdateCounter = 17;
			// 
			// m_ContactCommandBarButton
			// 
			this.m_ContactCommandBarButton.Caption = "Call | Text";
			this.m_ContactCommandBarButton.ControlTag = "f36d2fd9-9018-4f8e-830f-41685c5f7731";
			this.m_ContactCommandBarButton.Image = 0;
			this.m_ContactCommandBarButton.ImageList = this.m_CommandBarIcons;
			this.m_ContactCommandBarButton.ImageTransparentColor = System.Drawing.Color.White;
			this.m_ContactCommandBarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
			this.m_ContactCommandBarButton.Tag = "MakeCallOrSendSMS";
			this.m_ContactCommandBarButton.Temporary = true;
			this.m_ContactCommandBarButton.UpdateCounter = 15;
			this.m_ContactCommandBarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.onCommandBarButtonClick);
			// 
			// m_MainRibbon
			// 
			this.m_MainRibbon.Caption = "Dorvilor Outlook Plug-in";
			this.m_MainRibbon.Controls.Add(this.m_MainRibbonGroup);
			this.m_MainRibbon.Id = "adxRibbonTab_60e7b29498d6422f84339e1db63d02a7";
			this.m_MainRibbon.IdMso = "TabMail";
			this.m_MainRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			// 
			// m_MainRibbonGroup
			// 
			this.m_MainRibbonGroup.Caption = "Dorvilor";
			this.m_MainRibbonGroup.Controls.Add(this.m_MainRibbonButton);
			this.m_MainRibbonGroup.Id = "adxRibbonGroup_55a213295b754587a3cbb42009acae02";
			this.m_MainRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.m_MainRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			// 
			// m_MainRibbonButton
			// 
			this.m_MainRibbonButton.Caption = "Call Text";
			this.m_MainRibbonButton.Id = "adxRibbonButton_88e758dde8084dae913e72851489ae90";
			this.m_MainRibbonButton.Image = 1;
			this.m_MainRibbonButton.ImageList = this.m_RibbonIcons;
			this.m_MainRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.m_MainRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			this.m_MainRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
			this.m_MainRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.onRibbonButtonClick);
			// 
			// m_ContactsRibbon
			// 
			this.m_ContactsRibbon.Caption = "Dorvilor Outlook Plug-in";
			this.m_ContactsRibbon.Controls.Add(this.m_ContactsRibbonGroup);
			this.m_ContactsRibbon.Id = "adxRibbonTab_eed3f3d8e46446479da820a155833b9f";
			this.m_ContactsRibbon.IdMso = "TabContacts";
			this.m_ContactsRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			// 
			// m_ContactsRibbonGroup
			// 
			this.m_ContactsRibbonGroup.Caption = "Dorvilor";
			this.m_ContactsRibbonGroup.Controls.Add(this.m_ContactsRibbonButton);
			this.m_ContactsRibbonGroup.Id = "adxRibbonGroup_46a25f7055044202b0f0383e45df6922";
			this.m_ContactsRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.m_ContactsRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			// 
			// m_ContactsRibbonButton
			// 
			this.m_ContactsRibbonButton.Caption = "Call Text";
			this.m_ContactsRibbonButton.Id = "adxRibbonButton_a6938e83caf840f3bb42de8b2057cd0e";
			this.m_ContactsRibbonButton.Image = 1;
			this.m_ContactsRibbonButton.ImageList = this.m_RibbonIcons;
			this.m_ContactsRibbonButton.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.m_ContactsRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer | AddinExpress.MSO.ADXRibbons.msrOutlookContact;
			this.m_ContactsRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
			this.m_ContactsRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.onRibbonButtonClick);
			// 
			// AddinModule
			// 
			this.AddinName = "Dorvilor.Outlook";
			this.RegisterForAllUsers = true;
			this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
			this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.onAddinInitialize);

		}

		#endregion

		public Commons.AppContext GetContext()
		{
			return m_Context;
		}

		#region Events

		/// <summary>
		/// On Outlook major version 13 or later, the explorer and inspector command bars are kept
		/// off the ribbon, leaving only the ribbon tabs built in InitializeComponent.
		/// onAddInStartup applies the same check again.
		/// </summary>
		private void onAddinInitialize(object sender, EventArgs e)
		{
			// HACK: don't use outlook ribbon since it will be replaced with custom ribbon
			if (HostType == AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook && HostMajorVersion >= 13 && m_MainCommandBar != null)
			{
				m_MainCommandBar.UseForRibbon = false;
				m_ContactCommandBar.UseForRibbon = false;
			}
		}

		private string getProcessOwner(int processId)
		{
			string query = "Select * From Win32_Process Where ProcessID = " + processId;
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			using (ManagementObjectCollection processList = searcher.Get())
			{
				foreach (ManagementObject obj in processList)
				{
					using (obj)
					{
						string[] argList = new string[] { string.Empty, string.Empty };
						// InvokeMethod with an argument array copies the method's out parameters
						// back into that array, which is why argList is read afterwards.
						int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
						if (returnVal == 0)
						{
							// return DOMAIN\user
							return argList[1] + "\\" + argList[0];
						}
					}
				}
			}

			return "NO OWNER";
		}

		/// <summary>
		/// The remoting setup runs on a task, so this event returns before the channel exists. The
		/// outer catch only sees failures from starting the task or setting the command-bar flags;
		/// errors inside the task are logged there.
		/// </summary>
		private void onAddInStartup(object sender, EventArgs e)
		{
			try
			{
				Task.Factory.StartNew(() =>
					{
						try
						{
							// Register server channel
							IDictionary properties = new Hashtable();
							properties.Add("portName", "dorvilor:9091"); // explicit port name for session isolation
							properties.Add("exclusiveAddressUse", false);
							// Calls carry only plain serializable values, as the listener's channel
							// takes them.
							properties.Add("typeFilterLevel", TypeFilterLevel.Low);
							// The server formatter sink is given the same Low filter level as the
							// channel properties.
							BinaryServerFormatterSinkProvider binFormatter = new BinaryServerFormatterSinkProvider();
							binFormatter.TypeFilterLevel = TypeFilterLevel.Low;

							m_IpcChannel = new IpcServerChannel(properties, binFormatter);
							ChannelServices.RegisterChannel(m_IpcChannel, false);

							// Create service
							m_FormsProvider = new OutlookFormsService(m_Context);

							// REGISTER remoting service
							RemotingServices.Marshal(m_FormsProvider, "OutlookFormsUIProvider", typeof(Commons.IRemoteOutlookService));
							// From here the service can be reached by other processes through the
							// "dorvilor:9091" port under the name "OutlookFormsUIProvider".
							m_Logger.Info("Remote Forms UI Provider registered");

							// run remote control executable
							bool processFound = false;
							// The name match is a case-insensitive substring test, so any process
							// whose name contains the text counts. For example,
							// "DorvilorNotifications.vshost" would also match. The owner is looked
							// up for each match only for the log.
							Process[] processes = Process.GetProcesses();
							foreach (Process process in processes)
							{
								string processName;
								try
								{
									processName = process.ProcessName;
								}
								catch (InvalidOperationException)
								{
									// The process ended after the list was taken; its name is gone with it.
									continue;
								}
								if (processName.ToLower().Contains("dorvilornotifications"))
								{
									m_Logger.Info("Found process: " + processName + " pid=" + process.Id + " owner=" + getProcessOwner(process.Id));
									processFound = true;
								}
							}

							// The executable is started from the context's app folder with the
							// argument "run", and the task does not wait for it to exit.
							if (!processFound)
							{
								// try to run at folder where consumer is located
								m_Logger.Info("Try to run " + m_Context.GetAppFolder() + "\\DorvilorNotifications.exe");
								Process p = new Process();
								p.StartInfo = new ProcessStartInfo()
								{
									FileName = m_Context.GetAppFolder() + "\\DorvilorNotifications.exe",
									Arguments = "run", // argument to run notify icon
									CreateNoWindow = true,
									UseShellExecute = false,
									RedirectStandardError = true,
									RedirectStandardOutput = true,
								};
								p.Start();
							}
							else
							{
								m_Logger.Info("DorvilorNotifications.exe found running");
							}
						}
						catch (System.Exception ex)
						{
							// The provider is cleared so the finally block publishes null to the
							// context. The rethrow then leaves the task faulted.
							m_Logger.Error("Creation OutlookFormsService failed.", ex);
							m_FormsProvider = null;
							throw;
						}
						finally
						{
							// publish to context
							m_Context.SetFormsService(m_FormsProvider);
						}
					});

				// HACK: don't use outlook ribbon since it will be replaced with custom ribbon
				if (HostType == AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook && HostMajorVersion >= 13 && m_MainCommandBar != null)
				{
					m_MainCommandBar.UseForRibbon = false;
					m_ContactCommandBar.UseForRibbon = false;
				}
			}
			catch (System.Exception ex)
			{
				m_Logger.Error("onAddInStartup failed.", ex);
			}
		}

		/// <summary>
		/// The context is cleared first, then the service is disconnected and the channel
		/// unregistered, and each field is nulled so a repeated quit does nothing.
		/// </summary>
		private void onAddInQuit(object sender, EventArgs e)
		{
			try
			{
				m_Context.SetFormsService(null);

				if (m_FormsProvider != null)
				{
					RemotingServices.Disconnect(m_FormsProvider);
					m_FormsProvider = null;
				}

				if (m_IpcChannel != null)
				{
					ChannelServices.UnregisterChannel(m_IpcChannel);
					m_IpcChannel = null;
				}

				m_Logger.Info("Remote Forms UI Provider unregistered");
			}
			catch (System.Exception ex)
			{
				m_Logger.Error("onAddInQuit failed.", ex);
			}
		}

		/// <summary>
		/// Rebuilds the Call and Send SMS submenus each time the item context menu opens, adding
		/// one button per phone number of the first selected contact to each. For a contact with
		/// two phones, the tags are MakeCallTo_0, MakeCallTo_1, SendSmsTo_0 and SendSmsTo_1, and
		/// onCommandBarButtonClick parses the index back out of them. The parent submenu is shown
		/// only when the first selected item is a contact.
		/// </summary>
		private void onItemContextMenuDisplay(object sender, object commandBar, object target)
		{
			try
			{
				bool isContact = false;
				Explorer explorer = OutlookApp.ActiveExplorer();
				if (explorer != null)
				{
					// test selection exists
					Selection selection = explorer.Selection;

					// update selection
					if (selection.Count > 0)
					{
						// Outlook's Selection collection is 1-based, so index 1 is the first
						// selected item.
						object selectedItem = selection[1];
						if (selectedItem != null && selectedItem is ContactItem)
						{
							// Cleared before refilling, so numbers from a previously selected
							// contact do not stay in the menu.
							m_MakeCallSubmenu.Controls.Clear();
							m_SendSmsSubmenu.Controls.Clear();

							// Call and send SMS to outlook contact
							Contact contact = (m_Context.GetMapiHelper() as MapiHelper).CreateContactFromOutlookContact(selectedItem as ContactItem);
							if (contact.Phones != null)
							{
								for (int i = 0; i < contact.Phones.Count; i++)
								{
									var item = new AddinExpress.MSO.ADXCommandBarButton(this.components);
									item.Caption = contact.Phones[i].ToString();
									item.Temporary = true;
									item.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeMailItem;
									item.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
									item.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
									item.Tag = "MakeCallTo_" + i;
									item.Click += new AddinExpress.MSO.ADXClick_EventHandler(onCommandBarButtonClick);
									m_MakeCallSubmenu.Controls.Add(item);

									item = new AddinExpress.MSO.ADXCommandBarButton(this.components);
									item.Caption = contact.Phones[i].ToString();
									item.Temporary = true;
									item.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oliTypeMailItem;
									item.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oliTypeContactItem;
									item.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
									item.Tag = "SendSmsTo_" + i;
									item.Click += new AddinExpress.MSO.ADXClick_EventHandler(onCommandBarButtonClick);
									m_SendSmsSubmenu.Controls.Add(item);
								}
							}

							isContact = true;
						}

						// The item, the selection and the explorer are released here once the menu
						// is built, since this handler holds no other references to them.
						Marshal.ReleaseComObject(selectedItem);
					}

					Marshal.ReleaseComObject(selection);
					Marshal.ReleaseComObject(explorer);
				}

				m_DorvilorSubmenu.Visible = isContact;
			}
			catch (System.Exception ex)
			{
				m_Logger.Error("onItemContextMenuDisplay failed.", ex);
			}
		}

		/// <summary>
		/// Returns the first selected explorer item when it is of type T; the caller then owns that
		/// COM object and must release it, as the call and SMS helpers do. It returns null when
		/// there is no explorer, reading the selection fails, the selection is empty, the item is
		/// another type, or an exception occurs.
		/// </summary>
		private T getSelectedItem<T>() where T : class
		{
			try
			{
				T result = null;
				Explorer explorer = OutlookApp.ActiveExplorer();
				if (explorer != null)
				{
					// test selection exists
					Selection selection = null;
					try
					{
						selection = explorer.Selection;
					}
					catch
					{
						// Reading Selection can throw, for example when no folder view is active,
						// and that case is treated as having nothing selected.
						selection = null;
					}

					if (selection != null)
					{
						// get first selected item
						if (selection.Count > 0)
						{
							object selectedItem = selection[1];
							if (selectedItem != null)
							{
								if (selectedItem is T)
								{
									result = selectedItem as T;
								}
								else
								{
									Marshal.ReleaseComObject(selectedItem);
								}
							}
						}

						Marshal.ReleaseComObject(selection);
					}

					Marshal.ReleaseComObject(explorer);
				}

				return result;
			}
			catch (System.Exception ex)
			{
				m_Logger.Error("getSelectedItem failed.", ex);
				return null;
			}
		}

		/// <summary>
		/// The contact is converted on the calling thread before the finally block releases the COM
		/// object, so the task works only on the converted Contact. The phone index comes from the
		/// menu tag and selects both the label and the number to dial.
		/// </summary>
		private void makeContactCall(ContactItem outlookContact, int phoneIdx)
		{
			if (outlookContact != null)
			{
				try
				{
					Contact contact = (m_Context.GetMapiHelper() as MapiHelper).CreateContactFromOutlookContact(outlookContact);
					Task.Factory.StartNew(() =>
					{
						// The error mode labels any failure with the contact's name and number,
						// and it is disposed when the call returns or throws.
						using (ErrorProcessor.ErrorMode mode = m_Context.GetErrorProcessor().EnterMode(Commons.ErrorProcessor.EMode.Operation, "Call to '" + contact.Name + " " + contact.Phones[phoneIdx] + "'"))
						{
							new PhoneCallProcessor(m_Context).PlaceCall(contact, contact.Phones[phoneIdx].Number);
						}
					}, TaskCreationOptions.LongRunning);
				}
				catch (System.Exception ex)
				{
					m_Context.GetErrorProcessor().ProcessError(ex);
				}
				finally
				{
					Marshal.ReleaseComObject(outlookContact);
				}
			}

		}

		/// <summary>
		/// Like makeContactCall, this converts the contact before release, then opens the call/SMS
		/// form on a task for the chosen phone index. Errors from the task are handed to the error
		/// processor.
		/// </summary>
		private void sendContactSms(ContactItem outlookContact, int phoneIdx)
		{
			if (outlookContact != null)
			{
				try
				{
					Contact contact = (m_Context.GetMapiHelper() as MapiHelper).CreateContactFromOutlookContact(outlookContact);
					Task.Factory.StartNew(() =>
					{
						// Failures here, such as a forms service not yet started, reach the user.
						try { m_FormsProvider.GetFormsUIProvider().OpenCallSmsForm(contact, phoneIdx, true); }
						catch (System.Exception ex) { m_Context.GetErrorProcessor().ProcessError(ex); }
					}, TaskCreationOptions.LongRunning);
				}
				catch (System.Exception ex)
				{
					m_Context.GetErrorProcessor().ProcessError(ex);
				}
				finally
				{
					Marshal.ReleaseComObject(outlookContact);
				}
			}
		}

		/// <summary>
		/// Accepts a null contact, in which case the form opens with no contact and a phone index
		/// of -1. Only a non-null COM object is released.
		/// </summary>
		private void makeCallOrSendSms(ContactItem outlookContact)
		{
			try
			{
				Contact contact = null;
				if (outlookContact != null)
				{
					contact = (m_Context.GetMapiHelper() as MapiHelper).CreateContactFromOutlookContact(outlookContact);
				}

				Task.Factory.StartNew(() =>
				{
					try { m_FormsProvider.GetFormsUIProvider().OpenCallSmsForm(contact, -1, false); }
					catch (System.Exception ex) { m_Context.GetErrorProcessor().ProcessError(ex); }
				}, TaskCreationOptions.LongRunning);
			}
			catch (System.Exception ex)
			{
				m_Context.GetErrorProcessor().ProcessError(ex);
			}
			finally
			{
				if (outlookContact != null)
				{
					Marshal.ReleaseComObject(outlookContact);
				}
			}
		}

		/// <summary>
		/// Dispatches on the button's Tag. "MakeCallOrSendSMS" comes from the fixed command-bar
		/// buttons, and the prefixed tags come from the per-phone context menu buttons. For
		/// example, "SendSmsTo_1" parses to index 1; a suffix that does not parse is ignored.
		/// </summary>
		private void onCommandBarButtonClick(object sender)
		{
			try
			{
				AddinExpress.MSO.ADXCommandBarButton clicked = (AddinExpress.MSO.ADXCommandBarButton)sender;
				string tag = clicked.Tag;
				switch (tag)
				{
					case "MakeCallOrSendSMS":
						makeCallOrSendSms(getSelectedItem<ContactItem>());
						break;
					default:
						{
							if (tag.StartsWith("MakeCallTo_"))
							{
								int phoneIdx = 0;
								if (Int32.TryParse(tag.Substring("MakeCallTo_".Length), out phoneIdx))
								{
									makeContactCall(getSelectedItem<ContactItem>(), phoneIdx);
								}
							}
							else if (tag.StartsWith("SendSmsTo_"))
							{
								int phoneIdx = 0;
								if (Int32.TryParse(tag.Substring("SendSmsTo_".Length), out phoneIdx))
								{
									sendContactSms(getSelectedItem<ContactItem>(), phoneIdx);
								}
							}
							break;
						}
				}
			}
			catch (System.Exception ex)
			{
				m_Logger.Error("onCommandBarButtonClick failed.", ex);
			}
		}

		/// <summary>
		/// Only a ribbon button Tag of 0 has an action, which opens the call/SMS form for the
		/// selected contact, or with no contact when none is selected.
		/// </summary>
		private void onRibbonButtonClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
		{
			try
			{
				var button = (AddinExpress.MSO.ADXRibbonButton)sender;
				int tag = button.Tag;
				switch (tag)
				{
					case 0:
						makeCallOrSendSms(getSelectedItem<ContactItem>());
						break;
				}
			}
			catch (System.Exception ex)
			{
				m_Logger.Error("onRibbonButtonClick failed.", ex);
			}
		}

		#endregion
	}
}
