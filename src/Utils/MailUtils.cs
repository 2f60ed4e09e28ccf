/*
 * Sends the service's HTML mails through System.Net.Mail.SmtpClient. The SMTP host, port and
 * sender come from Web.config (system.net/mailSettings/smtp); the "report a venue" mail goes to
 * the staff address in the app setting SegnalaLocaleMail.
 */
using System.Configuration;
using System.Net.Mail;

namespace WcfTalvaZa.Utils
{
    public class MailUtils
    {
        private const string STAFF_MAIL_CONFIG_KEY = "SegnalaLocaleMail";

        public void sendWithToMail(string htmlBody, string to, string subject)
        {
            using (MailMessage message = new MailMessage())
            {
                message.To.Add(to);
                message.Subject = subject;
                message.Body = htmlBody;
                message.IsBodyHtml = true;
                using (SmtpClient client = new SmtpClient())
                {
                    client.Send(message);
                }
            }
        }

        public void sendMail(string htmlBody)
        {
            sendWithToMail(htmlBody, ConfigurationManager.AppSettings[STAFF_MAIL_CONFIG_KEY], "Segnalazione Locale");
        }
    }
}
