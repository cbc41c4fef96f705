/*
 * Checks a web address over HTTP and sends alert mail, as part of a Windows service class.
 * CheckSite requests the address, times the request with the shared ResponseTimer and returns a
 * status text along with a flag marking a normal result. BuildMailHtml produces an HTML template
 * with {p:title} and {p:body} placeholders, and SendMail fills them and sends the mail through the
 * SMTP settings in Config["smtpEmail"]. The string checks isNull, isEmail and isInt and the host
 * extractor GetHostFromUrl are small static helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Management.Instrumentation;
using System.Threading;
using System.Net.Mail;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace SiteStatus
{
    public partial class SiteStatus : ServiceBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CheckSite(string url, out bool isNormal)
        {
            Uri uri = null;
            string result = null;
            HttpWebRequest request;
            HttpWebResponse response;
            if (url.IndexOf("//") < 0)
            {
                uri = new Uri("http://" + url);
            }
            else
            {
                uri = new Uri(url);
            }
            result = "";
            // Cleared before the try, so every exception path leaves the flag false.
            isNormal = false;
            try
            {
                // ResponseTimer is a shared static, so it is reset before each check. It measures
                // only from request creation until GetResponse returns.
                ResponseTimer.Reset();
                ResponseTimer.Start();
                request = (HttpWebRequest)HttpWebRequest.Create(uri);
                request.AllowAutoRedirect = true;
                request.KeepAlive = false;
                // timeout is in seconds and the request wants milliseconds: a timeout of 10 gives
                // 10000.
                request.Timeout = timeout * 1000;
                request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0; SLCC2; .NET CLR 2.0.50727; .NET4.0E; .NET4.0C; .NET CLR 3.5.30729; .NET CLR 3.0.30729)";
                // HttpWebRequest throws a WebException for error statuses such as 404 or 500, so
                // those reach the catch block and not the non-200 branch below.
                response = (HttpWebResponse)request.GetResponse();
                ResponseTimer.Stop();
                if ((int)response.StatusCode == 200)
                {
                    // request.Address is the final URI after any automatic redirects, so a
                    // redirect to another address than the one requested makes the check not
                    // normal even on a 200 response.
                    if (request.Address.Equals(uri))
                    {
                        isNormal = true;
                        result = "网站正常:响应时间 " + ResponseTimer.ElapsedMilliseconds + "毫秒  -----  监控网站:" + url + " 服务器返回地址:" + request.Address;
                    }
                    else
                    {
                        isNormal = false;
                        result = "监测到 " + url + " 出现异常\r\n具体异常：监测网址与网站实际返回的网址不一致监控网址:" + url + "  服务器返回地址:" + request.Address;
                    }
                }
                else
                {
                    // Only statuses that come back without throwing and are not 200 land here, for
                    // example 204.
                    isNormal = false;
                    result = "网站异常:响应时间 " + ResponseTimer.ElapsedMilliseconds + "毫秒\r\n监测到 " + url + " 出现异常\r\n具体异常：" + (int)response.StatusCode + " " + response.StatusDescription + "\r\n监控网站:" + url + "  服务器返回地址:" + request.Address;
                }
                // A response that did not throw is closed here; the one that an error status throws
                // with is closed in the catch below.
                response.Close();
            }
            catch (Exception ex) {
                // An error status arrives as a WebException that carries the response, which must
                // be closed to release the connection.
                WebException webError = ex as WebException;
                if (webError != null && webError.Response != null)
                {
                    webError.Response.Close();
                }

                // The exception message is compared with one fixed text. Only on an exact match
                // does the result gain an extra hint about the timeout setting in config.ini.
                if (ex.Message.Equals("操作超时"))
                {
                    isNormal = false;
                    result = "监测到 " + url + " 出现异常\r\n具体异常：" + ex.Message + "\r\n异常解决：可尝试将配置文件config.ini中的timeout时间改长一些以解决网络状况不佳时的监控超时异常";
                }
                else
                {
                    isNormal = false;
                    result = "监测到 " + url + " 出现异常\r\n具体异常：" + ex.Message;
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildMailHtml()
        {
            // The {p:title} and {p:body} markers are filled in later by SendMail's Replace calls.
            // identifier and type are read when this runs, so later changes to them do not reach
            // an already built template.
            StringBuilder sb = new StringBuilder();
            string result;
            sb.Append("<!DOCTYPE HTML>");
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append("<meta charset=\"utf-8\">");
            sb.Append("<title>监控点:"+ identifier +" 发来的 《示例网站异常监控2014》"+type+"邮件</title>");
            sb.Append("</head>");
            sb.Append("<body>");
            sb.Append("<div id=\"all\"> <a href=\"http://www.monitor-vendor.example\" target=\"_blank\">");
            sb.Append("<div id=\"logo\"></div></a>");
            sb.Append("<div id=\"www\">监控点:" + identifier + " 发来的监控邮件(" + type + ")</div>");
            sb.Append("</div>");
            sb.Append("<div id=\"title\">{p:title} </div>");
            sb.Append("<div id=\"mailbody\">{p:body}</div>");
            sb.Append("<div id=\"footd\"><a href=\"http://www.monitor-vendor.example\" target=\"_blank\">《示例网站异常监控2014》<strong>" + type + "</strong> By www.monitor-vendor.example 示例作者</a>  <a href=\"http://shop.monitor-vendor.example\" target=\"_blank\" title=\"点击前往淘宝购买\">BUG,支付宝捐赠获取Vipkey 请联系support@monitor-vendor.example >></a> </div>");
            sb.Append("<style type=\"text/css\">");
            sb.Append("* {padding:0px;margin:0px;font-size:12px;font-family:Microsoft Yahei,Verdana,Simsun;color:#444;}");
            sb.Append("#all{ display:block;margin:0px auto; margin-top:20px;width:640px; height:50px;border:0px solid #ccc; overflow:hidden; position:relative;}");
            sb.Append("#logo{ display:none;float:left;width:150px; height:50px; border:0px solid #ccc; background-image:url(); background-repeat:no-repeat;}");
            sb.Append("#www{display:block; float:right;width:400px; height:20px; border:0px solid #ccc; color:#ff0000; text-align:right; overflow:hidden; margin-top:29px;}");
            sb.Append("#title{display:block;margin:0px auto;width:600px; height:30px; line-height:30px; font-weight:bold; border:1px dotted #ccc; padding-left:20px; padding-right:20px;background-color:#CCCCCC; background-image:url(http://www.monitor-vendor.example/css/index/headerLbgLine.gif); background-repeat:repeat-x; border-bottom:0px; margin-top:10px;font-size:14px;}");
            sb.Append("#mailbody{display:block;margin:0px auto;width:600px; height:auto; min-height:100px; border:1px dashed #ccc; padding:20px; font-size:12px;}");
            sb.Append("#footd a{display:block;margin:0px auto;width:600px; height:auto; line-height:30px; color:#ff6600; text-align:center;  border:0px solid #ccc;padding-left:20px; padding-right:20px; text-decoration:none;}");
            sb.Append("body a{text-decoration:none;font-size:12px;}");
            sb.Append("</style></body></html>");
            result = sb.ToString();
            // Clearing the builder after ToString does not affect the returned string.
            sb.Length = 0;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendMail(string body, string to, string subject, string domain)
        {
            // The subject and body are inserted into the HTML as they are, without escaping.
            string html = Strmailhtml.Replace("{p:title}", subject);
            html = html.Replace("{p:body}", body);
            try
            {
                if (!isNull(Config["smtpEmail"]))
                {
                    if (Config["smtpEmail"].Split('|').Length < 5)
                    {
                        return;
                    }

                    MailMessage message = new MailMessage();

                    Encoding encoding = Encoding.GetEncoding("utf-8");

                    message.From = new MailAddress(Config["smtpEmail"].Split('|')[0], "", encoding);

                    int count = 0;
                    // Recipients are '|'-separated. Entries that fail isEmail are skipped, and if
                    // none pass nothing is sent.
                    string[] addresses = to.Split('|');
                    for (int index = 0; index < addresses.Length; index++)
                    {
                        string address = addresses[index];
                        if (isEmail(address))
                        {
                            message.To.Add(address);
                            count++;
                        }
                    }

                    if (count < 1)
                    {
                        return;
                    }

                    message.Subject = subject;

                    message.IsBodyHtml = true;

                    message.Body = html;

                    message.Priority = MailPriority.Normal;

                    message.BodyEncoding = encoding;

                    message.SubjectEncoding = encoding;

                    SmtpClient smtp = new SmtpClient();

                    smtp.Host = Config["smtpEmail"].Split('|')[2];
                    // Convert.ToInt16 throws for a non-numeric port or one above 32767. Only
                    // SmtpException is caught below, so such an error propagates to the caller.
                    smtp.Port = Convert.ToInt16(Config["smtpEmail"].Split('|')[3]);
                    smtp.Credentials = new System.Net.NetworkCredential(Config["smtpEmail"].Split('|')[0], Config["smtpEmail"].Split('|')[1]);

                    // SSL is switched on only when the fifth field trims to exactly "1". Any other
                    // value leaves the client default.
                    if (!isNull(Config["smtpEmail"].Split('|')[4]) && Config["smtpEmail"].Split('|')[4].Trim() == "1")
                    {
                        smtp.EnableSsl = true;
                    }
                    // The SMTP timeout is fixed at 6000 ms and does not use the configured
                    // timeout.
                    smtp.Timeout = 6000;

                    // Both are disposed once the mail has been sent or has failed.
                    using (message)
                    using (smtp)
                    {
                        smtp.Send(message);
                    }
                }
            }
            catch (SmtpException smtpe)
            {
                // Only SMTP failures are logged, by appending to the app_err file. The '|'
                // separators in the recipient list are replaced for display, and domain is used
                // only in this message.
                File.AppendAllText(app_err, "向 " + to.Replace("|", "以及") + " 发送" + domain + "异常提醒邮件时出错\r\n异常编号10:" + smtpe.Message + "\r\n解决提示：1.确定您的计算机名使用的不是中文名称。 2.查看配置文件 config.ini 中的 smtp 相关设置是否正确");
            }
        }

        /// <summary>
        /// 判断字符串是否为空
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isNull(string str)
        {
            // Only null, the empty string and a single space count as empty. Two spaces or a tab
            // return false.
            if (str == null) return true;
            if (str.Equals(" ")) return true;
            if (str.Equals("")) return true;
            return false;
        }

        /// <summary>
        /// 判断输入的字符串是否是一个合法的Email地址   
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isEmail(string str)
        {
            if (isNull(str)) return false;
            // Requires alphanumeric runs optionally joined by '_', '|', '.', '-' or '+', an
            // alphanumeric last character before '@', and dot-separated domain labels that may
            // contain one hyphen each, ending in at least two letters.
            string pattern = @"^([a-z0-9A-Z]+[_|\.\-+]?)+[a-z0-9A-Z]@([a-z0-9A-Z]+(-[a-z0-9A-Z]+)?\.)+[a-zA-Z]{2,}$";
            return Regex.IsMatch(str, pattern);
        }

        /// <summary>
        /// 判断输入的字符串是否是一个整数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isInt(string str)
        {
            if (isNull(str)) return false;
            // Only ASCII digits are accepted, with no sign and no length limit. "007" passes, "-5"
            // and "+5" fail, and a digit string too long for int still passes.
            string pattern = @"^([0-9]+)$";
            return Regex.IsMatch(str, pattern);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStop()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetHostFromUrl(string url)
        {
            string result = url;
            if (result.IndexOf("//") != -1)
            {
                result = result.Remove(0, result.IndexOf("//") + 2);
            }
            if (result.IndexOf("/") != -1)
            {
                result = result.Substring(0, result.IndexOf("/"));
            }
            return result;
        }
    }
}
