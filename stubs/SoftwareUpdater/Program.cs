// Stand-in for SoftwareUpdater.exe, which SoftwareUpdateProcessor.InstallUpdates starts with the
// XML file that SoftwareUpdateInfo.writeToXml wrote. It reads the file at once and logs what it
// was asked to install, in the log folder of the settings (SoftwareUpdater.log), then deletes the
// file, which the caller leaves to it; it installs nothing.
using System;
using System.IO;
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
            Logger.Init(new UpdaterContext());
            var log = log4net.LogManager.GetLogger(typeof(Program));
            if (!File.Exists(args[0]))
            {
                log.Info("Asked to install the update described in " + args[0] + ", which does not exist");
                return 0;
            }
            var doc = new XmlDocument();
            doc.Load(args[0]);
            string product = doc.DocumentElement["product"].InnerText, version = doc.DocumentElement["version"].InnerText;
            log.Info("Asked to install " + product + " " + version + " from " + doc.DocumentElement["download_url"].InnerText
                + " (" + doc.DocumentElement["file_name"].InnerText + ", " + doc.DocumentElement["file_size"].InnerText + " bytes)");
            File.Delete(args[0]);
            return 0;
        }
    }
}
