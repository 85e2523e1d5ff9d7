// Stand-in for the GAIA framework's mail sender. It sends through System.Net.Mail.SmtpClient set
// from App.config's system.net/mailSettings/smtp section, which Mono does not apply by itself.
// SmtpServerId (a per-mail SMTP server) and FileGroupId (attachments) are not looked up.
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using SydaDor.GAIA.DomainObjects;

namespace SydaDor.GAIA.Infrastructure
{
    public interface IEmailSender
    {
        bool Send(EmailMessage message);
    }

    public class SmtpEmailSender : IEmailSender
    {
        /// <summary>
        /// Returns true once the mail is sent; a malformed address or an SMTP failure throws.
        /// </summary>
        public bool Send(EmailMessage message)
        {
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var mail = new MailMessage())
            using (var client = new SmtpClient())
            {
                mail.From = new MailAddress(settings.From);
                AddAll(mail.To, message.Recipient);
                AddAll(mail.CC, message.CC);
                AddAll(mail.Bcc, message.BCC);
                mail.Subject = message.Subject;
                mail.SubjectEncoding = Encoding.UTF8;
                // Mono throws on a null body, where .NET sends an empty one.
                mail.Body = message.Body ?? string.Empty;
                mail.BodyEncoding = Encoding.UTF8;

                client.DeliveryMethod = settings.DeliveryMethod;
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    Directory.CreateDirectory(directory);
                    client.PickupDirectoryLocation = directory;
                }
                else
                {
                    client.Host = settings.Network.Host;
                    client.Port = settings.Network.Port;
                }
                client.Send(mail);
            }
            return true;
        }

        private static void AddAll(MailAddressCollection addresses, string[] values)
        {
            if (values == null)
            {
                return;
            }
            foreach (var value in values)
            {
                addresses.Add(new MailAddress(value));
            }
        }
    }
}
