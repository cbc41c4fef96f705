using System.IO;
using System.Text;
using System.ServiceProcess;

namespace SiteStatus
{
    public partial class SiteStatus : ServiceBase
    {
        /// <summary>
        /// Rebuilds the help text line by line. AppendLine ends each line with the platform
        /// newline, which is CRLF on Windows.
        /// </summary>
        private static void WriteReadme()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("    《丿玩网站异常监控》简介 ：");
            sb.AppendLine("    -------------------------------------------------------------------------------------------------------------------------");
            sb.AppendLine("    《丿玩网站异常监控》能够在任意电脑上同时监控多个任意类型网站的线路及运行状况，软件绿色安全，是一个Windows服务软件，只需运行 \"丿玩网站异常监控\" 按提示安装成windows服务即可运行，软件具有：高效，稳定，易设置，绿色安静，易装易删，配置简单，功能全面的特点。2014版更新修复了部分BUG和性能优化，另外取消了.net2版本，只保留.net4版本，使用本软件前请先安装.NET Framework 4.0");
            sb.AppendLine("  ");
            sb.AppendLine("    能够检测到的网站异常状况包括：");
            sb.AppendLine("    1.网站打开慢，网站不能访问，或者网站间断性打开慢或不能访问之类的网络或线路质量异常");
            sb.AppendLine("    2.网站服务器不在线，或者网站出现301，500，400，404，403 等等各种非正常状态。 ");
            sb.AppendLine("  ");
            sb.AppendLine("    ");
            sb.AppendLine("    ");
            sb.AppendLine("    《丿玩网站异常监控》提供的功能：");
            sb.AppendLine("    -------------------------------------------------------------------------------------------------------------------------");
            sb.AppendLine("    1.监测网站线路质量");
            sb.AppendLine("    2.监测网站线路是否通畅");
            sb.AppendLine("    3.监测网站的响应信息是否正常");
            sb.AppendLine("    4.监测网站URL是否可以正常访问");
            sb.AppendLine("    5.监测网站URL访问是否被阻断或劫持");
            sb.AppendLine("    6.监测网站是否出现404，500，403等各种问题");
            sb.AppendLine("    7.监测网站服务器是否正常提供服务");
            sb.AppendLine("    8.监测到网站异常时，可实时将网站异常信息发到一个或多个管理员邮箱（设置1个手机邮箱，外出时即可第一时间获得网站异常通知）");
            sb.AppendLine("    9.监测到网站异常消除时，可实时将网站异常消除信息发到一个或多个管理员邮箱 ");
            sb.AppendLine("    10.软件可安装在任意电脑上，同时监控一个或N个网站（建议安装在24小时网络联通的电脑上）");
            sb.AppendLine("    11.免费版可监控一个网站，获取单机版VIPkey或网址版Vipkey后可同时监控多个网站。（见软件运行后生成的 Vipkey.txt ) ");
            sb.AppendLine("    12.专人维护BUG (support@mail.example)，及时修复发布更新，官方下载连接 http://www.demo-site.example/down/101.html ");
            sb.AppendLine("    13.2012/3/18添加网站载入速度毫秒级监控记录。(众所周知，ping不能真实反应网站速度，网页载入速度才是真正的网站速度) ");
            sb.AppendLine("    14.2012/3/30添加网站异常确认次数，仅当异常连续产生指定次数才被视为网站出现异常，有效排除线路不佳时的误报");
            sb.AppendLine("    15.更多后续功能正在开发中。 ");
            sb.AppendLine("    ");
            sb.AppendLine("    ");
            sb.AppendLine("  ");
            sb.AppendLine("    《丿玩网站异常监控》目录文件详解 ：");
            sb.AppendLine("    -------------------------------------------------------------------------------------------------------------------------");
            sb.AppendLine("    假设在config.ini 指定的监控网站是 http://www.demo-site.example 则文件结构如下： ");
            sb.AppendLine("    config.ini 配置文件，监控网站，异常接收发送邮箱均在此设置，若不存该文件将由 SiteStatus.exe 重启时自动生成。 ");
            sb.AppendLine("    error.txt 《丿玩网站异常监控》运行过程自身产生的错误将记录在此 ");
            sb.AppendLine("    /www.demo-site.example 监控网站目录:由软件根据 config.ini 文件生成，并记录该网站的异常状态 ");
            sb.AppendLine("    /www.demo-site.example/异常记录.txt 网站异常记录文件，记录一条异常开始时间+一条异常恢复时间，成双成对出现。 ");
            sb.AppendLine("    /www.demo-site.example/监控记录.txt  网站临控记录文件，每一次监控记录均保留，长期使用若文件过大，可删除，软件会在自动重建 ");
            sb.AppendLine("  ");
            sb.AppendLine("    ");
            sb.AppendLine("    ");
            sb.AppendLine("    安装或删除《丿玩网站异常监控》 ：");
            sb.AppendLine("    -------------------------------------------------------------------------------------------------------------------------");
            sb.AppendLine("    使用主目录下的“丿玩网站异常监控” 进行安装删除 ");
            sb.AppendLine("  ");
            sb.AppendLine("    ");
            sb.AppendLine("    ");
            sb.AppendLine("    如何配置《丿玩网站异常监控》监控信息：");
            sb.AppendLine("    -------------------------------------------------------------------------------------------------------------------------");
            sb.AppendLine("    安装好软件后，运行主目录下的“丿玩网站异常监控” 根据选项启动《丿玩网站异常监控》服务，服务首次启动后会自动在软件目录下生成初始化配置文件 config.ini ,按该文件中的说明修改好配置信息，然后先停止再重启《丿玩网站异常监控》服务即可生效,。 ");
            sb.AppendLine("    也可以在CMD下启动服务： net stat SiteStatus");
            sb.AppendLine("    或在CMD下停止服务: net stop SiteStatus ");
            sb.AppendLine("  《丿玩网站异常监控》服务启动后可以关闭“丿玩网站异常监控”所有窗口界面，服务会自动在后台进行监控，要停止监控，请运行“丿玩网站异常监控”按提示操作即可 ");
            sb.AppendLine("     ");
            sb.AppendLine("  ");

