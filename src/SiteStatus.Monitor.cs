/*
 * Monitors a list of websites, keeping per-site folders of text logs and marker files that track
 * outages across runs, and emails alerts when an outage is confirmed, persists, or ends. A
 * timer-style event calls CheckSites, which checks network availability and then hands each
 * configured site to RecordSiteIssue. RecordSiteIssue uses an errors.txt counter to count
 * consecutive failures and a "bool" marker file whose existence means an outage is confirmed. The
 * marker's creation time serves as the outage start, and its last write time as the last alert
 * time. GetTimeSpanText turns pairs of these timestamps into minute counts or readable durations.
 */
using System;
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;
using System.IO;
namespace SiteStatus
{
    public partial class SiteStatus : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Builds one log entry: the current timestamp, the monitor's identifier, the message, then
        /// a long separator line. Any "|" in the message becomes " ++ ", which the mail paths later
        /// turn into HTML line breaks.
        /// </summary>
        private static string FormatLogEntry(object msg)
        {
            msg = msg.ToString().Replace("|", " ++ ");
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return string.Format("{0} 监控点:{1} \r\n监控记录：{2}\r\n----------------------------------------------------------------------------------------------------------------------\r\n", time, identifier, msg);

        }

        private static void OnMonitorEvent(object sender, object e)
        {
            CheckSites();
        }


        /// <summary>
        /// 监控
        /// </summary>
        internal static void CheckSites()
        {
            // Without a network connection every site would look down, so the whole run is skipped
            // and only a retry note is logged.
            if (!GetNetCardStatus())
            {
                AppendTextFile(app_err, FormatLogEntry("本机没有可用的网络连接，监控将在" + interval + "分钟后重试"));
                return;
            }

            if (YuMing.Length <= 0)
            {
                return;
            }
            // Counts the sites checked, so that without Vipkey only the first non-empty entry is
            // monitored and the rest are ignored.
            int i = 0;
            foreach (string s in YuMing)
            {
                if (IsNullString(s))
                {
                    continue;
                }
                if (Vipkey)
                {
                    RecordSiteIssue(s);
                }
                else if (i == 0)
                {
                    i++;
                    RecordSiteIssue(s);
                }
            }
        }

        /// <summary>
        /// 监测时间差
        /// </summary>
        /// <returns></returns>
        public static string GetTimeSpanText(string oldtime, string newtime, int type)
        {
            DateTime t;
            TimeSpan minus;
            DateTime t1 = ParseDateTime(oldtime);
            t = ParseDateTime(newtime);
            minus = t.Subtract(t1);
            // Type 3 gives whole minutes and type 7 gives whole hours, both floored. Type 0 gives
            // the readable text below, and any other type returns null.
            if (type == 3)
            { return FloorValue(minus.TotalMinutes).ToString(); }
            else if (type == 7)
            { return FloorValue(minus.TotalHours).ToString(); }
            else if (type != 0)
            { return null; }
            // Each unit is included only when it is positive, so 1 day, 0 hours, 5 minutes and 30
            // seconds gives "1天5分30秒". A gap of under one second gives an empty string.
            string days; string hours; string minutes; string seconds;
            if (minus.Days > 0)
            {
                days = minus.Days.ToString() + "天";
            }

            else { days = ""; }
            if (minus.Hours > 0)
            { hours = minus.Hours.ToString() + "小时"; }
            else { hours = ""; }
            if (minus.Minutes > 0)
            { minutes = minus.Minutes.ToString() + "分"; }
            else { minutes = ""; }
            if (minus.Seconds > 0)
            { seconds = minus.Seconds.ToString() + "秒"; }
            else { seconds = ""; }
            return days + hours + minutes + seconds;
        }

