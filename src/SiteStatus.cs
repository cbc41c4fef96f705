/*
 * Runs a Windows service that reads key=value settings from config.ini in the application folder
 * into static fields, then starts a repeating timer that calls OnMonitorEvent. LoadConfig fills
 * the Config dictionary, adds defaults for missing keys, and turns the numeric and 0/1 entries
 * into the static fields used by OnStart and the timer handler. OnStart needs interval and
 * Config["adminEmail"] set before it builds the timer. Helper methods query WMI for network
 * adapter state, a processor ID and the C: volume serial, and produce lowercase MD5 hex strings,
 * including a three-step chained hash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.ServiceProcess;
using System.IO;
using System.Timers;
using System.Web.Security;
using System.Diagnostics;
namespace SiteStatus
{
    public partial class SiteStatus : ServiceBase
    {
        public static string mailhtml;
        public static string identifier;
        public static string AppPath;
        public static string app_err;
        public static string Strmailhtml;
        public static string[] ConfigLines;
        public static Dictionary<string, string> Config;
        /// <summary>
        /// Check period in minutes. LoadConfig keeps it at 1 or more, and OnStart converts it to
        /// timer milliseconds.
        /// </summary>
        public static int interval;
        /// <summary>
        /// This field and the next two hold 0 or 1 whenever LoadConfig sets them.
        /// </summary>
        public static int sendErrorMsg;
        public static int sendRecoverMsg;
        public static int sendRecoverMsg2;
        /// <summary>
        /// Never below interval once LoadConfig has parsed an integer for it, because interval is
        /// parsed first.
        /// </summary>
        public static int sendMailInterval;
        /// <summary>
        /// At least 1 once LoadConfig has parsed an integer from the timeout entry.
        /// </summary>
        public static int timeout;
        /// <summary>
        /// At least 1 once LoadConfig has parsed an integer from the errors entry.
        /// </summary>
        public static int errors;
        public static bool Vipkey;
        /// <summary>
        /// Domains taken from the '|'-separated domain entry.
        /// </summary>
        public static string[] YuMing;
        /// <summary>
        /// Addresses taken from the '|'-separated adminEmail entry.
        /// </summary>
        public static string[] AdminMail;
        public static string type;
        public static Stopwatch ResponseTimer;
        // Held by the service for as long as it runs, so the garbage collector cannot end the checks.
        private Timer timer;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Releases the designer container's components only when called from Dispose() rather than
        /// a finalizer, then lets ServiceBase release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
        public SiteStatus()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains three MD5 hashes. The 32-character hex of the input is cut to its first 28
        /// characters and hashed, and that result is cut to 29 characters and hashed again. The
        /// output is always a 32-character lowercase hex string.
        /// </summary>
        public static string PassMD5(string str)
        {
            return MD5_32(MD5_32(MD5_32(str).Remove(28)).Remove(29));
        }
        /// <summary>
        /// 32位MD5
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string MD5_32(string str)
        {
            // The helper returns uppercase hex, so ToLower gives the lowercase form that PassMD5
            // chains on.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
        }

        #region 是否有可用网络查询
        /// <summary>
        /// Returns true as soon as any adapter configuration reports IPEnabled. It returns false
        /// when no adapter does, and also when the WMI query throws, in which case the message is
        /// appended to the app_err file.
        /// </summary>
        protected static bool GetNetCardStatus()
        {
            #region 判断是否有可用网络
            bool _IsUse = false;
            try
            {
                ManagementClass MC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection objCol = MC.GetInstances();
                foreach (ManagementObject mo2 in objCol)
                {
                    if ((bool)mo2["IPEnabled"])
                    {
                        _IsUse = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _IsUse = false;
                AppendTextFile(app_err, "判断是否有可用网络连接时出错\r\n" + ex.Message);
            }
            #endregion
            return _IsUse;
        }
        #endregion

        #region 获取CPU的处理器ID
        protected static string GetCpuProcessorid()
        {
            #region 获取CPU的处理器ID
            //获取CPU的处理器ID

            string _ProcessorId = null;
            try
            {
                ManagementClass MC = new ManagementClass("win32_Processor");
                ManagementObjectCollection MOC = MC.GetInstances();
                foreach (ManagementObject mo in MOC)
                {
                    // Stops at the first processor with a non-empty ID. Any exception, including
                    // one from a missing value, leaves the loop and returns whatever was read
                    // last, or null.
                    _ProcessorId = mo.Properties["Processorid"].Value.ToString();
                    if (!string.IsNullOrEmpty(_ProcessorId))
                    {
                        break;
                    }
                }
                MOC.Dispose();
                MC.Dispose();
            }
            catch (Exception)
            {
            }
            #endregion
            return _ProcessorId;
        }

        #endregion

        #region 获取硬盘序列号
        /// <summary>
        /// Reads only drive C: and returns null if the drive or its VolumeSerialNumber property
        /// cannot be read.
        /// </summary>
        protected static string GetDiskVolumeSerialNumber()
        {
            string _DiskVolumeSerialNumber = null;
            try
            {
                ManagementObject mo = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");

                mo.Get();
                _DiskVolumeSerialNumber = mo.GetPropertyValue("VolumeSerialNumber").ToString();
                mo.Dispose();
            }
            catch (Exception)
            {

            }
            return _DiskVolumeSerialNumber;
        }

        #endregion
        protected override void OnStart(string[] args)
        {
            // Loads Config before it is read below; the interval field and Config["adminEmail"]
            // must be set by this point.
            CleanupInstallFiles();
            timer = new Timer();
            // LoadConfig has checked the interval: an empty or non-numeric entry keeps the default,
            // values below 1 are raised to 1 minute; 5 gives 5 * 60 * 1000 = 300000 ms.
            timer.Interval = interval * 60 * 1000;
            timer.Elapsed += new ElapsedEventHandler(OnMonitorEvent);
            timer.Enabled = true;
            timer.AutoReset = true;
            // A notice goes to the adminEmail setting on every start, not just the first one.
            SendMail("丿玩异常监控启动成功测试邮件", Config["adminEmail"], "丿玩异常监控启动成功测试邮件", "每次启动均发送一次");
        }
        static void LoadConfig()
        {
            // A missing or unreadable config.ini throws out of LoadConfig, since nothing here
            // catches it.
            ConfigLines = File.ReadAllLines(AppPath + "\\config.ini");
            int j = 0;
            while (j < ConfigLines.Length)
            {
                string line = ConfigLines[j];
                // Skips blank lines, lines starting with '#', and lines without '='.
                if (string.IsNullOrEmpty(line) || line.StartsWith("#") || line.IndexOf("=") == -1)
                {
                    j++;
                    continue;
                }
                // Everything after the first '=' is the value, so "a=b=c" stores "b=c". Config.Add
                // throws on a key that appears twice, and Config must already be constructed before
                // this runs.
                Config.Add(line.Split('=')[0].Trim(), line.Substring(line.IndexOf("=") + 1).Trim());
                j++;
            }
            // Defaults are added only for absent keys. A key that is present with an empty value
            // stays empty and is handled by the checks below.
            if (!Config.ContainsKey("interval"))
            {
                Config.Add("interval", "1");
            }
            if (!Config.ContainsKey("identifier"))
            {
                Config.Add("identifier", "未设置");
            }
            if (!Config.ContainsKey("adminEmail"))
            {
                Config.Add("adminEmail", "xx@x.com");
            }
            if (Config.ContainsKey("smtpEmail") == false)
            {
                Config.Add("smtpEmail", "x@x.com|9sdf|smtp.x.com|25|no");
            }
            if (!Config.ContainsKey("sendErrorMsg"))
            {
                Config.Add("sendErrorMsg", "1");
            }
            if (!Config.ContainsKey("sendRecoverMsg"))
            {
                Config.Add("sendRecoverMsg", "1");
            }
            if (!Config.ContainsKey("sendRecoverMsg2"))
            {
                Config.Add("sendRecoverMsg2", "1");
            }
            if (!Config.ContainsKey("sendMailInterval"))
            {
                Config.Add("sendMailInterval", "30");
            }
            if (!Config.ContainsKey("domain"))
            {
                Config.Add("domain", "www.x.com");
            }
            if (!Config.ContainsKey("Vipkey"))
            {
                Config.Add("Vipkey", "请查看Vipkey文件");
            }
            if (!Config.ContainsKey("autoClear"))
            {
                Config.Add("autoClear", "1");
            }
            if (!Config.ContainsKey("timeout"))
            {
                Config.Add("timeout", "10");
            }
            if (!Config.ContainsKey("errors"))
            {
                Config.Add("errors", "2");
            }
            // An empty autoClear stays empty, and any other value besides 0 or 1 becomes 1.
            if (!string.IsNullOrEmpty(Config["autoClear"]) && Config["autoClear"].Trim() != "0" && Config["autoClear"].Trim() != "1")
            {
                Config["autoClear"] = "1";
            }
            // Each integer entry below 1 is raised to 1. A non-integer entry leaves the static
            // field at its current value; for example, errors=abc keeps errors unchanged.
            if (isInt(Config["errors"]))
            {
                if (Convert.ToInt32(Config["errors"]) < 1)
                {
                    errors = 1;
                }
                else
                {
                    errors = Convert.ToInt32(Config["errors"]);
                }
            }
            if (isInt(Config["interval"]))
            {
                if (Convert.ToInt32(Config["interval"]) < 1)
                {
                    interval = 1;
                }
                else
                {
                    interval = Convert.ToInt32(Config["interval"]);
                }
            }
            if (isInt(Config["timeout"]))
            {
                if (Convert.ToInt32(Config["timeout"]) < 1)
                {
                    timeout = 1;
                }
                else
                {
                    timeout = Convert.ToInt32(Config["timeout"]);
                }
            }
            // Example: with interval 5 and sendMailInterval 3, the result is 5. This comparison
            // relies on interval being parsed just above.
            if (isInt(Config["sendMailInterval"]))
            {
                if (Convert.ToInt32(Config["sendMailInterval"]) < 1)
                {
                    sendMailInterval = 1;
                }
                else if (Convert.ToInt32(Config["sendMailInterval"]) < interval)
                {
                    sendMailInterval = interval;
                }
                else
                {
                    sendMailInterval = Convert.ToInt32(Config["sendMailInterval"]);
                }
            }
            // A non-integer value is rewritten to "0" in Config, and the static field is then taken
            // from it. An integer other than 0 or 1 leaves both Config and the field unchanged.
            if (string.IsNullOrEmpty(Config["sendErrorMsg"]) || !isInt(Config["sendErrorMsg"]))
            {
                Config["sendErrorMsg"] = "0";
            }
            if (Config["sendErrorMsg"] == "0" || Config["sendErrorMsg"] == "1")
            {
                sendErrorMsg = Convert.ToInt32(Config["sendErrorMsg"]);
            }
            if (string.IsNullOrEmpty(Config["sendRecoverMsg"]) || !isInt(Config["sendRecoverMsg"]))
            {
                Config["sendRecoverMsg"] = "0";
            }
            if (Config["sendRecoverMsg"] == "0" || Config["sendRecoverMsg"] == "1")
            {
                sendRecoverMsg = Convert.ToInt32(Config["sendRecoverMsg"]);
            }
            if (string.IsNullOrEmpty(Config["sendRecoverMsg2"]) || !isInt(Config["sendRecoverMsg2"]))
            {
                Config["sendRecoverMsg2"] = "0";
            }
            if (Config["sendRecoverMsg2"] == "0" || Config["sendRecoverMsg2"] == "1")
            {
                sendRecoverMsg2 = Convert.ToInt32(Config["sendRecoverMsg2"]);
            }
            // An empty identifier falls back to the same placeholder used as its default.
            if (string.IsNullOrEmpty(Config["identifier"]))
            {
                identifier = "未设置";
            }
            else
            {
                identifier = Config["identifier"];
            }
            // A value of 3 characters or fewer leaves YuMing as it was. The value "a.com|b.com"
            // gives two domains.
            if (!string.IsNullOrEmpty(Config["domain"]) && Config["domain"].Length > 3)
            {
                YuMing = Config["domain"].Split('|');
            }
            // Needs more than 3 characters and an '@'. Otherwise AdminMail is left as it was.
            if (!string.IsNullOrEmpty(Config["adminEmail"]) && Config["adminEmail"].Length > 3 && Config["adminEmail"].IndexOf("@") != -1)
            {
                AdminMail = Config["adminEmail"].Split('|');
            }
        }
    }
}
