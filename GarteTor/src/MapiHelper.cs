using System;
using System.Collections.Generic;
using System.Text;

using System.Diagnostics;
using System.IO;

using Commons;

namespace GarteTor
{
    public class MapiHelper: IMapiHelper
    {
        private ListenerContext m_Context = null;
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(MapiHelper));
        public MapiHelper(ListenerContext context)
        {
            m_Context = context;
        }

        public MapiType GetMapiType()
        {
            return MapiType.Outlook;
        }

        /// <summary>
        /// The helper program must be installed beside the application.
        /// </summary>
        public bool IsAvailable()
        {
            return File.Exists(m_Context.GetAppFolder() + "\\MapiUtils.exe");
        }

        /// <summary>
        /// Nothing to prepare: every call starts the helper anew.
        /// </summary>
        public void Initialize()
        {
        }

        public List<Contact> LoadContacts(bool withPhones = true)
        {
            try
            {
                // The helper writes the contacts to this temp file. The file is read and deleted
                // here only if the helper actually created it.
                String dumpFileName = m_Context.CreateTempFileName("xml");
                // The second argument is the flag "1" or "0". The file name is quoted because it
                // may contain spaces.
                using (Process process = createProcess("--dump-contacts \"" + dumpFileName + "\"" + (withPhones ? " 1" : " 0")))
                {
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                    // If the helper exits with 0 but writes no file, the result is an empty list,
                    // not null and not an error.
                    List<Contact> contacts = new List<Contact>();
                    if (File.Exists(dumpFileName))
                    {
                        contacts = XmlUtils.DeserializeList<Contact>(dumpFileName);
                        File.Delete(dumpFileName);
                    }
                    return contacts;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("LoadContacts failed.", ex);
                throw;
            }
        }

        public void OpenJournalEntry(String entryId)
        {
            try
            {
                // The entry id is passed unquoted, so it must contain no spaces or quotes to reach
                // the helper as one argument.
                using (Process process = createProcess("--open-journal " + entryId))
                {
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("OpenJournalEntry failed.", ex);
                throw;
            }
        }

        public Contact OpenContact(String entryId)
        {
            string dumpFileName = null;
            try
            {
                dumpFileName = m_Context.CreateTempFileName("xml");
                using (Process process = createProcess("--open-contact " + entryId
                    + " \"" + dumpFileName + "\""))
                {
                    process.Start();
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    // Exit codes: above 0 is a failure; 0 means the dump file holds the contact;
                    // below 0 returns null without reading the file.
                    if (exitCode > 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                    if (exitCode == 0)
                    {
                        var contacts = XmlUtils.DeserializeList<Contact>(dumpFileName);
                        if (contacts != null && contacts.Count > 0)
                        {
                            return contacts[0];
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("OpenContact failed.", ex);
                throw;
            }
            finally
            {
                File.Delete(dumpFileName);
            }
        }

        public Contact CreateContact(String phone, String name)
        {
            string dumpFileName = null;
            try
            {
                dumpFileName = m_Context.CreateTempFileName("xml");

                // The name is left out when it is blank, so the helper then receives two arguments
                // instead of three.
                String cmdLine = "--create-contact " + StringUtils.TrimPhone(phone);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // The name is escaped before quoting so that any quotes or trailing
                    // backslashes in it survive the command-line parsing.
                    cmdLine += " \"" + escapeArgument(name) + "\"";
                }
                cmdLine += " \"" + dumpFileName + "\"";
                using (Process process = createProcess(cmdLine))
                {
                    process.Start();
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    // Uses the same exit-code rules as OpenContact: only 0 reads the dump, and a
                    // negative code gives null.
                    if (exitCode > 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                    if (exitCode == 0)
                    {
                        var contacts = XmlUtils.DeserializeList<Contact>(dumpFileName);
                        if (contacts != null && contacts.Count > 0)
                        {
                            return contacts[0];
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("CreateContact failed.", ex);
                throw;
            }
            finally
            {
                File.Delete(dumpFileName);
            }
        }

        public void AddPhoneToContact(String entryId, String phone, Contact.Phone.PhoneType type)
        {
            try
            {
                // The phone type is passed as its integer value, so the helper must number the
                // enum the same way.
                using (Process process = createProcess("--add-phone-to-contact " + entryId
                        + " " + StringUtils.TrimPhone(phone) + " " + ((int)type).ToString()))
                {
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("AddPhoneToContact failed.", ex);
                throw;
            }
        }

        public void ResolveContactsInFile(String fileName)
        {
            try
            {
                using (Process process = createProcess("--resolve-contacts \"" + fileName + "\""))
                {
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("ResolveContactsInFile failed.", ex);
                throw;
            }
        }

        public List<T> ResolveContacts<T>(List<T> list) where T : IXmlSerializable, new()
        {
            string reqFileName = null;
            try
            {
                reqFileName = m_Context.CreateTempFileName("xml");
                // This is a round trip through one file: the helper rewrites the request file in
                // place, and the result is read back from it.
                XmlUtils.SerializeList(list, "items", reqFileName);
                using (Process process = createProcess("--resolve-contacts \"" + reqFileName + "\""))
                {
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                }
                return XmlUtils.DeserializeList<T>(reqFileName);
            }
            catch (Exception ex)
            {
                m_Logger.Error("ResolveContacts failed.", ex);
                throw;
            }
            finally
            {
                File.Delete(reqFileName);
            }
        }
        
        public void AddCompletedCallsToJournal(List<PhoneCall> calls)
        {
            String fileName = null;
            try
            {
                fileName = m_Context.CreateTempFileName("xml");
                XmlUtils.SerializeList(calls, "items", fileName);
                using (Process process = createProcess("--add-to-journal \"" + fileName + "\""))
                {
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InternalApplicationError("MapiUtils execution failed. Code=" + process.ExitCode);
                    }
                    // The helper returns the calls it journaled in the same file. Their entry ids
                    // are copied onto the caller's objects by Id, and calls missing from the
                    // result keep their previous JournalEntryId.
                    var resultCalls = XmlUtils.DeserializeList<PhoneCall>(fileName);
                    if (resultCalls != null)
                    {
                        foreach (var addedCall in resultCalls)
                        {
                            // Find takes the first call with a matching Id, so if Ids repeat, only
                            // the first one gets the entry id.
                            var call = calls.Find(c => c.Id == addedCall.Id);
                            if (call != null)
                            {
                                call.JournalEntryId = addedCall.JournalEntryId;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("AddCompletedCallsToJournal failed.", ex);
                throw;
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Builds the process but does not start it; the caller starts and disposes it. The helper
        /// is expected next to the application.
        /// </summary>
        private Process createProcess(String cmdLine)
        {
            var process = new Process();
            process.StartInfo.FileName = m_Context.GetAppFolder() + "\\MapiUtils.exe";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            // The helper's output is not redirected: nothing reads it, and a full pipe would block the
            // helper while the caller waits for it to exit.
            process.StartInfo.RedirectStandardError = false;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.Arguments = cmdLine;

            // The full command line is logged, including the contact names and phone numbers in
            // it.
            m_Logger.Info("Call: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);

            return process;
        }

        /// <summary>
        /// Follows the Windows argument-parsing rule: backslashes count as escapes only when a
        /// quote follows them. Example: a\"b becomes a\\\"b, and a trailing "dir\" becomes "dir\\",
        /// so the closing quote the caller adds is not escaped.
        /// </summary>
        private static String escapeArgument(String value)
        {
            StringBuilder sb = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    // A run of n backslashes before a quote becomes 2n+1 backslashes: the n are
                    // doubled and one more escapes the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes that are not followed by a quote are copied unchanged.
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(ch);
            }
            // Trailing backslashes are doubled because the caller places a closing quote right
            // after this value.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

    }
}
