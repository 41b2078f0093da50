// Stand-in for the Xamarin.Essentials package: Email. The host prints the mail the app asked to
// compose ("Email: compose to … subject …") and keeps it in Host_Log.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        /// <summary>
        /// Only prints and records the message, then completes at once; no composer opens, and
        /// unlike the library it never throws FeatureNotSupportedException when no mail app is
        /// present.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            string line = "Email: compose to " + string.Join(", ", message.To ?? new List<string>()) + " subject " + message.Subject;
            if (!string.IsNullOrEmpty(message.Body))
            {
                line += " body " + message.Body;
            }
            if (message.Attachments != null)
            {
                foreach (EmailAttachment attachment in message.Attachments)
                {
                    line += " attachment " + attachment.FullPath;
                }
            }
            Host_Log.Write(line);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
