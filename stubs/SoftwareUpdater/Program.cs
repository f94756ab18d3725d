// Stand-in for SoftwareUpdater.exe, which SoftwareUpdateProcessor.InstallUpdates starts with the
// XML file that SoftwareUpdateInfo.writeToXml wrote. It reads the file at once (the caller deletes
// it right after the start) and logs what it was asked to install, in the log folder of the
// settings (SoftwareUpdater.log); it installs nothing.
using System;
using System.Xml;
using Commons;

namespace SoftwareUpdater
{
    class UpdaterContext : Commons.AppContext
    {
        public UpdaterContext() : base("SoftwareUpdater") { }
        public override IMapiHelper GetMapiHelper() { return null; }
        public override IFormsUIProvider GetFormsUIProvider() { return null; }
        public override void NotifyError(string message, ErrorProcessor.Buttons buttons = ErrorProcessor.Buttons.NoButtons) { }
        public override void ClearError(string message) { }
    }

    class Program
    {
        static int Main(string[] args)
        {
            var doc = new XmlDocument();
            doc.Load(args[0]);
            Logger.Init(new UpdaterContext());
            var log = log4net.LogManager.GetLogger(typeof(Program));
            string product = doc.DocumentElement["product"].InnerText, version = doc.DocumentElement["version"].InnerText;
            log.Info("Asked to install " + product + " " + version + " from " + doc.DocumentElement["download_url"].InnerText
                + " (" + doc.DocumentElement["file_name"].InnerText + ", " + doc.DocumentElement["file_size"].InnerText + " bytes)");
            Console.WriteLine("Install " + product + " " + version);
            return 0;
        }
    }
}
