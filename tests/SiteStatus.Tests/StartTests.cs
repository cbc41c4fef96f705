using System.IO;
using System.Linq;
using Xunit;

namespace SiteStatus.Tests
{
    public class StartTests : ProgramFolder
    {
        [Fact]
        public void FirstStartWritesConfigLicenceReportMenuAndHelpIntoTheProgramFolder()
        {
            // In an empty folder, the first start writes exactly these four files.
            SiteStatus.CleanupInstallFiles();

            string config = Read("config.ini");
            foreach (string key in new[] { "interval", "errors", "timeout", "identifier", "adminEmail", "smtpEmail", "sendErrorMsg", "sendRecoverMsg", "sendRecoverMsg2", "sendMailInterval", "domain", "Vipkey", "autoClear" })
            {
                Assert.Contains("\n" + key + "=", config);
            }
            Assert.Contains("当前版本：免费版 SN=", Read("Vipkey.txt"));
            Assert.Contains("net start \"SiteStatus\"", Read("丿玩网站异常监控.bat"));
            Assert.Contains("《丿玩网站异常监控》简介", Read("软件说明.txt"));
            // Ordinal ordering keeps the comparison independent of the culture's sorting of the
            // Chinese names.
            Assert.Equal(new[] { "Vipkey.txt", "config.ini", "丿玩网站异常监控.bat", "软件说明.txt" },
                Directory.GetFileSystemEntries(Folder).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
        }

        [Fact]
        public void OnStartMailsEveryAdminAndDeletesStrayFiles()
        {
            WriteConfig("adminEmail=ops1@example.com|ops2@example.com", "interval=10000");
            File.WriteAllText(PathOf("stray.dll"), "");

            new Service().Start();

            Assert.False(File.Exists(PathOf("stray.dll")));
            // One start mail is sent to all admins together, not one mail per admin.
            Assert.Equal(new[] { "丿玩异常监控启动成功测试邮件" }, Subjects());
            Assert.Equal(new[] { "ops1@example.com", "ops2@example.com" }, Smtp.ReceivedEmail[0].ToAddresses.Select(a => a.Address));
        }
    }
}
