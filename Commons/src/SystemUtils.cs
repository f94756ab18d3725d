using System;
using log4net;

namespace Commons
{
    public class SystemUtils
    {
        public static bool RemoteServiceExists(string serviceName)
        {
            Win32Utils.WIN32_FIND_DATA findData;
            // Lists every named pipe on the local machine; the pipe name is compared without its
            // \\.\pipe\ prefix.
            IntPtr findHandle = Win32Utils.FindFirstFile(@"\\.\pipe\*", out findData);

            // INVALID_HANDLE_VALUE (-1) means enumeration failed, so the service is reported
            // absent.
            if (findHandle != new IntPtr(-1)) {
                try {
                    // Names are lowercased on both sides so the match ignores case.
                    serviceName = serviceName.ToLower();
                    do {
                        String fn = findData.cFileName.ToLower();
                        if (fn == serviceName) {
                            return true;
                        }
                    } while (Win32Utils.FindNextFile(findHandle, out findData) != 0);
                } catch (Exception ex) {
                    // Errors while enumerating are logged and treated as not found.
                    LogManager.GetLogger(typeof(SystemUtils)).Error("ServiceExists failed", ex);
                } finally {
                    // Runs on the early return too, so the find handle is always closed.
                    Win32Utils.FindClose(findHandle);
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the URL with the system's URL opener.
        /// </summary>
        public static void OpenUrl(string url)
        {
            // Mono on Linux hands a URL given to Process.Start to no opener, so xdg-open, the
            // system's opener there, is started with it.
            if (Environment.OSVersion.Platform == PlatformID.Unix) {
                System.Diagnostics.Process.Start("xdg-open", "\"" + url + "\"");
            } else {
                System.Diagnostics.Process.Start(url);
            }
        }
    }
}
