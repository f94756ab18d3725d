// Stand-in for Add-in Express (AddinExpress.MSO), the framework through which the mail client
// loads the add-in; no package registry serves it. It holds only the types and members that
// AddinModule uses, and lets a host play the mail client's part: ConnectToHost raises
// AddinInitialize, the Outlook events component raises Startup, Quit and ItemContextMenuDisplay,
// and buttons are clicked with PerformClick. Every component adds itself to the container it is
// created with, so a host finds them there.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public enum ADXOfficeHostApp { ohaOutlook }
    public enum ADXOlExplorerItemTypes { oliTypeAllItems, oliTypeMailItem }
    public enum ADXOlInspectorItemTypes { oliTypeContactItem }
    public enum ADXMsoButtonStyle { adxMsoButtonIconAndCaption }
    public enum ADXRibbonXControlSize { RibbonControlSizeLarge }
    [Flags]
    public enum ADXRibbons { msrOutlookExplorer = 1, msrOutlookContact = 2 }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXOlContextMenu_EventHandler(object sender, object commandBar, object target);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class ADXControlCollection : Collection<object>
    {
    }

    /// <summary>
    /// Base of every add-in component: it joins the container it is created with.
    /// </summary>
    public class ADXComponent : Component
    {
        public ADXComponent(IContainer container)
        {
            container.Add(this);
        }

        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }

        public event ADXEvents_EventHandler AddinInitialize;

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public object HostApplication { get; private set; }
        public ADXOfficeHostApp HostType { get; private set; }
        public int HostMajorVersion { get; private set; }
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>
        /// Registration does nothing in this stub, whereas Add-in Express writes the registration
        /// through which the host finds and loads the add-in.
        /// </summary>
        public static void ADXRegister(Type t)
        {
        }

        /// <summary>
        /// Unregistration does nothing in this stub, whereas Add-in Express removes the
        /// registration that ADXRegister wrote.
        /// </summary>
        public static void ADXUnregister(Type t)
        {
        }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        /// <summary>
        /// The body is empty in this stub; in Add-in Express this removes the add-in's command bar
        /// controls from the host.
        /// </summary>
        public virtual void UninstallControls()
        {
        }

        /// <summary>
        /// The host's part: the add-in is loaded into the given application object.
        /// </summary>
        public void ConnectToHost(object hostApplication, int hostMajorVersion)
        {
            HostApplication = hostApplication;
            HostType = ADXOfficeHostApp.ohaOutlook;
            HostMajorVersion = hostMajorVersion;
            var handler = AddinInitialize;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class ADXCommandBarBase : ADXComponent
    {
        public ADXCommandBarBase(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXControlCollection Controls { get; private set; }
        public bool UseForRibbon { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBarBase
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container) { }
        public ADXOlExplorerItemTypes ItemTypes { get; set; }
    }

    public class ADXOlInspectorCommandBar : ADXCommandBarBase
    {
        public ADXOlInspectorCommandBar(IContainer container) : base(container) { }
        public ADXOlInspectorItemTypes ItemTypes { get; set; }
    }

    public class ADXContextMenu : ADXCommandBarBase
    {
        public ADXContextMenu(IContainer container) : base(container) { }
        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    public class ADXCommandBarControl : ADXComponent
    {
        public ADXCommandBarControl(IContainer container) : base(container)
        {
            Visible = true;
        }

        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public bool Visible { get; set; }
        public ADXOlExplorerItemTypes OlExplorerItemTypes { get; set; }
        public ADXOlInspectorItemTypes OlInspectorItemTypes { get; set; }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public event ADXClick_EventHandler Click;

        public ADXCommandBarButton(IContainer container) : base(container) { }

        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// The host's part: the user clicks the button.
        /// </summary>
        public void PerformClick()
        {
            var handler = Click;
            if (handler != null)
                handler(this);
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public bool BeginGroup { get; set; }
        public ADXControlCollection Controls { get; private set; }
    }

    public class ADXOutlookAppEvents : ADXComponent
    {
        public event EventHandler Startup;
        public event EventHandler Quit;
        public event ADXOlContextMenu_EventHandler ItemContextMenuDisplay;

        public ADXOutlookAppEvents(IContainer container) : base(container) { }

        public void RaiseStartup()
        {
            raise(Startup);
        }

        public void RaiseQuit()
        {
            raise(Quit);
        }

        /// <summary>
        /// The host's part: the user opens the context menu of the selected items.
        /// </summary>
        public void RaiseItemContextMenuDisplay(object commandBar, object target)
        {
            var handler = ItemContextMenuDisplay;
            if (handler != null)
                handler(this, commandBar, target);
        }

        private void raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class ADXRibbonControl : ADXComponent
    {
        public ADXRibbonControl(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public ADXControlCollection Controls { get; private set; }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
        public string IdMso { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
        public Color ImageTransparentColor { get; set; }
    }

    public class ADXRibbonButton : ADXRibbonControl, IRibbonControl
    {
        public event ADXRibbonOnAction_EventHandler OnClick;

        public ADXRibbonButton(IContainer container) : base(container) { }

        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public int Tag { get; set; }

        /// <summary>
        /// The host's part: the user clicks the ribbon button.
        /// </summary>
        public void PerformClick()
        {
            var handler = OnClick;
            if (handler != null)
                handler(this, this, false);
        }
    }
}
