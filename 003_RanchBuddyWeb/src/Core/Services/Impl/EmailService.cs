using System;
using System.Configuration;
using System.Net.Mail;
using System.Web;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// Sends the site's mails through the SMTP server of Web.config's mailSettings, from its "from"
    /// address.
    /// </summary>
    public static class EmailService
    {
        /// <summary>
        /// Sends what a visitor wrote on Contact Us to the site's contact address (appSettings
        /// "ContactUsEmail"); a reply goes to the visitor.
        /// </summary>
        public static void SendContactUsEmail(string email, string subject, string firstName, string lastName, string body, string phone)
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient())
            {
                message.To.Add(ConfigurationManager.AppSettings["ContactUsEmail"]);
                if (!String.IsNullOrEmpty(email))
                    message.ReplyToList.Add(email);
                message.Subject = "Contact Us: " + subject;
                message.Body = "From: " + firstName + " " + lastName + " <" + email + ">\r\n" +
                    "Phone: " + phone + "\r\n\r\n" + body;
                client.Send(message);
            }
        }

        /// <summary>
        /// Mails a member the password of the account, in the open.
        /// </summary>
        public static void SendPasswordReminderEmail(string email, string openPassword)
        {
            Send(email, "Your RanchBuddy password", "Your RanchBuddy password is: " + openPassword);
        }

        /// <summary>
        /// Mails a new member the link that verifies the account's email address:
        /// Account/VerifyEmailAccount/{key} on the site that the request came to.
        /// </summary>
        public static void SendRegistrationEmail(string email, Guid key)
        {
            Uri link = new Uri(HttpContext.Current.Request.Url, ConfigurationService.GetRoot() + "Account/VerifyEmailAccount/" + key);
            Send(email, "Welcome to RanchBuddy", "Welcome to RanchBuddy! Please verify your email address by opening this link:\r\n" + link);
        }

        private static void Send(string email, string subject, string body)
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient())
            {
                message.To.Add(email);
                message.Subject = subject;
                message.Body = body;
                client.Send(message);
            }
        }
    }
}
