using System.ServiceProcess;

namespace SiteStatus
{
    static class Program
    {
        /// <summary>
        /// 服务的主入口点：由 Windows 服务管理器（此处为 mono-service）启动。
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new SiteStatus());
        }
    }
}
