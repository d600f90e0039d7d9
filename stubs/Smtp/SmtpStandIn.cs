// Stand-in for the game's SMTP server (MailSender's "mail.example"): an SMTP server on 127.0.0.1 built on the
// SmtpServer package, with STARTTLS under a self-signed certificate made at start and written as PEM to a file
// that the game trusts (SOROBAN_SMTP_CERT), and with the login MailSender sends. Each message received is
// printed to stdout and appended to a file.
//
// Run: dotnet run --project stubs/Smtp [-- <port>]
//   port:     first argument, else the port of SOROBAN_SMTP ("host:port"), else 2525
//   cert:     SOROBAN_SMTP_CERT, else smtp-cert.pem in the current folder
//   messages: SOROBAN_SMTP_MESSAGES, else messages.txt in the current folder
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Net;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn
{
    public sealed class ReceivedMail
    {
        public string From;    // e.g. "Name" <pupil@example.com>
        public string To;
        public string Subject;
        public string Body;

        public override string ToString()
        {
            return "From: " + From + "\nTo: " + To + "\nSubject: " + Subject + "\n" + Body;
        }
    }

    public sealed class SmtpStandInServer : IDisposable
    {
        // The login MailSender sends.
        public const string Login = "game@mail.example";
        public const string Password = "<SMTP_PASSWORD>";

        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private SmtpServer.SmtpServer server;
        private Task running;

        public int Port { get; private set; }
        public string CertificatePath { get; private set; }
        public string MessagesPath { get; private set; }
        public ConcurrentQueue<ReceivedMail> Received { get; } = new ConcurrentQueue<ReceivedMail>();

        public static int Main(string[] args)
        {
            string smtp = Environment.GetEnvironmentVariable("SOROBAN_SMTP");
            int port = args.Length > 0 ? int.Parse(args[0])
                : smtp != null ? int.Parse(smtp.Substring(smtp.LastIndexOf(':') + 1)) : 2525;
            using (SmtpStandInServer s = Start(port,
                Environment.GetEnvironmentVariable("SOROBAN_SMTP_CERT") ?? "smtp-cert.pem",
                Environment.GetEnvironmentVariable("SOROBAN_SMTP_MESSAGES") ?? "messages.txt"))
            {
                Console.WriteLine("SMTP stand-in on 127.0.0.1:" + s.Port + " (STARTTLS), certificate " + s.CertificatePath
                    + ", messages " + s.MessagesPath + ". Ctrl+C stops it.");
                s.running.Wait();
            }
            return 0;
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 picks a free port, see Port) and returns once it accepts connections.
        /// The certificate is written to certPath; messages are appended to messagesPath (null: not kept).
        /// </summary>
        public static SmtpStandInServer Start(int port, string certPath, string messagesPath = null)
        {
            var s = new SmtpStandInServer { CertificatePath = Path.GetFullPath(certPath) };
            s.MessagesPath = messagesPath == null ? null : Path.GetFullPath(messagesPath);

            X509Certificate2 certificate = CreateCertificate();
            Directory.CreateDirectory(Path.GetDirectoryName(s.CertificatePath));
            File.WriteAllText(s.CertificatePath, certificate.ExportCertificatePem() + "\n");

            ISmtpServerOptions options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(b => b
                    .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                    .Certificate(certificate)
                    .AllowUnsecureAuthentication(false)
                    .AuthenticationRequired(true))
                .Build();

            var started = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            var listeners = new EndpointListenerFactory();
            listeners.EndpointStarted += (sender, e) => started.TrySetResult(((IPEndPoint)e.LocalEndPoint).Port);

            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(listeners);
            services.Add(new Store(s));
            services.Add(new DelegatingUserAuthenticator((user, password) => user == Login && password == Password));

            s.server = new SmtpServer.SmtpServer(options, services);
            s.running = s.server.StartAsync(s.stop.Token);
            s.running.ContinueWith(t => started.TrySetException(t.Exception ?? new Exception("SMTP stand-in stopped")));
            s.Port = started.Task.GetAwaiter().GetResult();
            return s;
        }

        // Self-signed, for localhost and 127.0.0.1, so the only fault a client finds is the untrusted chain.
        private static X509Certificate2 CreateCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
                {
                    // Reloaded from PKCS#12 so the private key is usable by SslStream on every platform.
                    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
                }
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            server.Shutdown();
            try
            {
                running.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
            }
        }

        private sealed class Store : MessageStore
        {
            private readonly SmtpStandInServer owner;

            public Store(SmtpStandInServer owner)
            {
                this.owner = owner;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
                ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                var stream = new MemoryStream(buffer.ToArray());
                MimeMessage message = await MimeMessage.LoadAsync(stream, cancellationToken);
                var mail = new ReceivedMail
                {
                    From = message.From.ToString(),
                    To = message.To.ToString(),
                    Subject = message.Subject,
                    Body = message.TextBody
                };
                lock (owner)
                {
                    Console.WriteLine("--- mail received " + DateTime.Now.ToString("u") + "\n" + mail + "\n");
                    if (owner.MessagesPath != null)
                    {
                        File.AppendAllText(owner.MessagesPath, "--- " + DateTime.Now.ToString("u") + "\n" + mail + "\n\n");
                    }
                }
                owner.Received.Enqueue(mail);
                return SmtpResponse.Ok;
            }
        }
    }
}
