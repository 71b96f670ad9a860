// Stand-in for the NetEmail mail component: sends the message through System.Net.Mail to
// ServerHost:Port.
using System.Net;
using System.Net.Mail;

namespace NetEmail
{
    public enum GPAuthType
    {
        authNone,
        authLogin
    }

    public interface IGPSendEmail
    {
        string FromEmail { get; set; }
        string ToEmail { get; set; }
        string Subject { get; set; }
        string Message { get; set; }
        bool IsBodyHtml { get; set; }
        string Account { get; set; }
        string Password { get; set; }
        string ServerHost { get; set; }
        int Port { get; set; }
        GPAuthType AuthType { get; set; }
        bool Send();
    }

    public class GPSendEmailClass : IGPSendEmail
    {
        public string FromEmail { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool IsBodyHtml { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string ServerHost { get; set; }
        public int Port { get; set; }
        public GPAuthType AuthType { get; set; }

        string toEmail;

        /// <summary>Refuses an address that mail can't be sent to.</summary>
        public string ToEmail
        {
            get { return toEmail; }
            set
            {
                new MailAddress(value);
                toEmail = value;
            }
        }

        public bool Send()
        {
            using (MailMessage message = new MailMessage(FromEmail, ToEmail, Subject, Message))
            using (SmtpClient client = new SmtpClient(ServerHost, Port))
            {
                message.IsBodyHtml = IsBodyHtml;
                message.BodyEncoding = System.Text.Encoding.UTF8;
                message.SubjectEncoding = System.Text.Encoding.UTF8;
                if (AuthType == GPAuthType.authLogin)
                    client.Credentials = new NetworkCredential(Account, Password);
                client.Send(message);
                return true;
            }
        }
    }
}
