using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace SiteStatus.Tests
{
    /// <summary>The checks as the timer runs them (CheckSites), against a site on this machine.</summary>
    public class CheckTests : ProgramFolder
    {
        readonly HttpListener site = new HttpListener();
        readonly string host = "127.0.0.1:" + FreePort();
        /// <summary>What the site answers at "/"; 302 redirects to "/moved", which answers 200.</summary>
        int status = 200;

        public CheckTests()
        {
            site.Prefixes.Add("http://" + host + "/");
            site.Start();
            site.BeginGetContext(Answer, null);
        }

        void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                // EndGetContext throws once Dispose has closed the listener; the handler then
                // returns without listening again.
                context = site.EndGetContext(result);
            }
            catch (Exception)
            {
                return;
            }
            // Listening resumes before the reply, so the request that follows a redirect to
            // "/moved" is also accepted.
            site.BeginGetContext(Answer, null);
            if (status == 302 && context.Request.Url.AbsolutePath == "/")
            {
                context.Response.Redirect("/moved");
            }
            else
            {
                // "/moved" always answers 200, so a followed redirect ends in success and only the
                // address mismatch is logged.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/moved" ? 200 : status;
            }
            context.Response.Close();
        }

        public override void Dispose()
        {
            site.Close();
            base.Dispose();
        }

        string Site(string name)
        {
            return PathOf(host + "/" + name);
        }

        [Theory]
        [InlineData(200, "网站正常:响应时间 ")]
        [InlineData(302, "监测网址与网站实际返回的网址不一致")]
        public void CheckIsLoggedInTheDaysRecordWithoutMail(int answer, string logged)
        {
            status = answer;
            Start("domain=" + host);

            SiteStatus.CheckSites();

            Assert.Contains(logged, Read(host + "/" + DateTime.Now.ToString("yyyy-MM-dd") + "/监控记录.txt"));
            Assert.Empty(Smtp.ReceivedEmail);
        }

        [Fact]
        public void OutageIsCountedThenMailedAndItsRecoveryMailed()
        {
            string outages = DateTime.Now.ToString("yyyy-MM-dd") + "/异常记录.txt";
            Start("domain=" + host, "errors=2");
            status = 500;
            // One failure followed by a success deletes the count in errors.txt.
            SiteStatus.CheckSites();
            status = 200;
            SiteStatus.CheckSites();
            Assert.False(File.Exists(Site("errors.txt")));

            status = 500;
            // With errors=2, the first two failures in a row are counted without a mail, and the
            // third sends one.
            SiteStatus.CheckSites();
            SiteStatus.CheckSites();
            Assert.Equal("2", File.ReadAllText(Site("errors.txt")));
            Assert.Empty(Smtp.ReceivedEmail);
            Assert.False(File.Exists(Site(outages)));

            SiteStatus.CheckSites();
            Assert.Equal(new[] { "监测到 " + host + " 出现异常" }, Subjects());
            // The "bool" file marks an outage that has already been mailed.
            Assert.True(File.Exists(Site("bool")));
            Assert.Contains("具体异常", File.ReadAllText(Site(outages)));

            status = 200;
            // Recovery sends one more mail, logs the recovery and removes the marker.
            SiteStatus.CheckSites();
            Assert.Equal(2, Subjects().Length);
            Assert.Contains("监测到 " + host + " 的异常已消除", Subjects());
            Assert.Contains("异常已消除", File.ReadAllText(Site(outages)));
            Assert.False(File.Exists(Site("bool")));
        }

        [Fact]
        public void RepeatAlertWaitsSendMailIntervalSinceTheMarkerWasWritten()
        {
            Start("domain=" + host, "sendMailInterval=10");
            Directory.CreateDirectory(PathOf(host));
            File.WriteAllText(Site("bool"), "");
            status = 500;

            // The marker was just written, so the repeat alert is not yet due.
            SiteStatus.CheckSites();
            Assert.Empty(Smtp.ReceivedEmail);

            // Backdating the marker by exactly sendMailInterval minutes makes the alert due. The
            // second check sends nothing, so sending renews the wait.
            File.SetLastWriteTime(Site("bool"), DateTime.Now.AddMinutes(-10));
            SiteStatus.CheckSites();
            SiteStatus.CheckSites();
            Assert.StartsWith(host + "网站异常目前持续了", Assert.Single(Subjects()));
        }

        [DllImport("libc")]
        static extern int unshare(int flags);

        [Fact]
        public void WithoutNetworkNoSiteIsCheckedAndTheErrorLogKeepsItsEarlierRecords()
        {
            Start("domain=" + host);
            File.WriteAllText(PathOf("error.txt"), "earlier\r\n");
            // The pass runs on a thread of its own in a new network namespace (CLONE_NEWNET, as root), where no adapter has an address.
            int unshared = -1;
            Thread pass = new Thread(() => { if ((unshared = unshare(0x40000000)) == 0) SiteStatus.CheckSites(); });
            pass.Start();
            pass.Join();

            // A nonzero result means the pass never ran, and the assertions below would prove
            // nothing.
            Assert.Equal(0, unshared);
            Assert.StartsWith("earlier", Read("error.txt"));
            Assert.Contains("本机没有可用的网络连接", Read("error.txt"));
            // A site folder is only created when that site is checked.
            Assert.False(Directory.Exists(PathOf(host)));
        }

        [Fact]
        public void WithoutVipkeyOnlyTheFirstSiteIsChecked()
        {
            // Port 1 is the second site; it must stay unchecked without a Vipkey.
            Start("domain=" + host + "|127.0.0.1:1");

            SiteStatus.CheckSites();

            Assert.True(Directory.Exists(PathOf(host)));
            Assert.False(Directory.Exists(PathOf("127.0.0.1:1")));
        }

        [Fact]
        public void SendMailDropsBadAddressesAndLogsARefusedServer()
        {
            Start();
            // Entries that are not addresses are dropped. The second call has no valid address
            // left and sends nothing.
            SiteStatus.SendMail("body", "not an address|ops2@example.com", "subject", host);
            SiteStatus.SendMail("body", "not an address|", "subject", host);
            Assert.Equal("ops2@example.com", Assert.Single(Assert.Single(Smtp.ReceivedEmail).ToAddresses).Address);

            // Nothing listens on the fresh port, so the refused connection is logged to error.txt
            // and not thrown.
            Start("smtpEmail=monitor@example.com|secret|127.0.0.1|" + FreePort() + "|0");
            SiteStatus.SendMail("body", "ops1@example.com", "subject", host);
            Assert.Contains("发送" + host + "异常提醒邮件时出错", Read("error.txt"));
        }
    }
}
