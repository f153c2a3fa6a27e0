/*
 * Sends one HTML mail over SMTP using host, port and sender from AppSettings, signing in as the
 * sender with the password the caller passes.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Velveria.Framework.Util
{
    public class MailLib
    {
        // Sends an HTML mail from the SmtpSender account through SmtpHost:SmtpPort (STARTTLS); 1 when sent, -1 when not.
        public int sendMsSmtp(string to, string password, string subject, string body)
        {
            // Any failure is caught and turned into -1, including a missing or non-numeric
            // SmtpPort setting, so callers get neither an exception nor a reason.
            try
            {
                var sender = ConfigurationManager.AppSettings["SmtpSender"];
                using (var message = new MailMessage(sender, to, subject, body) { IsBodyHtml = true, SubjectEncoding = Encoding.UTF8, BodyEncoding = Encoding.UTF8 })
                using (var smtp = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"], int.Parse(ConfigurationManager.AppSettings["SmtpPort"])))
                {
                    smtp.EnableSsl = true;
                    smtp.Credentials = new NetworkCredential(sender, password);
                    // Send is synchronous, so the 1 below is returned only after it completes
                    // without throwing.
                    smtp.Send(message);
                }
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
