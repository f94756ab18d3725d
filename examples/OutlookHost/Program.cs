// Does what the mail client does with the add-in, and no more, through the stand-ins for Add-in
// Express and the mail client (stubs/): loads AddinModule into a mail client holding a few
// contacts, starts it (the IPC service comes up and the listener is started), clicks the command
// bar and ribbon buttons (the call and SMS dialog opens), shows the context menu of a selected
// contact and clicks a Call and a Send SMS item, then quits (the service is unregistered).
//   mono OutlookHost.exe [wait]    wait: each dialog stays until the user closes it
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

class Program
{
    static bool s_Wait;

    [STAThread]
    static void Main(string[] args)
    {
        s_Wait = args.Contains("wait");
        var outlook = new Outlook.Application();
        var jane = addContact(outlook, "Jane Sample", "(555) 555-0100", "555-555-0177");
        addContact(outlook, "John Doe", "5555550111", null);

        var addin = new OutlookAddin.AddinModule();
        addin.ConnectToHost(outlook, 15);
        IContainer container = addin.GetContainer();
        var events = container.Components.OfType<ADXOutlookAppEvents>().Single();

        Console.WriteLine("Startup: registering the IPC service and starting the listener");
        events.RaiseStartup();
        Thread.Sleep(3000);

        Console.WriteLine("Click the command bar button");
        container.Components.OfType<ADXCommandBarButton>().First(b => b.Tag == "MakeCallOrSendSMS").PerformClick();
        closeDialog();

        Console.WriteLine("Click the ribbon button");
        container.Components.OfType<ADXRibbonButton>().First().PerformClick();
        closeDialog();

        Console.WriteLine("Context menu of the selected contact " + jane.FullName);
        outlook.ActiveExplorer().Selection.Items.Add(jane);
        events.RaiseItemContextMenuDisplay(null, null);
        var items = container.Components.OfType<ADXCommandBarButton>().Where(b => b.Tag.StartsWith("MakeCallTo_") || b.Tag.StartsWith("SendSmsTo_")).ToList();
        items.ForEach(b => Console.WriteLine("  " + b.Tag + ": " + b.Caption));
        items.First(b => b.Tag.StartsWith("MakeCallTo_")).PerformClick();
        items.First(b => b.Tag.StartsWith("SendSmsTo_")).PerformClick();
        Thread.Sleep(2000);

        Console.WriteLine("Quit: unregistering the IPC service");
        events.RaiseQuit();
    }

    static Outlook.ContactItem addContact(Outlook.Application outlook, string name, string business, string mobile)
    {
        var contact = (Outlook.ContactItem)outlook.CreateItem(Outlook.OlItemType.olContactItem);
        contact.FullName = name;
        contact.BusinessTelephoneNumber = business;
        contact.MobileTelephoneNumber = mobile;
        contact.Save();
        return contact;
    }

    /// <summary>
    /// Waits for the add-in's dialog; closes it after a moment unless the user is to close it.
    /// </summary>
    static void closeDialog()
    {
        Form dialog = null;
        for (int i = 0; i < 50 && dialog == null; i++)
        {
            Thread.Sleep(200);
            dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Commons.CallSmsForm);
        }
        Console.WriteLine(dialog != null ? "  the dialog opened: " + dialog.Text : "  no dialog");
        if (dialog == null)
            return;
        if (s_Wait)
        {
            while (Application.OpenForms.Cast<Form>().Contains(dialog))
                Thread.Sleep(200);
        }
        else
        {
            Thread.Sleep(2000);
            dialog.Invoke((Action)dialog.Close);
            Thread.Sleep(500);
        }
    }
}
