/*
 * Builds error-report emails from app settings and sends them over authenticated SMTP with TLS,
 * swallowing every failure so reporting never throws to the caller. SendErrorMail tags the subject
 * with the environment and machine name, adds each configured recipient, then hands the message to
 * Send, which sets sender, HTML body and client settings.
 */
using System;

namespace Allania.Entity
{
    public static class SendMailModule
    {
        /// <summary>
        /// Any exception, including a delivery failure, comes back as false instead of propagating;
        /// SendErrorMail ignores the returned value.
        /// </summary>
        private static Boolean Send(System.Net.Mail.MailMessage mail)
        {
            try
            {
                mail.From = new System.Net.Mail.MailAddress("sender@mailer.example", "Allania Portal");
                mail.Sender = new System.Net.Mail.MailAddress("sender@mailer.example", "Allania Portal");
                mail.DeliveryNotificationOptions = System.Net.Mail.DeliveryNotificationOptions.OnFailure;
                mail.IsBodyHtml = true;

                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                client.Host = "smtp.gmail.com";
                client.Port = 587;
                client.EnableSsl = true;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.UseDefaultCredentials = false;
                client.Credentials = new System.Net.NetworkCredential("sender@mailer.example", "<SMTP_PASSWORD>");

                client.Send(mail);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static void SendErrorMail(string method, string data, string message)
        {
            try
            {
                // IsProduction is compared as a string, so only the exact value True gives the
                // production suffix and any other value counts as development.
                method = method + (System.Configuration.ConfigurationManager.AppSettings["IsProduction"].ToString() == "True" ? " (Production)" : " (Developement)");
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage() { Subject = "Allania Error " + method + " [" + System.Web.HttpContext.Current.Server.MachineName + "]", Body = message };
                // Recipients are semicolon-separated, so a;b yields two To addresses; a malformed
                // entry makes MailAddress throw, and the outer catch then drops the whole mail.
                foreach (string to in System.Configuration.ConfigurationManager.AppSettings["exceptionMail"].ToString().Split(new char[] { ';' }))
                {
                    mail.To.Add(new System.Net.Mail.MailAddress(to));
                }
                Send(mail);
            }
            catch (System.Exception)
            { }
        }
    }
}
