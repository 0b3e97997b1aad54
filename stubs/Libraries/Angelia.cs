// Stand-in for the maker's Angelia mailer, which can't be had here: it writes each mail to
// standard error instead of sending it.
using Angelia.Mailer.Data.Model;
using System;

namespace Angelia.Mailer.Data.Model
{
    public class MailModel
    {
        public string to { get; set; }
        public string subject { get; set; }
        public string body { get; set; }

        public static MailModel Init(string sender, string senderName, string to, string subject, string body, string cc, string bcc, string attachments, bool isHtml, bool highPriority)
        {
            return new MailModel() { to = to, subject = subject, body = body };
        }
    }
}

namespace Angelia.Mailer.Provider.Provider
{
    public class MailerProvider
    {
        public MailerProvider(string url)
        {
        }

        public void SendMail(MailModel mail)
        {
            Console.Error.WriteLine($"Mail to {mail.to}: {mail.subject}\n{mail.body}");
        }
    }
}
