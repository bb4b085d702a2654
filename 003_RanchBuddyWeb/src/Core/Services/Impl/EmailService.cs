using System;
using System.Configuration;
using System.Net.Mail;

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
    }
}
