using System;
using System.Net;
using System.Net.Mail;
using Ionic.Zip;
using log4net;

namespace Commons
{
    public class ReportUtils
    {
        /// <summary>
        /// Zips the log folder and mails it over SMTP. Any failure is logged and never thrown; the
        /// result tells the caller whether the report was sent.
        /// </summary>
        public static bool SendErrorReport(AppContext context)
        {
            try
            {
                string zipFileName = context.CreateTempFileName("zip");
                using (ZipFile zip = new ZipFile())
                {
                    // The whole log folder goes into the archive.
                    zip.AddDirectory(context.GetLogFolder());
                    zip.Save(zipFileName);
                }

                using (SmtpClient client = new SmtpClient(context.GetReportSmtpServer(), context.GetReportSmtpPort()))
                {
                    // The SMTP connection must use SSL.
                    client.EnableSsl = true;
                    client.Credentials = new NetworkCredential(context.GetReportSmtpUser(), context.GetReportSmtpPassword());

                    using (MailMessage message = new MailMessage(context.GetReportSmtpFrom(), context.GetReportSmtpTo()))
                    {
                        message.Subject = "Outlook Plug-in Error Log from " + context.GetUserName();
                        // An empty body, as .NET reads an unset one; Mono's SmtpClient refuses a null body.
                        message.Body = string.Empty;
                        message.Attachments.Add(new Attachment(zipFileName, "application/zip"));
                        client.Send(message);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(ReportUtils)).Error("SendErrorReport failed", ex);
            }
            return false;
        }
    }
}
