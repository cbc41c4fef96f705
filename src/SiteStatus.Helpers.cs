/*
 * Static helper side of the SiteStatus Windows service: a static constructor fills the class-wide
 * settings with defaults, and the remaining methods are one-line wrappers that take plain object
 * arguments, cast them to the concrete type and forward to a .NET library call. They cover file
 * and directory I/O, string handling, WMI object enumeration, timer setup, timed HTTP requests and
 * mail message fields. Because every argument is cast, passing an object of the wrong type throws
 * InvalidCastException at the cast rather than inside the library. These static fields are shared
 * by every caller in the class for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Diagnostics;
using System.Text;
using System.Linq;
using System.Management;
using System.Web.Security;
using System.Threading;
using System.Timers;

namespace SiteStatus
{
    public partial class SiteStatus : ServiceBase
    {

        //类初始化 
        static SiteStatus()
        {
            mailhtml = "";
            identifier = "未设置";
            AppPath = GetAppBaseDirectory();
            // AppPath must already be set at this point. Path.GetDirectoryName returns the folder
            // without a trailing separator, so the backslash is added here: a folder of C:\Svc
            // gives C:\Svc\error.txt.
            app_err = AppPath + "\\error.txt";
            // BuildMailHtml runs after mailhtml, identifier and AppPath are assigned but before
            // the assignments below. Any of the later fields it reads will not yet hold the values
            // set in this constructor.
            Strmailhtml = BuildMailHtml();
            ConfigLines = null;
            // Starts empty, so lookups made before it is filled find no keys.
            Config = new Dictionary<string, string>();
            interval = 1;
            sendErrorMsg = 1;
            sendRecoverMsg = 1;
            sendRecoverMsg2 = 1;
            sendMailInterval = 30;
            timeout = 5;
            errors = 2;
            Vipkey = false;
            YuMing = null;
            AdminMail = null;
            type = "免费版";
            // One stopwatch for the whole class, driven by the Reset/Start/Stop helpers further
            // down.
            ResponseTimer = new Stopwatch();
        }
        internal static void DisposeObject(object a)
        {
            ((IDisposable)a).Dispose();
        }
        /// <summary>
        /// Dispose(bool) is protected on ServiceBase; it is reachable here only because this helper
        /// lives inside the service class.
        /// </summary>
        internal static void DisposeService(object a, bool b)
        {
            ((SiteStatus)a).Dispose(b);
        }
        internal static void SetServiceName(object a, object b)
        {
            ((ServiceBase)a).ServiceName = (string)b;
        }
        internal static object Md5Hash(object a)
        {
            return MD5_32((string)a);
        }
        /// <summary>
        /// String.Remove with one index keeps only the first b characters: "abcdef" with 3 gives
        /// "abc". A negative b, or one past the length, throws ArgumentOutOfRangeException.
        /// </summary>
        internal static object RemoveChars(object a, int b)
        {
            return ((string)a).Remove(b);
        }
        /// <summary>
        /// Hashes text a with the named algorithm in b (for example "MD5" or "SHA1") and returns
        /// the digest as uppercase hexadecimal.
        /// </summary>
        internal static object HashPasswordForConfig(object a, object b)
        {
            return FormsAuthentication.HashPasswordForStoringInConfigFile((string)a, (string)b);
        }

        internal static object ToLowerText(object a)
        {
            return ((string)a).ToLower();
        }
        internal static object GetManagementInstances(object a)
        {
            return ((ManagementClass)a).GetInstances();
        }
        /// <summary>
        /// The enumerator starts before the first item. MoveNextObject must return true before
        /// GetCurrentObject reads an item.
        /// </summary>
        internal static object GetObjectEnumerator(object a)
        {
            return ((ManagementObjectCollection)a).GetEnumerator();
        }
        internal static object GetCurrentObject(object a)
        {
            return ((ManagementObjectCollection.ManagementObjectEnumerator)a).Current;
        }
        internal static object GetManagementProperty(object a, object b)
        {
            return ((ManagementBaseObject)a)[(string)b];
        }
        internal static bool MoveNextObject(object a)
        {
            return ((ManagementObjectCollection.ManagementObjectEnumerator)a).MoveNext();
        }
        internal static object GetExceptionMessage(object a)
        {
            return ((Exception)a).Message;
        }
        internal static string GetAppBaseDirectory()
        {
            // The folder of SiteStatus.exe itself, not the host's: under a service host such as
            // mono-service, Application.StartupPath and the AppDomain's base folder are the host's.
            return Path.GetDirectoryName(typeof(SiteStatus).Assembly.Location);
        }
        internal static object ConcatPaths(object a, object b)
        {
            return string.Concat((string)a, (string)b);
        }
        internal static void WriteTextFile(object a, object b)
        {
            File.WriteAllText((string)a, (string)b);
        }
        internal static object GetProperties(object a)
        {
            return ((ManagementBaseObject)a).Properties;
        }
        internal static object GetPropertyData(object a, object b)
        {
            return ((PropertyDataCollection)a)[(string)b];
        }
        internal static object GetPropertyDataValue(object a)
        {
            return ((PropertyData)a).Value;
        }
        internal static bool IsNullString(object a)
        {
            return isNull((string)a);
        }
        internal static void DisposeCollection(object a)
        {
            ((ManagementObjectCollection)a).Dispose();
        }
        internal static void DisposeManagementObject(object a)
        {
            ((ManagementObject)a).Dispose();
        }
        internal static void RefreshManagementObject(object a)
        {
            ((ManagementObject)a).Get();
        }
        internal static object GetManagementPropertyValue(object a, object b)
        {
            return ((ManagementBaseObject)a).GetPropertyValue((string)b);
        }
        /// <summary>
        /// Convert.ToInt16 returns 0 for null. It throws FormatException for non-numeric text, and
        /// OverflowException outside -32768..32767, so "40000" fails.
        /// </summary>
        internal static short ToShort(object a)
        {
            return Convert.ToInt16((string)a);
        }

        /// <summary>
        /// Interval is in milliseconds. A value of zero or less throws ArgumentException.
        /// </summary>
        internal static void SetTimerInterval(object a, double b)
        {
            ((System.Timers.Timer)a).Interval = b;
        }
        internal static void AddElapsedHandler(object a, object b)
        {
            ((System.Timers.Timer)a).Elapsed += (ElapsedEventHandler)b;
        }
        /// <summary>
        /// Enabling starts the timer. Interval and the Elapsed handler should be set first so the
        /// first tick uses them.
        /// </summary>
        internal static void SetTimerEnabled(object a, bool b)
        {
            ((System.Timers.Timer)a).Enabled = b;
        }
        /// <summary>
        /// With AutoReset false the timer fires once and stops; with true it fires every Interval.
        /// </summary>
        internal static void SetTimerAutoReset(object a, bool b)
        {
            ((System.Timers.Timer)a).AutoReset = b;
        }
        internal static object ReadFileLines(object a)
        {
            return File.ReadAllLines((string)a);
        }
        internal static bool StartsWithText(object a, object b)
        {
            return ((string)a).StartsWith((string)b);
        }
        internal static int IndexOfText(object a, object b)
        {
            return ((string)a).IndexOf((string)b);
        }
        /// <summary>
        /// Split keeps empty entries: "a==b" split on '=' gives "a", "", "b". Callers that parse
        /// key=value text must allow for the extra pieces.
        /// </summary>
        internal static object SplitText(object a, object b)
        {
            return ((string)a).Split((char[])b);
        }
        internal static object TrimText(object a)
        {
            return ((string)a).Trim();
        }
        /// <summary>
        /// Ordinal string ==, case-sensitive; two nulls compare equal.
        /// </summary>
        internal static bool IsStringEqual(object a, object b)
        {
            return (string)a == (string)b;
        }
        /// <summary>
        /// Same rules as ToShort but over the Int32 range; null gives 0.
        /// </summary>
        internal static int ToInt(object a)
        {
            return Convert.ToInt32((string)a);
        }
        internal static int GetStringLength(object a)
        {
            return ((string)a).Length;
        }
        internal static object GetCpuProcessorId()
        {
            return GetCpuProcessorid();
        }
        internal static object GetDiskSerialNumber()
        {
            return GetDiskVolumeSerialNumber();
        }
        internal static object Md5Password(object a)
        {
            return PassMD5((string)a);
        }
        internal static object ToUpperText(object a)
        {
            return ((string)a).ToUpper();
        }
        internal static object AppendTextLine(object a, object b)
        {
            return ((StringBuilder)a).AppendLine((string)b);
        }
        /// <summary>
        /// Setting Length to 0 clears the builder for reuse. A larger value pads with '\0'
        /// characters.
        /// </summary>
        internal static void SetBuilderLength(object a, int b)
        {
            ((StringBuilder)a).Length = b;
        }
        internal static object ConcatFour(object a, object b, object c, object d)
        {
            return string.Concat((string)a, (string)b, (string)c, (string)d);
        }
        /// <summary>
        /// string.Concat treats null array elements as empty strings.
        /// </summary>
        internal static object ConcatStrings(object a)
        {
            return string.Concat((string[])a);
        }
        internal static bool FileExists(object a)
        {
            return File.Exists((string)a);
        }
        internal static object GetSubdirectories(object a)
        {
            return Directory.GetDirectories((string)a);
        }
        internal static void DeleteFile(object a)
        {
            File.Delete((string)a);
        }
        internal static object GetFilePaths(object a)
        {
            return Directory.GetFiles((string)a);
        }
        internal static object GetFileNameOnly(object a)
        {
            return Path.GetFileName((string)a);
        }
        internal static bool IsStringNotEqual(object a, object b)
        {
            return (string)a != (string)b;
        }
        /// <summary>
        /// Encoding.Default is the system's active code page on .NET Framework. Files written with
        /// it read back correctly only under the same setting.
        /// </summary>
        internal static object GetDefaultEncoding()
        {
            return Encoding.Default;
        }
        internal static void WriteTextFileWithEncoding(object a, object b, object c)
        {
            File.WriteAllText((string)a, (string)b, (Encoding)c);
        }
        internal static object ReplaceText(object a, object b, object c)
        {
            return ((string)a).Replace((string)b, (string)c);
        }
        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }
        internal static object FormatText(object a, object b, object c, object d)
        {
            // The format string a may refer to {0}, {1} and {2} only; a higher index throws
            // FormatException.
            return string.Format((string)a, b, c, d);
        }
        internal static object ConcatObjects(object a, object b, object c)
        {
            return string.Concat(a, b, c);
        }
        /// <summary>
        /// Parses with the current culture's date format; null gives DateTime.MinValue.
        /// </summary>
        internal static DateTime ParseDateTime(object a)
        {
            return Convert.ToDateTime((string)a);
        }
        /// <summary>
        /// Rounds toward negative infinity: 2.7 gives 2 and -2.3 gives -3.
        /// </summary>
        internal static double FloorValue(double a)
        {
            return Math.Floor(a);
        }
        internal static bool DirectoryExists(object a)
        {
            return Directory.Exists((string)a);
        }
        /// <summary>
        /// Creates every missing parent folder and does not fail if the folder already exists.
        /// </summary>
        internal static object CreateDirectoryPath(object a)
        {
            return Directory.CreateDirectory((string)a);
        }
        /// <summary>
        /// Creates the file if it is missing and otherwise appends without adding a newline, so
        /// callers must include their own line breaks.
        /// </summary>
        internal static void AppendTextFile(object a, object b)
        {
            File.AppendAllText((string)a, (string)b);
        }
        internal static DateTime GetFileLastWriteTime(object a)
        {
            return File.GetLastWriteTime((string)a);
        }
        internal static DateTime GetFileCreationTime(object a)
        {
            return File.GetCreationTime((string)a);
        }
        internal static FileAttributes GetFileAttributesOf(object a)
        {
            return File.GetAttributes((string)a);
        }
        internal static void SetFileAttributes(object a, FileAttributes b)
        {
            File.SetAttributes((string)a, b);
        }
        internal static object ConcatThree(object a, object b, object c)
        {
            return string.Concat((string)a, (string)b, (string)c);
        }
        internal static string ReadTextFile(object a)
        {
            return File.ReadAllText((string)a);
        }
        /// <summary>
        /// Reset stops the watch and zeroes it. Without it, Start would add the new run onto the
        /// time already measured.
        /// </summary>
        internal static void ResetStopwatch(object a)
        {
            ((Stopwatch)a).Reset();
        }
        internal static void StartStopwatch(object a)
        {
            ((Stopwatch)a).Start();
        }
        /// <summary>
        /// For http and https URIs this yields an HttpWebRequest, which the setters below need. Any
        /// other scheme makes their casts fail.
        /// </summary>
        internal static object CreateWebRequest(object a)
        {
            return WebRequest.Create((Uri)a);
        }
        internal static void SetAllowAutoRedirect(object a, bool b)
        {
            ((HttpWebRequest)a).AllowAutoRedirect = b;
        }
        internal static void SetKeepAlive(object a, bool b)
        {
            ((HttpWebRequest)a).KeepAlive = b;
        }
        /// <summary>
        /// Milliseconds; when exceeded, GetResponse throws WebException with a Timeout status.
        /// </summary>
        internal static void SetRequestTimeout(object a, int b)
        {
            ((WebRequest)a).Timeout = b;
        }
        internal static void SetUserAgent(object a, object b)
        {
            ((HttpWebRequest)a).UserAgent = (string)b;
        }
        /// <summary>
        /// Throws WebException for 4xx and 5xx replies, so a status code read from a returned
        /// response is never one of those. With auto-redirect off, 3xx replies are returned instead
        /// of followed.
        /// </summary>
        internal static object GetWebResponse(object a)
        {
            return ((WebRequest)a).GetResponse();
        }
        internal static void StopStopwatch(object a)
        {
            ((Stopwatch)a).Stop();
        }
        internal static HttpStatusCode GetStatusCode(object a)
        {
            return ((HttpWebResponse)a).StatusCode;
        }
        /// <summary>
        /// Takes any IConvertible, so a boxed HttpStatusCode.OK gives 200.
        /// </summary>
        internal static short ToShortValue(object a)
        {
            return Convert.ToInt16(a);
        }
        /// <summary>
        /// After a response with redirects followed, Address holds the final URI rather than the
        /// one requested.
        /// </summary>
        internal static object GetRequestAddress(object a)
        {
            return ((HttpWebRequest)a).Address;
        }
        internal static object ConcatObjectArray(object a)
        {
            return string.Concat((object[])a);
        }
        internal static long GetElapsedMilliseconds(object a)
        {
            return ((Stopwatch)a).ElapsedMilliseconds;
        }
        internal static TimeSpan GetElapsedTime(object a)
        {
            return ((Stopwatch)a).Elapsed;
        }
        internal static object GetStatusDescription(object a)
        {
            return ((HttpWebResponse)a).StatusDescription;
        }
        /// <summary>
        /// Closing returns the connection to the pool. Responses left open hold connections until
        /// the per-host limit blocks later requests.
        /// </summary>
        internal static void CloseWebResponse(object a)
        {
            ((WebResponse)a).Close();
        }
        /// <summary>
        /// Unknown encoding names throw ArgumentException.
        /// </summary>
        internal static object GetEncodingByName(object a)
        {
            return Encoding.GetEncoding((string)a);
        }
        internal static void SetMailFrom(object a, object b)
        {
            ((MailMessage)a).From = (MailAddress)b;
        }
        internal static object GetMailTo(object a)
        {
            return ((MailMessage)a).To;
        }
        /// <summary>
        /// The string is parsed as an address, and malformed text throws FormatException.
        /// </summary>
        internal static void AddMailAddress(object a, object b)
        {
            ((MailAddressCollection)a).Add((string)b);
        }
        internal static void SetMailSubject(object a, object b)
        {
            ((MailMessage)a).Subject = (string)b;
        }
        internal static void SetMailIsBodyHtml(object a, bool b)
        {
            ((MailMessage)a).IsBodyHtml = b;
        }
        internal static void SetMailBody(object a, object b)
        {
            ((MailMessage)a).Body = (string)b;
        }
        internal static void SetMailPriority(object a, MailPriority b)
        {
            ((MailMessage)a).Priority = b;
        }
    }
}
