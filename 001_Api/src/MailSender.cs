/*
 * Sends one email asynchronously over SMTP and reports the outcome through the caller's callback.
 * Send reads the server, certificate and account settings from environment variables, then builds
 * the client and a UTF-8 message. It chains three completion handlers: one restores the callback,
 * one reports the result, and one disposes the objects.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

public class MailSender : Singleton<MailSender>
{
    private Action<string> callback;

    public void Send(string from, string userName, string to, string subject, string body, Action<string> callback)
    {
        this.callback = callback;

        // SOROBAN_SMTP ("host:port") points the client at another server, such as the stand-in on this machine.
        string[] server = (Environment.GetEnvironmentVariable("SOROBAN_SMTP") ?? "mail.example:25025").Split(':');
        // SOROBAN_SMTP_CERT names that server's certificate: it alone is trusted past an untrusted chain.
        string certPath = Environment.GetEnvironmentVariable("SOROBAN_SMTP_CERT");
        if (certPath != null)
        {
            // The expected certificate is compared by hash, and its file is read again on each
            // validation.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None
                || errors == SslPolicyErrors.RemoteCertificateChainErrors && certificate.GetCertHashString() == X509CertificateLoader.LoadCertificateFromFile(certPath).GetCertHashString();
        }

        SmtpClient client = new SmtpClient
        {
            Host = server[0],
            Port = int.Parse(server[1]),
            EnableSsl = true,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            UseDefaultCredentials = false,
            // SOROBAN_SMTP_LOGIN and SOROBAN_SMTP_PASSWORD hold the mail account.
            Credentials = new NetworkCredential(Environment.GetEnvironmentVariable("SOROBAN_SMTP_LOGIN") ?? "game@mail.example", Environment.GetEnvironmentVariable("SOROBAN_SMTP_PASSWORD") ?? "<SMTP_PASSWORD>")
        };

        MailAddress from_ = new MailAddress(from, userName, Encoding.UTF8);
        MailAddress to_ = new MailAddress(to);

        MailMessage message = new MailMessage(from_, to_);
        message.Body = body;
        message.BodyEncoding = Encoding.UTF8;
        message.Subject = subject;
        message.SubjectEncoding = Encoding.UTF8;

        // Each send completes with its own callback, even when another Send came in between.
        client.SendCompleted += (sender, e) => this.callback = callback;
        // Handlers run in subscription order: the field is restored first, then
        // SendCompletedCallback reads and clears it, then the message and client are disposed.
        client.SendCompleted += SendCompletedCallback;
        client.SendCompleted += (sender, e) => { message.Dispose(); client.Dispose(); };

        // The subject doubles as the user state that SendCompletedCallback prints in its log
        // lines.
        client.SendAsync(message, subject);
    }

    /// <summary>
    /// Reports null on success, "Send canceled" on cancellation, or the exception text when an
    /// error occurred; an error takes precedence over cancellation.
    /// </summary>
    private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
    {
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
        else if (!e.Cancelled)
        {
            Debug.Log("Message sent.");
        }

        callback(result);
        // Cleared so that a finished send's callback is not kept.
        callback = null;
    }
}
