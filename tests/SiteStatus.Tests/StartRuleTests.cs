using System.IO;
using Xunit;

namespace SiteStatus.Tests
{
    public class StartRuleTests : ProgramFolder
    {
        [Fact]
        public void ConfigLoadingFillsDefaultsRaisesLowValuesAndSplitsLists()
        {
            // Zeros are raised to 1 and autoClear=7 falls back to 1. An empty identifier becomes
            // "未设置" and empty send flags read as 0.
            Start("errors=0", "interval=0", "timeout=0", "autoClear=7", "identifier=", "sendErrorMsg=", "sendRecoverMsg=", "sendRecoverMsg2=",
                "domain=a.example.com|b.example.com", "adminEmail=ops1@example.com|ops2@example.com");

            Assert.Equal("30", SiteStatus.Config["sendMailInterval"]);
            Assert.Equal("请查看Vipkey文件", SiteStatus.Config["Vipkey"]);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { SiteStatus.errors, SiteStatus.interval, SiteStatus.timeout });
            Assert.Equal("1", SiteStatus.Config["autoClear"]);
            Assert.Equal("未设置", SiteStatus.identifier);
            Assert.Equal(new[] { "a.example.com", "b.example.com" }, SiteStatus.YuMing);
            Assert.Equal(new[] { "ops1@example.com", "ops2@example.com" }, SiteStatus.AdminMail);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { SiteStatus.sendErrorMsg, SiteStatus.sendRecoverMsg, SiteStatus.sendRecoverMsg2 });

            // A sendMailInterval below interval is raised to it, so 3 becomes 5.
            Start("interval=5", "sendMailInterval=3");
            Assert.Equal(5, SiteStatus.sendMailInterval);
        }

        [Fact]
        public void EmptyIntervalStillStarts()
        {
            // An empty interval must not stop the start; the start mail is still sent.
            WriteConfig("interval=");

            new Service().Start();

            Assert.Equal(new[] { "丿玩异常监控启动成功测试邮件" }, Subjects());
        }

        [Theory]
        [InlineData("P")]
        [InlineData("D")]
        public void KeyThatDoesNotMatchLeavesTheFreeVersion(string kind)
        {
            // A key that fails to match keeps the free version without writing error.txt.
            Start("Vipkey=" + kind + new string('A', 64), "domain=www.example.com");

            Assert.False(SiteStatus.Vipkey);
            Assert.False(File.Exists(PathOf("error.txt")));
            Assert.Contains("当前版本：免费版 SN=", Read("Vipkey.txt"));
        }

        [Theory]
        [InlineData("1", false)]
        [InlineData("0", true)]
        public void CleanupDeletesOnlyFilesOffTheKeepList(string autoClear, bool strayStays)
        {
            string[] kept = { "error.txt", "软件介绍.txt", "简图.jpg", "丿玩网站异常监控.exe", "SiteStatus.exe" };
            foreach (string name in kept)
            {
                File.WriteAllText(PathOf(name), "");
            }
            File.WriteAllText(PathOf("stray.dll"), "");
            Directory.CreateDirectory(PathOf("www.example.com"));
            // Files inside site folders survive cleanup.
            File.WriteAllText(PathOf("www.example.com/errors.txt"), "1");

            Start("autoClear=" + autoClear);

            Assert.All(kept, name => Assert.True(File.Exists(PathOf(name)), name));
            Assert.True(File.Exists(PathOf("www.example.com/errors.txt")));
            // With autoClear=1 files off the keep list are deleted; with 0 they stay.
            Assert.Equal(strayStays, File.Exists(PathOf("stray.dll")));
        }

        [Theory]
        [InlineData("0", false)]
        [InlineData("1", true)]
        public void SendRecoverMsg2DecidesWhetherAStartClearsOutageMarkers(string sendRecoverMsg2, bool markerStays)
        {
            Directory.CreateDirectory(PathOf("www.example.com"));
            File.WriteAllText(PathOf("www.example.com/bool"), "");

            Start("sendRecoverMsg2=" + sendRecoverMsg2);

            // With sendRecoverMsg2=0 a start deletes outage markers; with 1 they stay.
            Assert.Equal(markerStays, File.Exists(PathOf("www.example.com/bool")));
        }

        [Fact]
        public void TimeSpanTextLeavesZeroPartsOutOrGivesWholeMinutesOrHours()
        {
            // In mode 0 zero parts are left out: 1 day 0 h 5 min 3 s gives "1天5分3秒".
            Assert.Equal("1天5分3秒", SiteStatus.GetTimeSpanText("2026-01-01 00:00:00", "2026-01-02 00:05:03", 0));
            // Mode 3 gives whole minutes: 2 h 30 min 59 s is 150. Mode 7 gives whole hours: 2.
            Assert.Equal("150", SiteStatus.GetTimeSpanText("2026-01-01 00:00:00", "2026-01-01 02:30:59", 3));
            Assert.Equal("2", SiteStatus.GetTimeSpanText("2026-01-01 00:00:00", "2026-01-01 02:30:59", 7));
        }
    }
}
