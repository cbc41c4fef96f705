/*
 * Builds a Windows batch script for an interactive console menu that installs, starts, stops,
 * uninstalls and sets the start mode of the "SiteStatus" Windows service, and can also show a
 * file-layout help page and open config.ini. The whole script is assembled line by line in a
 * StringBuilder and written once into the application folder. Inside the script, each numbered
 * choice jumps to a label, and each label block ends by returning to :menu or jumping to :s8,
 * which closes the window.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace SiteStatus
{
    public partial class SiteStatus : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// NoInlining stops the JIT from merging this method into its caller, so it always runs as
        /// its own stack frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMenuBatchFile()
        {
            // Each AppendTextLine call adds one line of the script, in call order, so the order of
            // these calls is the order in which cmd.exe reads the lines.
            StringBuilder builder = new StringBuilder();

            AppendTextLine(builder, "echo off");
            AppendTextLine(builder, "title 《丿玩网站异常监控》由 www.ValleRix.com 开发，捐赠作者可获Vipkey哦亲，支付宝账号 payee@mail.example");
            // :menu is the target of every "goto menu", so after each action the screen is cleared
            // and the full menu is printed again.
            AppendTextLine(builder, ":menu");
            AppendTextLine(builder, "cls");
            AppendTextLine(builder, "echo.           ");
            AppendTextLine(builder, "echo.           ");
            AppendTextLine(builder, "echo.         《丿玩网站异常监控》自助安装/删除/启动/停止：主菜单");
            AppendTextLine(builder, "echo.           ");
            AppendTextLine(builder, "echo.          ===========================================================");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          1、安装 《丿玩网站异常监控》");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo          2、启动 《丿玩网站异常监控》");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          3、停止 《丿玩网站异常监控》");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          4、删除 《丿玩网站异常监控》");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          5、查看 《丿玩网站异常监控》 文件/目录介绍（查异常记录请看软件所在目录下的相应域名文件夹）");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          6、开机自动运行《丿玩网站异常监控》（推荐)");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          7、禁止开机自动运行《丿玩网站异常监控》");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          8、打开配置文件 config.ini 配置监控参数以及异常邮件发送接收等信息");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          9、关闭本窗口（关闭本窗口不影响软件正常运行，要停止或删除软件请选3或4）");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.          ===========================================================");
            AppendTextLine(builder, "echo.");
            // Empty strings only add blank lines between sections of the script and have no effect
            // when it runs.
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");
            AppendTextLine(builder, ":cl");
            AppendTextLine(builder, "echo.");
            // set /p leaves c as it was when Enter is pressed alone, so it is emptied first.
            AppendTextLine(builder, "set c=");
            // The prompt's leading spaces are part of the batch line and do not change what set /p
            // stores in c.
            AppendTextLine(builder, "          set /p c=           请选择要进行的操作，输入 1-8 对应的数字，然后按回车: ");
            // Only the first character of the input is kept, so "12" becomes "1" and runs the
            // install branch. The emptiness guard stops the substring syntax from running on an
            // empty c, so a bare Enter falls through to the invalid-choice message.
            AppendTextLine(builder, "IF NOT \"%c%\"==\"\" SET c=%c:~0,1%");
            // Choice numbers do not match label numbers: 1→s3 install, 2→s1 start, 3→s2 stop, 4→s4
            // uninstall, 5→s5 help, 6→s6 auto start, 7→s7 manual start, 8→s9 open config, 9→s8
            // exit. Keep this table in sync with the menu text.
            AppendTextLine(builder, "if /i \"%c%\"==\"1\" goto s3");
            AppendTextLine(builder, "if /i \"%c%\"==\"2\" goto s1");
            AppendTextLine(builder, "if /i \"%c%\"==\"3\" goto s2");
            AppendTextLine(builder, "if /i \"%c%\"==\"4\" goto s4");
            AppendTextLine(builder, "if /i \"%c%\"==\"5\" goto s5");
            AppendTextLine(builder, "if /i \"%c%\"==\"6\" goto s6");
            AppendTextLine(builder, "if /i \"%c%\"==\"7\" goto s7");
            AppendTextLine(builder, "if /i \"%c%\"==\"8\" goto s9");
            AppendTextLine(builder, "if /i \"%c%\"==\"9\" goto s8");
            // Reached only when c matched none of 1–9, for example a letter or an empty entry.
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo          选择无效，请重新输入");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s1");
            AppendTextLine(builder, "echo.");
            // The quoted name must equal the service name that the installer registers, otherwise
            // net start reports that the service is not found. After a start the script exits
            // through :s8 instead of returning to the menu.
            AppendTextLine(builder, "net start \"SiteStatus\"");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo.  按任意键退出本窗口(退出本窗口不影响软件在后台监控网站）");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto s8");
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s2");
            AppendTextLine(builder, "echo.");
            // Stopping returns to the menu, so the user can pick another action in the same
            // window.
            AppendTextLine(builder, "net stop \"SiteStatus\"");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo.  按任意键返回主菜单》");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s3");
            AppendTextLine(builder, "echo.");
            // The .NET 4 InstallUtil is preferred over the 2.0 one. If either is found, control
            // leaves by goto. The echo, net start and pause lines below therefore run only when
            // neither framework folder exists.
            AppendTextLine(builder, "if exist \"%windir%\\Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe\" (goto s34) else if exist \"%windir%\\Microsoft.NET\\Framework\\v2.0.50727\\InstallUtil.exe\" (goto s32)  else echo. 未找到 .Net framework2或4的安装目录，请在微软官网下载 .Net framework4 安装后重试");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "net start SiteStatus");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  按任意键返回主菜单》");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s32");
            // %cd% makes the copies depend on the current directory, so the script must be run
            // from the application folder that holds the vallerix subfolder. The A executables are
            // installed on the 2.0 path and the B executables on the 4.0 path.
            AppendTextLine(builder, "copy \"%cd%\\vallerix\\SiteStatusA.exe\" \"%cd%\\SiteStatus.exe\"");
            AppendTextLine(builder, "copy \"%cd%\\vallerix\\ValleRixSiteStateA.exe\" \"%cd%\\丿玩网站异常监控.exe\"");
            // InstallUtil is given a relative path, which again depends on %cd%, and registers
            // SiteStatus.exe as a service before net start runs.
            AppendTextLine(builder, "\"%windir%\\Microsoft.NET\\Framework\\v2.0.50727\\InstallUtil.exe\" \"SiteStatus.exe\"");
            AppendTextLine(builder, "net start SiteStatus");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.若软件安装成功，则按任意键将退出本窗口并打开软件配置文件 config.ini ，修改好配置后重启软件即可生效");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            // A bare file name as a command makes cmd open config.ini with the program associated
            // with .ini files, after the user has pressed a key.
            AppendTextLine(builder, "config.ini");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "goto s8");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s34");
            // Same install steps as :s32, but with the B executables and the .NET 4 InstallUtil.
            AppendTextLine(builder, "copy \"%cd%\\vallerix\\SiteStatusB.exe\" \"%cd%\\SiteStatus.exe\"");
            AppendTextLine(builder, "copy \"%cd%\\vallerix\\ValleRixSiteStateB.exe\" \"%cd%\\丿玩网站异常监控.exe\"");
            AppendTextLine(builder, "\"%windir%\\Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe\" \"SiteStatus.exe\"");
            AppendTextLine(builder, "net start SiteStatus");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.若软件安装成功，则按任意键将退出本窗口并打开软件配置文件 config.ini ，修改好配置后重启软件即可生效");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "config.ini");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "goto s8");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s4");
            AppendTextLine(builder, "echo.");
            // Uninstall uses InstallUtil /u with the same v4-then-v2 preference as install. The
            // completion message below prints even when neither framework was found.
            AppendTextLine(builder, "if exist \"%windir%\\Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe\" (\"%windir%\\Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe\" /u SiteStatus.exe) else if exist \"%windir%\\Microsoft.NET\\Framework\\v2.0.50727\\InstallUtil.exe\" (\"%windir%\\Microsoft.NET\\Framework\\v2.0.50727\\InstallUtil.exe\" /u SiteStatus.exe)  else echo. 未找到 .Net framework2或4的安装目录，请在微软官网下载 .Net framework4 安装后重试");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.  软件删除操作已完成");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.  按任意键返回主菜单》");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s5");
            // The help page only prints a fixed sample layout. It does not read config.ini or list
            // the real folders.
            AppendTextLine(builder, "echo.   假设在 config.ini 指定的监控网站是 www.vallerix.com 则文件结构如下：");
            AppendTextLine(builder, "echo.   ");
            AppendTextLine(builder, "echo.   主目录：");
            AppendTextLine(builder, "echo.   ----------------------------------------------------------------------------------------------");
            AppendTextLine(builder, "echo.   ValleRix.exe 主程序");
            AppendTextLine(builder, "echo.   config.ini 由程序初次启动时生成的软件配置文件：监控网站，发送邮箱等所有配置在此修改，修改后请重启软件即可生效。");
            AppendTextLine(builder, "echo.   软件说明.txt 《丿玩网站异常监控》说明介绍");
            AppendTextLine(builder, "echo.   error.txt 《丿玩网站异常监控》运行过程软件捕获的错误将记录在此");
            AppendTextLine(builder, "echo.   ");
            AppendTextLine(builder, "echo.   子目录：");
            AppendTextLine(builder, "echo.   ----------------------------------------------------------------------------------------------");
            AppendTextLine(builder, "echo.   /www.meldano.com 监控网站目录，由PieWan.exe 根据 config.ini 文件生成，用于保存该网站的监控记录");
            AppendTextLine(builder, "echo.   /www.meldano.com/异常记录.txt 网站异常记录文件，记录了该网站的详细异常信息，可删除");
            AppendTextLine(builder, "echo.   /www.meldano.com/监控记录.txt  网站监控记录文件，每一次监控记录均保留，可删除");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo.  按任意键返回主菜单》");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s6");
            AppendTextLine(builder, "echo.");
            // sc needs a space after "start=". AUTO makes the service start with Windows.
            AppendTextLine(builder, "sc config \"SiteStatus\" start= AUTO");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo.  按任意键返回主菜单》");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s7");
            AppendTextLine(builder, "echo.");
            // DEMAND sets the service to manual start, so it no longer starts with Windows but can
            // still be started with choice 2.
            AppendTextLine(builder, "sc config \"SiteStatus\" start= DEMAND");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "echo. ");
            AppendTextLine(builder, "echo.  按任意键返回主菜单》");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");

            // exit ends the cmd session, which closes the console window when the script was
            // opened by double-clicking.
            AppendTextLine(builder, ":s8");
            AppendTextLine(builder, "echo.");
            AppendTextLine(builder, "exit");
            AppendTextLine(builder, "");

            AppendTextLine(builder, ":s9");
            // Opens config.ini only if it exists in the current directory. Otherwise it prints a
            // hint and returns to the menu after a key press.
            AppendTextLine(builder, "if exist config.ini (config.ini) else echo. 未找到配置文件config.ini 请启动《丿玩网站异常监控》后重试，如果软件安装未成功，请删除后再次安装。");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "pause");
            AppendTextLine(builder, "echo.  ");
            AppendTextLine(builder, "goto menu");
            AppendTextLine(builder, "");

            // Writes the finished script next to the application. cmd.exe reads batch files as
            // bytes in the console code page, so the encoding passed here decides whether the
            // Chinese menu text and the copy target name come out readable.
            WriteTextFileWithEncoding(ConcatPaths(AppPath, "\\丿玩网站异常监控.bat"), builder.ToString(), GetDefaultEncoding());
            // Empties the builder only after its text has been handed to the file writer.
            SetBuilderLength(builder, 0);
        }
    }
}
