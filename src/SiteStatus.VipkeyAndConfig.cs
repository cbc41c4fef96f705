/*
 * Decides whether the service runs with a paid key, writes a matching notice file, and can write a
 * default settings file. txt reads the Vipkey entry from Config and rebuilds an expected key from
 * one of two sources: a machine code made from the CPU processor id and disk serial, or the
 * configured YuMing domain list. It compares the two keys and sets the shared static Vipkey flag,
 * and on a match also sets type. It then writes Vipkey.txt under AppPath, showing either the
 * matched key or the machine code needed to request one. CreateConfig writes a config.ini of
 * default settings whose placeholder key fails txt's checks.
 */
using System;
using System.ServiceProcess;
using System.Text;

namespace SiteStatus
{
    public partial class SiteStatus : ServiceBase
    {
        /// <summary>
        /// Sets Vipkey from the configured key in one of three ways. A missing key, or one not
        /// exactly 65 characters long, gives false. A key beginning with "P" is checked against the
        /// machine code. A key beginning with "D" is checked against the domain list. A
        /// 65-character key beginning with neither letter matches no branch, so Vipkey keeps
        /// whatever value it already held.
        /// </summary>
        private static void txt()
        {
            // Computed before the try block, so an exception here escapes the method and no notice
            // file is written. The value feeds both the "P" check and the SN shown in the free
            // notice.
            object machineCode = ConcatPaths(GetCpuProcessorId(), GetDiskSerialNumber());
            // Stays null unless a branch computes an expected key. On success it holds that key,
            // which is then echoed into Vipkey.txt.
            object hash = null;

            try
            {
                string key = Config["Vipkey"];
                // The length is measured on the raw entry before any trimming, so surrounding
                // spaces count toward the 65. The default placeholder written by CreateConfig has
                // 64 characters, so it lands here and yields false.
                if (IsNullString(key) || GetStringLength(key) != 65)
                {
                    Vipkey = false;
                }
                else if (StartsWithText(key, "P"))
                {
                    // An empty machine code means the hardware lookups returned nothing. The
                    // logged message asks the user to start the Winmgmt (Windows Management
                    // Instrumentation) service, or else to use a domain key.
                    if (IsNullString(machineCode))
                    {
                        Vipkey = false;
                        WriteTextFile(app_err, "单机VipKey验证失败:请查看Windows系统服务中的 Winmgmt 服务（全称:Windows Management Instrumentation.）是否是禁止状态，请手动启动后再试。如果依然失败，则您的电脑只能使用网址VipKey。\r\n\r\n");
                    }
                    else
                    {
                        // Builds the expected key: the Md5Password result of the machine code,
                        // then the Md5Password result of that value, then a "P" prefix, then upper
                        // case. If Md5Password returns 32 characters, the total is 1 + 32 + 32 =
                        // 65, matching the length test.
                        hash = Md5Password(machineCode);
                        hash = ConcatPaths(hash, Md5Password(hash));
                        hash = ConcatPaths("P", hash);
                        hash = ToUpperText(hash);
                        // Only the trimmed configured key is compared. type is set only on a
                        // match, so after a failure it keeps any earlier value.
                        if (IsStringEqual(TrimText(key), hash))
                        {
                            Vipkey = true;
                            type = "单机版";
                        }
                        else
                        {
                            Vipkey = false;
                        }
                    }
                }
                else if (StartsWithText(key, "D"))
                {
                    // Vkey starts null and collects every non-null entry of YuMing in array order.
                    // The expected key therefore depends on both the set and the order of domains;
                    // swapping two configured domains yields a different key.
                    object Vkey = null;
                    string[] domains = YuMing;
                    for (int i = 0; i < domains.Length; i++)
                    {
                        string domain = domains[i];
                        if (!IsNullString(domain))
                        {
                            Vkey = ConcatPaths(Vkey, domain);
                        }
                    }

                    // Uses the same derivation as the "P" branch, but over the joined domains and
                    // with a "D" prefix. It runs even when no domain was collected, in which case
                    // Vkey is still null.
                    hash = Md5Password(Vkey);
                    hash = ConcatPaths(hash, Md5Password(hash));
                    hash = ConcatPaths("D", hash);
                    hash = ToUpperText(hash);
                    if (IsStringEqual(TrimText(key), hash))
                    {
                        Vipkey = true;
                        type = "网址版";
                    }
                    else
                    {
                        Vipkey = false;
                    }
                }
            }
            catch (Exception xxs)
            {
                // Any exception from the checks above leaves the service in free mode. It also
                // logs a fixed hint about the config.ini key, followed by the exception message.
                Vipkey = false;
                WriteTextFile(app_err, ConcatPaths("验证Vipkey时出现异常,请确认 config.ini 中的Vipkey填写正确,或联系客服 service@support.example 解决", GetExceptionMessage(xxs).ToString()));
            }
            // The notice is written outside the try block, so a failure while writing the file
            // propagates to the caller instead of being logged.
            if (Vipkey)
            {
                StringBuilder txts = new StringBuilder();
                AppendTextLine(txts, "");
                // On success, hash equals the trimmed configured key, so the notice repeats the
                // accepted key together with its type.
                AppendTextLine(txts, ConcatFour("《丿玩网站异常监控》Vipkey ", type, "用户:", hash));
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "您当前使用的有效Vipkey是:" + type + ",已开启" + type + "Vipkey功能，快去config.ini文件中配置监控的网址吧，配置完记得保存后重启软件即可生效哦~~");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "\r\n");
                AppendTextLine(txts, "\r\n亲：您可以通过以下方式更改Vipkey类型或扩充网址Vipkey功能：");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "1.通过支付宝在线捐赠 http://donate.example");
                AppendTextLine(txts, "2.通过支付宝转账付款功能进行捐赠 支付宝收款账号:service@support.example");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "将捐赠成功的记录截图+软件目录下的 Vipkey.txt文件(要获取网址版Vipkey请告知监控网址)一起发送到 service@support.example 即可获取Vipkey");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "\r\n");
                AppendTextLine(txts, "\r\n《丿玩网站异常监控》版本类型及Vipkey开启的功能如下:");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "a.单机版：使用有效单机Vipkey(10元/电脑)进行激活,拥有完整功能，可在1台电脑上同时监控一个或多个网址");
                AppendTextLine(txts, "b.网址版：使用有效网址Vipkey(8元/网址)进行激活，拥有完整功能，可在任意电脑上同时监控一个或多个网址");
                AppendTextLine(txts, "c.免费版: 无有效Vipkey，拥有完整功能，但只可监控一个网址。");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txts, "注1：单机Vipkey获取需提供软目录下的Vipkey.txt文件。");
                AppendTextLine(txts, "注2：网址版Vipkey获取无需提供Vipkey.txt文件，但需告知要监控的网址。要同时监控多个网址需购买多个网址Vipkey");
                AppendTextLine(txts, "-------------------------------------------------------------------------------------------------------------------------");
                // Both branches write the same Vipkey.txt path under AppPath, so the file always
                // reflects the outcome of the latest run of this method.
                WriteTextFile(ConcatPaths(AppPath, "\\Vipkey.txt"), txts.ToString());
                SetBuilderLength(txts, 0);
            }
            else
            {
                StringBuilder txtd = new StringBuilder();
                AppendTextLine(txtd, "关于《丿玩网站异常监控》");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                // The SN is the raw machine code, the value a user must supply to obtain a "P"
                // key. If the hardware lookups failed, it is empty here.
                AppendTextLine(txtd, ConcatPaths("当前版本：免费版 SN=", machineCode));
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "程序猿不容易哇，亲");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "写软件写得吐血有木有哇，亲");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "支持下正版支持下程序猿们吧，亲");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "这个软件的授权Vipkey便宜到你吐血有木有呀，亲");
                AppendTextLine(txtd, "\r\n");
                AppendTextLine(txtd, "\r\n亲:您可以通过以下方式获取Vipkey开启软件全部功能哦：");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "1.通过支付宝在线捐赠 http://shop.example");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "2.通过支付宝转账付款功能进行捐赠 支付宝账号:service@support.example");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "将捐赠成功的记录截图+软件目录下的 Vipkey.txt文件(要获取网址版Vipkey请提供监控网址)一起发送到 service@support.example 即可获取Vipkey");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "\r\n");
                AppendTextLine(txtd, "\r\nVipkey类型及开启的功能如下:");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "a.单机Vipkey：10元/电脑,无限次永久激活单机Vip功能，可在1台电脑上使用此Vipkey同时监控一个或多个网址");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "b.网址Vipkey：8元/网址，无限次永久激活网址Vip功能，可在任意电脑上使用此Vipkey同时监控1个或多个网址");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "注1：单机Vipkey获取需提供软目录下的Vipkey.txt文件。");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                AppendTextLine(txtd, "注2：网址版Vipkey获取无需提供Vipkey.txt文件，但需告知要监控的网址。要同时监控多个网址需购买多个网址Vipkey");
                AppendTextLine(txtd, "-------------------------------------------------------------------------------------------------------------------------");
                WriteTextFile(ConcatPaths(AppPath, "\\Vipkey.txt"), txtd.ToString());
                SetBuilderLength(txtd, 0);
            }
        }

        /// <summary>
        /// Writes a config.ini under AppPath made of key=value lines, each followed by a "#" help
        /// line and a dashed separator. Lines that take several values separate them with "|".
        /// </summary>
        private static void CreateConfig()
        {
            StringBuilder oSB = new StringBuilder();
            AppendTextLine(oSB, " #《丿玩网站异常监控》 可免费使用！该软件可在任意地区任意电脑上监控任意网站异常状态并保存记录或发送邮件给管理员哦");
            AppendTextLine(oSB, "\r\n");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "interval=1");
            AppendTextLine(oSB, "#设置网站监控频率(单位:分钟)，默认为1分钟");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "errors=2");
            AppendTextLine(oSB, "#连续多少次检测到异常时才认为网站真的出现了异常(建议设为2以上，可有效排除ADSL类线路不佳时的异常误报)");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "timeout=20");
            AppendTextLine(oSB, "#从软件向网站发起请求至超过该时间未获得网站响应，也被视为一种网站异常(单位:秒 建议不低于20秒)，值越低对网络质量要求越高");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "identifier=深圳电信");
            AppendTextLine(oSB, "#添加网络位置监控识别信息(如：广东深圳福田电信 或：监控点88号)该信息会发送到网站异常收信邮箱并保存到监控日志");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            // Several administrator addresses are separated by "|".
            AppendTextLine(oSB, "adminEmail=email@x.com|email2@x.com");
            AppendTextLine(oSB, "#接收网站异常提醒的管理员邮箱,多个以|分开");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            // Takes five "|"-separated fields: account, password, SMTP server, port, and SSL flag
            // (1 enables SSL, 0 disables it).
            AppendTextLine(oSB, "smtpEmail=x@qq.com|******|smtp.qq.com|25|0");
            AppendTextLine(oSB, "#发送网站异常提醒的邮箱SMTP(格式: 邮箱完整账号|邮箱密码|SMTP服务器|SMTP 端口号|是否启用SSL验证:1 启用 0 不启用)");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "sendErrorMsg=1");
            AppendTextLine(oSB, "#网站异常时是否发送邮件通知 1 发送 0 不发送");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "sendRecoverMsg=1");
            AppendTextLine(oSB, "#网站从异常状态恢复时是否发送邮件通知 1 发送 0 不发送");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "sendRecoverMsg2=1");
            AppendTextLine(oSB, "#若 sendRecoverMsg=1 ,当电脑关机或其它原因至本软件停止运行，其间网站异常恢复，则再次运行本软件时记录的此次异常恢复时间将不准确，是否要发送此次异常恢复邮件 1 发送 0 不发送");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            // The help line notes that a mail interval shorter than interval falls back to the
            // monitoring interval.
            AppendTextLine(oSB, "sendMailInterval=10");
            AppendTextLine(oSB, "#网站异常时发送异常信息邮件的频率（单位：分钟 ，最少1分钟，少于 interval 监控频率则以监控频率为准）");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            // Entries are separated by "|". Per the help line, http addresses may omit their
            // scheme, and free mode monitors only one URL.
            AppendTextLine(oSB, "domain=www.google.com|https://www.baidu.com");
            AppendTextLine(oSB, "#要监控的域名,http协议的网址可省略http://,其它勿省略,多个以|分开，无有效Vipkey的免费版只能监控1个网址(URL)");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            // This placeholder is 64 characters and starts with "A", so txt treats it as no key at
            // all.
            AppendTextLine(oSB, "Vipkey=ADJKOIUYTRHJKIUYTGHJUYTREWSDFGHJKLPOIUYTREWQASDFGHJKLPOIUYTREWQA");
            AppendTextLine(oSB, "#请查看目录下的Vipkey.txt文件获取Vipkey信息,Vipkey可解除免费版的1个网址监控限制");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            // The help line states that 1 makes the program clear unrelated files from its
            // directory at startup.
            AppendTextLine(oSB, "autoClear=1");
            AppendTextLine(oSB, "#软件启动时清理主目录，删除无关文件，避免软件被植入木马等插件，1 开启 0 关闭");
            AppendTextLine(oSB, "-----------------------------------------------------------------------------------------------------------------");
            AppendTextLine(oSB, "#为了得到最佳监控信息，建议软件安装在24小时运行的电脑上，因为中途关机将可能造成网站异常误报~");
            AppendTextLine(oSB, "\r\n");
            AppendTextLine(oSB, "\r\n");
            AppendTextLine(oSB, "\r\n");
            WriteTextFile(ConcatPaths(AppPath, "\\config.ini"), oSB.ToString());
            SetBuilderLength(oSB, 0);
        }
    }
}
