using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MimeKit;
using netDumbster.smtp;
using Xunit;

// The service keeps its state in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SiteStatus.Tests
{
    /// <summary>
    /// Each test gets a fresh temporary program folder, the service's static state as its type
    /// initialiser leaves it (then pointed at that folder), and an SMTP server on this machine.
    /// </summary>
    public abstract class ProgramFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "SiteStatus-" + Guid.NewGuid().ToString("N"));
        protected readonly int SmtpPort = FreePort();
        protected readonly SimpleSmtpServer Smtp;

        protected ProgramFolder()
        {
            Directory.CreateDirectory(Folder);
            Reset();
            Smtp = SimpleSmtpServer.Start(SmtpPort);
        }

        void Reset()
        {
            typeof(SiteStatus).TypeInitializer.Invoke(null, null);
            SiteStatus.AppPath = Folder;
            SiteStatus.app_err = Folder + "\\error.txt";
        }

        public virtual void Dispose()
        {
            Smtp.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>A free port below 32768: SendMail reads the SMTP port with Convert.ToInt16.</summary>
        protected static int FreePort()
        {
            for (int port = new Random().Next(10000, 30000); ; port++)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>
        /// Writes config.ini: mail through the test's SMTP server to one admin, then the given
        /// key=value lines, each replacing the key it names.
        /// </summary>
        protected void WriteConfig(params string[] lines)
        {
            Dictionary<string, string> config = new Dictionary<string, string>
            {
                { "smtpEmail", "monitor@example.com|secret|127.0.0.1|" + SmtpPort + "|0" },
                { "adminEmail", "ops1@example.com" },
            };
            foreach (string line in lines)
            {
                config[line.Split('=')[0]] = line.Substring(line.IndexOf('=') + 1);
            }
            File.WriteAllLines(PathOf("config.ini"), config.Select(c => c.Key + "=" + c.Value));
        }

        /// <summary>The service as the service manager starts it.</summary>
        protected class Service : SiteStatus
        {
            public void Start()
            {
                OnStart(new string[0]);
            }
        }

        /// <summary>The start's housekeeping as OnStart runs it, over the given config.ini, from fresh state.</summary>
        protected void Start(params string[] lines)
        {
            Reset();
            WriteConfig(lines);
            SiteStatus.CleanupInstallFiles();
        }

        protected string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        protected string Read(string name)
        {
            return File.ReadAllText(PathOf(name));
        }

        protected string[] Subjects()
        {
            return Smtp.ReceivedEmail.Select(m => Parse(m).Subject).ToArray();
        }

        protected static MimeMessage Parse(SmtpMessage message)
        {
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message.Data)));
        }
    }
}
