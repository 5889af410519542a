// Replacement for AsoboMisc.Mailer (internal library): sends a mail with attachments through an SMTP
// server given by address and port.
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace AsoboMisc
{
    public class Mailer
    {
        private readonly string _ServerAddress;
        private readonly string _ServerPort;

        public Mailer(string serverAddress, string serverPort)
        {
            _ServerAddress = serverAddress;
            _ServerPort = serverPort;
        }

        /// <summary>True when the mail was handed to the server; false on any error.</summary>
        public bool Send(string from, List<string> to, string subject, string body, List<string> attachments)
        {
            try
            {
                int port = int.TryParse(_ServerPort, out int parsed) ? parsed : 25;
                using (var message = new MailMessage())
                using (var client = new SmtpClient(_ServerAddress, port))
                {
                    message.From = new MailAddress(from);
                    foreach (string address in to ?? new List<string>())
                    {
                        message.To.Add(address);
                    }
                    message.Subject = subject ?? "";
                    message.Body = body ?? "";
                    foreach (string path in attachments ?? new List<string>())
                    {
                        message.Attachments.Add(new Attachment(path));
                    }
                    client.UseDefaultCredentials = true;
                    client.Send(message);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The user's address in the current Windows domain, e.g. "jdoe@corp" for jdoe in CORP.</summary>
        public static string GetMailAddress(string userName)
        {
            string domain = Environment.UserDomainName;
            if (string.IsNullOrEmpty(domain))
            {
                domain = Environment.MachineName;
            }
            return (userName + "@" + domain).ToLowerInvariant();
        }
    }
}
