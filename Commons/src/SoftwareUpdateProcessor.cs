/*
 * Checks the API for a newer product version and starts an external updater to install it.
 * CheckForUpdates runs through the base class's retry wrapper and returns update info only when it
 * is newer than the running version. InstallUpdates passes that info to SoftwareUpdater.exe in a
 * temporary XML file.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;

namespace Commons
{
    public class SoftwareUpdateProcessor : ApiProcessor
    {
        public SoftwareUpdateProcessor(AppContext context)
            : base(context)
        {
            m_Logger = LogManager.GetLogger(typeof(SoftwareUpdateProcessor));
        }

        public SoftwareUpdateInfo CheckForUpdates()
        {
            return wrapApiMethod<SoftwareUpdateInfo>(() =>
            {
                string currentVersion = m_Context.GetProductVersion();
                SoftwareUpdateInfo info = null;
                // A failed request is logged and turned into null here, so it never reaches the
                // wrapper's error processor or its retry.
                try
                {
                    info = m_ApiClient.GetSoftwareUpdateInfo(m_Context.GetProduct(), currentVersion);
                }
                catch (Exception ex)
                {
                    m_Logger.Warn("m_ApiClient.GetSoftwareUpdateInfo failed", ex);
                    info = null;
                }

                if (info != null)
                {
                    m_Logger.Info("Update info received");
                    // A negative result keeps info as an available update. Zero or positive sets
                    // it to null, so callers get null both when there is no update and when the
                    // request failed.
                    if (StringUtils.CompareVersions(currentVersion, info.Version) < 0)
                    {
                        m_Logger.Info("There are software updates available");
                    }
                    else
                    {
                        m_Logger.Info("No software updates available");
                        info = null;
                    }
                }
                return info;
            });
        }

        public void InstallUpdates(SoftwareUpdateInfo updatesInfo)
        {
            string infoFileName = null;
            try
            {
                try
                {
                    infoFileName = m_Context.CreateTempFileName("xml");
                    // The updater receives the info only through this file, whose name is its sole
                    // argument.
                    updatesInfo.writeToXml(infoFileName);

                    Process process = new Process();
                    process.StartInfo.FileName = m_Context.GetAppFolder() + "\\SoftwareUpdater.exe";
                    process.StartInfo.UseShellExecute = false;
                    // The quotes keep a path that contains spaces as a single argument.
                    process.StartInfo.Arguments = "\"" + infoFileName + "\"";
                    // Process.Start returns without waiting for the updater to finish; from then
                    // on the file is the updater's to read, so it is not deleted here.
                    process.Start();
                    infoFileName = null;
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so the caller cannot tell whether the
                    // updater started.
                    m_Logger.Error("InstallUpdates failed", ex);
                }
            }
            finally
            {
                // The temp file is deleted when the updater could not be started. This check
                // skips deletion when creating the file name failed or the updater has the file.
                if (!string.IsNullOrWhiteSpace(infoFileName))
                {
                    File.Delete(infoFileName);
                }
            }
        }
    }
}
