/*
 * Sets up log4net from log4net.xml in the application folder, then logs the product and version on
 * the "Main" logger.
 */
using System.IO;

namespace Commons
{
    public class Logger
    {
        public static void Init(AppContext context)
        {
            // These variables are set before Configure so the XML configuration can use them for
            // the log folder and file name.
            System.Environment.SetEnvironmentVariable("appLogFolder", context.GetLogFolder());
            System.Environment.SetEnvironmentVariable("appLogFileName", context.GetAppName());
            log4net.Config.XmlConfigurator.Configure(new FileInfo(context.GetAppFolder() + "log4net.xml"));

            log4net.ILog log = log4net.LogManager.GetLogger("Main");

            log.Info("Product: " + context.GetCompany() + " " + context.GetProduct() + " " + context.GetAppName());
            log.Info("Version: " + context.GetProductVersion());
        }
    }
}