        /// <summary>
        /// 检查网站
        /// </summary>
        /// <param name="url">域名</param>
        private static void RecordSiteIssue(string url)
        {
            bool isNormal = false;
            string logname; string sitePath; string log; string filePath; string outageLog; string bool_path; string tag; string errMsg; string errorcount;
            logname = GetHostFromUrl(url);
            // Each site gets a folder named after its host under AppPath, with one subfolder per
            // day for the daily logs. Directory creation must succeed before any file below can be
            // written.
            sitePath = AppPath + "\\" + logname + "\\";
            filePath = sitePath + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
            try
            {
                if (!DirectoryExists(sitePath))
                {
                    CreateDirectoryPath(sitePath);
                }
                if (!DirectoryExists(filePath))
                {
                    CreateDirectoryPath(filePath);
                }
            }
            catch (Exception ee)
            {
                AppendTextFile(app_err, FormatLogEntry("软件异常001:为网站 " + url + " 创建文件夹时失败。" + ee.Message));
                return;
            }
            outageLog = filePath + "/异常记录.txt";
            // The bool marker and errors.txt sit in the site folder rather than the day folder, so
            // outage state carries across midnight.
            bool_path = sitePath + "\\bool";
            log = filePath + "/监控记录.txt";
            errorcount = sitePath + "\\errors.txt";

            // CheckSite supplies both the text of the result and the health flag. Every result is
            // appended to the daily monitoring log, healthy or not.
            tag = CheckSite(url, out isNormal);
            AppendTextFile(log, tag);

            if (!isNormal)
            {
                // The marker's last write time is when an alert was last sent, and its creation
                // time is when the outage was confirmed. Both are read before the marker's
                // existence is tested.
                string lastTime = GetFileLastWriteTime(bool_path).ToString("yyyy-MM-dd HH:mm:ss");
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string startTime = GetFileCreationTime(bool_path).ToString("yyyy-MM-dd HH:mm:ss");
                errMsg = FormatLogEntry("\r\n" + url + " 发生于 " + startTime + " 的异常尚未恢复\r\n目前异常持续了 " + GetTimeSpanText(startTime, time, 0));
                // "++" and CRLF are converted to "<br/>" so the message renders as lines in an
                // HTML mail body.
                errMsg = errMsg.Replace("++", "<br/>");
                errMsg = errMsg.Replace("\r\n", "<br/>") + "<br/><br/><br/>";

                // An outage is already confirmed, so a repeat alert goes out only after at least
                // sendMailInterval minutes since the marker was last written.
                if (File.Exists(bool_path))
                {
                    int minutes = ToInt(GetTimeSpanText(lastTime, time, 3));
                    if (minutes >= sendMailInterval)
                    {
                        try
                        {
                            AppendTextFile(outageLog, tag);
                            // This comparison matches only when ReadOnly is the sole attribute set
                            // on the marker.
                            if (File.GetAttributes(bool_path) == FileAttributes.ReadOnly)
                            {
                                File.SetAttributes(bool_path, FileAttributes.Normal);
                            }
                            // Rewriting the marker updates its last write time, which restarts the
                            // sendMailInterval wait for the next repeat alert.
                            WriteTextFile(bool_path, "最近发送邮件时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        catch (Exception ex)
                        {
                            AppendTextFile(app_err, FormatLogEntry("监测网站 " + url + "|时出现软件异常6:" + ex.Message));
                        }

                        if (sendErrorMsg == 1)
                        {
                            try
                            {
                                SendMail(errMsg, Config["adminEmail"], logname + "网站异常目前持续了" + GetTimeSpanText(startTime, time, 0), logname);
                            }
                            catch (Exception ex)
                            {
                                AppendTextFile(app_err, FormatLogEntry("监测网站 " + url + "|时出现软件异常1:" + ex.Message));
                            }
                        }
                    }
                }

                // No confirmed outage yet, so this failure is counted toward the threshold in
                // errors.txt.
                if (!File.Exists(bool_path))
                {
                    if (!File.Exists(errorcount))
                    {
                        WriteTextFile(errorcount, "1");
                    }
                    else
                    {
                        string count = ReadTextFile(errorcount);
                        if (isInt(count))
                        {
                            // The outage is confirmed only once the stored count is no longer
                            // below errors. With errors = 3, failures one to three store 1, 2 and
                            // 3, and the fourth consecutive failure triggers the alert and the
                            // marker. A non-numeric count stops all progress.
                            if (ToShort(count) < errors)
                            {
                                WriteTextFile(errorcount, (ToShort(count) + 1).ToString());
                            }
                            else
                            {
                                if (!IsNullString(Config["adminEmail"]) && sendErrorMsg == 1)
                                {
                                    try
                                    {
                                        SendMail(tag.Replace("\r\n", "<br/>").Replace("++", "<br/>"), Config["adminEmail"], "监测到 " + logname + " 出现异常", logname);
                                    }
                                    catch (Exception ex)
                                    {
                                        AppendTextFile(app_err, FormatLogEntry("监测网站 " + url + "|时出现软件异常2:" + ex.ToString()));
                                    }
                                }

                                try
                                {
                                    AppendTextFile(outageLog, tag);

                                    // Creating the marker records the outage start through its
                                    // creation time. Once it exists, later failures take the
                                    // repeat-alert path above instead of this counting path.
                                    WriteTextFile(bool_path, tag);

                                }
                                catch (Exception ex)
                                {
                                    AppendTextFile(app_err, FormatLogEntry("监测网站 " + url + "|时出现软件异常8:" + ex.Message));
                                }
                            }
                        }
                    }
                }
                return;
            }

            // A healthy check clears the consecutive-failure count, so intermittent failures below
            // the threshold never raise an alert.
            if (File.Exists(errorcount))
            {
                DeleteFile(errorcount);
            }
            // Without a marker there was no confirmed outage, so there is nothing to report as
            // recovered.
            if (!File.Exists(bool_path))
            {
                return;
            }

            string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string beginTime = GetFileCreationTime(bool_path).ToString("yyyy-MM-dd HH:mm:ss");
            string recoverMsg = FormatLogEntry(beginTime + " 监测到的 " + url + " 异常已消除\r\n本次异常持续了 " + GetTimeSpanText(beginTime, nowTime, 0));
            // The marker holds either the failure text that confirmed the outage or, after a
            // repeat alert, the line recording when that mail was sent. Its contents are appended
            // to the recovery report.
            string lastError = ReadTextFile(bool_path);
            lastError = recoverMsg + "\r\n异常消除前，监测到的最后一次异常状态如下：\r\n" + lastError;

            try
            {
                if (!IsNullString(Config["adminEmail"]))
                {
                    if (sendRecoverMsg == 1)
                    {
                        SendMail(lastError.Replace("\r\n", "<br/>").Replace("++", "<br/>"), Config["adminEmail"], "监测到 " + logname + " 的异常已消除", logname);
                    }
                }
            }
            catch (Exception ex)
            {
                AppendTextFile(app_err, FormatLogEntry("监测网站 " + url + "|时出现软件异常3:" + ex.Message));
            }

            try
            {
                // FormatLogEntry already ends recoverMsg with a separator, so a second separator
                // line follows it in the outage log.
                AppendTextFile(outageLog, recoverMsg + "----------------------------------------------------------------------------------------------------------------------\r\n");
                if (File.GetAttributes(bool_path) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(bool_path, FileAttributes.Normal);
                }
                // Deleting the marker ends the outage, so the next failure starts a fresh count
                // and a new outage start time.
                DeleteFile(bool_path);
            }
            catch (Exception ey)
            {
                AppendTextFile(app_err, FormatLogEntry("监测网站 " + url + "|时出现软件异常9:" + ey.Message));
                return;
            }
        }
    }
}
