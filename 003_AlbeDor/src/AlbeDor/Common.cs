/*
 * Helper routines shared by the apps and add-ins. InitAppBaseContext is the entry point. It
 * resolves the per-user data, download and temp folders, builds the logger and INI reader, reads
 * the server and install settings, derives a machine hash and finally claims a single-instance
 * flag. The other helpers stand alone: Office macro security lookup, process launch, blocking and
 * async HTTP, QR images, small string and time checks, MD5 hashing and macro extension matching.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AppMutex;
using Newtonsoft.Json;
using Serilog;

namespace AlbeDor
{
    /// <summary>
    /// 公共函数：应用上下文、日志、配置文件路径、网络请求、进程启动与常用判断
    /// </summary>
    public static class Common
    {
        private static readonly string[] MacroDocumentExts = { ".xls", ".xlsm", ".xlsb", ".xla", ".xlam", ".xlt", ".xltm", ".doc", ".docm", ".dot", ".dotm" };

        /// <summary>
        /// Fills the application context; returns null on success, otherwise the reason it failed.
        /// </summary>
        public static string? InitAppBaseContext(string appName, string appVer, int retainedLogFiles, CancellationToken exitAppCtx, bool isDebug, out BaseAppContext appCtx)
        {
            // appCtx is assigned before anything can throw, so on a non-null return the caller
            // still gets the fields filled in up to the step that failed.
            appCtx = new BaseAppContext();
            try
            {
                appCtx.AppDir = AppDomain.CurrentDomain.BaseDirectory;
                appCtx.AppTitle = appName;
                appCtx.AppVer = appVer;
                appCtx.ExitAppCtx = exitAppCtx;
                appCtx.UserProgramDataDir = GetMyProgramDataPath();
                appCtx.DownloadDir = Path.Combine(appCtx.UserProgramDataDir, "Downloads");
                appCtx.AppTempDir = Path.Combine(Path.GetTempPath(), appName);
                // Both folders exist before the logger is built. The log file sits in the user
                // data folder, which GetMyProgramDataPath has already created.
                Directory.CreateDirectory(appCtx.DownloadDir);
                Directory.CreateDirectory(appCtx.AppTempDir);
                appCtx.Logger = InitAppLogger(Path.Combine(appCtx.UserProgramDataDir, appName + ".log"), retainedLogFiles, isDebug);
                appCtx.AppConfigIni = new IniOperations(GetAppIniFilePath(), appCtx.Logger);
                appCtx.WebServerHost = appCtx.AppConfigIni.ReadString("general", "WebServerHost", "https://updates.example");
                appCtx.Uuid = appCtx.AppConfigIni.ReadString("general", "InstalledUUID", "");
                // Hashes machine name and user name joined by '|'. For example, host1|user1 gives
                // the MD5 of those 11 bytes as 32 lower-case hex digits.
                appCtx.MachineIDHash = CalculateMD5(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
                appCtx.ExeMutexInfo = new ExeMutex();
                // The instance check runs last, so a second instance still gets a full context but
                // receives a 'running already' message as its result.
                if (!appCtx.ExeMutexInfo.SetExeRunningFlag(appName))
                {
                    return appName + " is running already";
                }
            }
            catch (Exception ex)
            {
                return "init app context failed: " + ex.Message;
            }
            return null;
        }

        public static ILogger InitAppLogger(string logFile, int retainedLogFiles, bool isDebug)
        {
            // Rolls to a new file daily and keeps at least one file even for 0 or negative input.
            // shared lets several processes append to the same file.
            var config = new LoggerConfiguration().WriteTo.File(logFile, rollingInterval: RollingInterval.Day, retainedFileCountLimit: Math.Max(1, retainedLogFiles), shared: true);
            // Debug mode lowers the minimum level from Information to Debug.
            return (isDebug ? config.MinimumLevel.Debug() : config.MinimumLevel.Information()).CreateLogger();
        }

        public static ILogger InitAddinLogger(string logName)
        {
            // Add-ins log into a logs subfolder of the user data folder, keeping three files at
            // Information level.
            return InitAppLogger(Path.Combine(GetMyProgramDataPath(), "logs", logName + ".log"), 3, false);
        }

        /// <summary>
        /// 用户数据目录（Windows 为 %LOCALAPPDATA%\Lorvadex），不存在时创建
        /// </summary>
        public static string GetMyProgramDataPath()
        {
            // SpecialFolderOption.Create makes the base folder exist even on a fresh profile.
            // CreateDirectory does nothing when the subfolder already exists.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Lorvadex");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string GetAppIniFilePath()
        {
            return Path.Combine(GetMyProgramDataPath(), "lorvadex.ini");
        }

        /// <summary>
        /// The host's VBAWarnings under HKCU\Software\Microsoft\Office\&lt;version&gt;\&lt;host&gt;\Security;
        /// Office's default 2 when it is not set.
        /// </summary>
        public static int GetVBAWarningLevel(string hostName, string hostVer)
        {
            try
            {
                // Registry keys use versions such as 16.0, so a bare 16 becomes 16.0 while 16.0
                // stays unchanged.
                string ver = hostVer != null && hostVer.Contains(".") ? hostVer : hostVer + ".0";
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(string.Format(@"Software\Microsoft\Office\{0}\{1}\Security", ver, hostName)))
                {
                    var value = key?.GetValue("VBAWarnings");
                    if (value != null)
                        return Convert.ToInt32(value);
                }
            }
            catch (Exception)
            {
            }
            // A missing key, a missing value or a value that cannot convert all fall through to 2.
            return 2;
        }

        /// <summary>
        /// Starts a program; hidden keeps its window out of sight, asAdmin asks Windows to elevate it.
        /// </summary>
        public static bool RunApp(bool hidden, bool asAdmin, string exePath, string args)
        {
            try
            {
                bool elevate = asAdmin && Environment.OSVersion.Platform == PlatformID.Win32NT;
                // The runas verb works only through shell execute, so UseShellExecute follows
                // elevate. Without elevation the process starts directly, and CreateNoWindow takes
                // effect.
                var psi = new System.Diagnostics.ProcessStartInfo(exePath, args)
                {
                    UseShellExecute = elevate,
                    CreateNoWindow = hidden,
                    WindowStyle = hidden ? System.Diagnostics.ProcessWindowStyle.Hidden : System.Diagnostics.ProcessWindowStyle.Normal,
                    WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exePath)),
                };
                if (elevate)
                    psi.Verb = "runas";
                // A null from Start counts as failure. Exceptions are printed and also give false.
                return System.Diagnostics.Process.Start(psi) != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("RunApp failed: " + ex.Message);
                return false;
            }
        }

        public static bool GetHttpData(string url, Encoding encoding, out string body)
        {
            body = "";
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    // Blocks the caller for up to 5 seconds. The body is decoded with the given
                    // encoding even for error statuses, but only a 2xx status returns true.
                    var response = client.GetAsync(url).Result;
                    body = encoding.GetString(response.Content.ReadAsByteArrayAsync().Result);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<(bool, RespServerCommon)> PostJsonAsync(string url, string json)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                {
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    if (!response.IsSuccessStatusCode)
                        return (false, null);
                    var resp = JsonConvert.DeserializeObject<RespServerCommon>(await response.Content.ReadAsStringAsync());
                    // A successful status whose body deserializes to null still yields false.
                    return (resp != null, resp);
                }
            }
            catch (Exception)
            {
                return (false, null);
            }
        }

        public static Bitmap MakeQRCodeImage(string text)
        {
            try
            {
                using (var generator = new QRCoder.QRCodeGenerator())
                using (var data = generator.CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.Q))
                using (var code = new QRCoder.QRCode(data))
                {
                    // Uses ECC level Q and 5 pixels per module. Any generator failure yields null
                    // instead of an exception.
                    return code.GetGraphic(5);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsNumber(string text)
        {
            // char.IsDigit accepts any Unicode decimal digit but no sign, point or space, so '-1'
            // and '' are both false.
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        public static bool IsDate(string text)
        {
            // Parses with the current culture, so the same text can pass on one machine and fail
            // on another.
            return DateTime.TryParse(text, out _);
        }

        public static int GetNowTS()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// The host's UI thread is the STA thread with the message loop; worker threads are MTA.
        /// </summary>
        public static bool IsRunningOnMainThread()
        {
            // A program-created thread set to STA also passes; this test cannot tell it apart from
            // the host's UI thread.
            return !Thread.CurrentThread.IsThreadPoolThread && Thread.CurrentThread.GetApartmentState() == ApartmentState.STA;
        }

        public static string CalculateMD5(string filePath)
        {
            return CalculateMD5(File.ReadAllBytes(filePath));
        }

        private static string CalculateMD5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// fileExt is the extension with its dot, in lower case (as Path.GetExtension of a lower-cased name).
        /// </summary>
        public static bool IsMacroDocumentWorkBook(string fileExt)
        {
            // Array.Contains compares ordinally and with case, so '.XLSM', or 'xlsm' without the
            // dot, does not match.
            return MacroDocumentExts.Contains(fileExt);
        }

        public static bool HasChinese(string text)
        {
            // Looks for any character from U+4E00 to U+9FA5, the main CJK ideograph block. Null or
            // empty text is false.
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"[\u4e00-\u9fa5]");
        }
    }
}
