using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using System.Text;
using UnityEngine;

public class MailSender : Singleton<MailSender>
{
    private Action<string> callback;

    /// <summary>
    /// Only one callback is stored, so a second Send before the first completes replaces the
    /// earlier callback.
    /// </summary>
    public void Send(string from, string userName, string to, string subject, string body, Action<string> callback)
    {
        this.callback = callback;

        SmtpClient client = new SmtpClient
        {
            Host = "mail.example",
            Port = 25025,
            EnableSsl = true,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            UseDefaultCredentials = false,
            Credentials = new NetworkCredential("game@mail.example", "<SMTP_PASSWORD>")
        };

        // The sender's display name is encoded as UTF-8, so non-Latin names survive.
        MailAddress from_ = new MailAddress(from, userName, Encoding.UTF8);
        MailAddress to_ = new MailAddress(to);

        MailMessage message = new MailMessage(from_, to_);
        message.Body = body;
        message.BodyEncoding = Encoding.UTF8;
        message.Subject = subject;
        message.SubjectEncoding = Encoding.UTF8;

        client.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);

        string userState = subject;
        client.SendAsync(message, userState);
        message.Dispose();
    }

    private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
        // The subject passed as userState labels the log lines.
        string userState = (string)e.UserState;
        string result = null;
        if (e.Cancelled)
        {
            result = "Send canceled";
            Debug.Log(string.Format("[{0}] " + result, userState));
        }
        if (e.Error != null)
        {
            result = e.Error.ToString();
            Debug.Log(string.Format("[{0}] {1}", userState, result));
        }
        else
        {
            Debug.Log("Message sent.");
        }

        // The result is null on success, "Send canceled" when cancelled, and the error text when
        // sending fails.
        callback(result);
        callback = null;
    }
}