            // WriteAllText overwrites the help file on every call. Any user edits to it are lost.
            File.WriteAllText(AppPath + "\\软件说明.txt", sb.ToString());
            // Setting Length to zero empties the builder after its text has been written.
            sb.Length = 0;
        }

        /// <summary>
        /// Startup housekeeping in a fixed order: create config if needed, load it, write the
        /// Vipkey report, clear markers, prune files, then load the template.
        /// </summary>
        internal static void CleanupInstallFiles()
        {
            // CreateConfig runs only when config.ini is absent, so an existing configuration is
            // never overwritten.
            if (!File.Exists(AppPath + "\\config.ini"))
                CreateConfig();

            // LoadConfig and txt run before the cleanup on every start, whether or not
            // config.ini existed.
            LoadConfig();
            txt();

            // Marker files are cleared only when sendRecoverMsg2 is zero, so that no recovery mail
            // goes out for an outage that ended while the service was stopped. Any other value
            // leaves every marker in place.
            if (sendRecoverMsg2 == 0)
            {
                string[] dirs = Directory.GetDirectories(AppPath);

                foreach (string dir in dirs)
                {
                    // The same "bool" marker that RecordSiteIssue writes in each site folder.
                    // Existing markers are deleted; missing ones are skipped.
                    if (File.Exists(dir + "\\bool"))
                        File.Delete(dir + "\\bool");
                }
            }

            // The bulk delete runs only when autoClear is exactly the string "1". Any other value,
            // such as "true" or " 1", skips it.
            if (Config["autoClear"] == "1")
            {
                string[] files = Directory.GetFiles(AppPath);

                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    // Files not on this keep-list are deleted from the install folder. Subfolders
                    // are never touched, because Directory.GetFiles returns files only, so each
                    // site's record folder survives.
                    if (name == "config.ini"
                        || name == "软件介绍.txt"
                        || name == "软件说明.txt"
                        || name == "Vipkey.txt"
                        || name == "error.txt"
                        || name == "丿玩网站异常监控.bat"
                        || name == "丿玩网站异常监控.exe"
                        || name == "简图.jpg"
                        || name == "SiteStatus.exe")
                        continue;
                    else
                        File.Delete(file);
                }
            }

            // The menu batch file and the help text are written after the cleanup, so this pass
            // does not remove them.
            WriteMenuBatchFile();
            WriteReadme();
            // The mail template loads last, after all files have been created or deleted.
            Strmailhtml = BuildMailHtml();
        }
    }
}
