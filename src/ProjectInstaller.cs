using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SiteStatus
{
    /// <summary>
    /// InstallUtil SiteStatus.exe 用它把服务安装为 SiteStatus（菜单批处理文件用此名称启动、停止、配置服务）。
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// The service runs as LocalSystem, so installing asks for no account or password.
        /// </summary>
        public ProjectInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // This name must stay equal to the one the menu batch file passes to net start and net
            // stop.
            serviceInstaller.ServiceName = "SiteStatus";
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
