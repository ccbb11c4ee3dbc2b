using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using AlbeDor;
using GRpcBase;
using LorvadexMain.MainUI;
using Microsoft.Win32;
using Newtonsoft.Json;
using RpcProto;

namespace LorvadexMain.Utils
{
    public enum CoreErrorNO
    {
        Ok = 0,
        CoreOpenTimeout,
        CoreBinNotExist,
        CoreStartFailed,
    }

    public static class MainCommon
    {
        /// <summary>
        /// Starts oavcore when it is not running, then connects to it at the ini's port.
        /// </summary>
        public static async Task<(CoreErrorNO, RpcBase)> RestartCoreService(BaseAppContext ctx)
        {
            if (!ctx.ExeMutexInfo.IsExeRunning("oavcore"))
            {
                string corePath = Path.Combine(ctx.AppDir, "oavcore.exe");
                if (!File.Exists(corePath))
                    return (CoreErrorNO.CoreBinNotExist, null);
                if (!Common.RunApp(true, true, corePath, ""))
                    return (CoreErrorNO.CoreStartFailed, null);
            }
            var client = new RpcBase(RpcBase.OAVWS_CLIENT_ID.CLIENT_ID_OAVMAIN, ctx.Logger);
            if (!await client.StartRpcClientAsync(ctx.AppConfigIni, ctx.AppVer, 10))
                return (CoreErrorNO.CoreOpenTimeout, null);
            return (CoreErrorNO.Ok, client);
        }

        /// <summary>
        /// Checks the registration content sent by the web server and saves it; null on success,
        /// otherwise the reason it was refused.
        /// </summary>
        public static string ParseAndSaveWebRegInfo(string file, string content)
        {
            try
            {
                var info = JsonConvert.DeserializeObject<REGFILEBASEINFO>(content);
                if (string.IsNullOrEmpty(info.Version))
                    return "invalid register info: no version";
                File.WriteAllText(file, content, Encoding.UTF8);
                return null;
            }
            catch (Exception ex)
            {
                return "invalid register info: " + ex.Message;
            }
        }

        /// <summary>
        /// XORs the bytes with a key stream made from uuid and seed; the same call encrypts and decrypts.
        /// </summary>
        public static byte[] EnDeCrypt(string uuid, string seed, byte[] data)
        {
            var result = new byte[data.Length];
            using (var sha = SHA256.Create())
            {
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(uuid + "|" + seed));
                byte[] block = null;
                for (int i = 0; i < data.Length; i++)
                {
                    if (i % key.Length == 0)
                        block = sha.ComputeHash(key.Concat(BitConverter.GetBytes(i / key.Length)).ToArray());
                    result[i] = (byte)(data[i] ^ block[i % key.Length]);
                }
            }
            return result;
        }

        /// <summary>
        /// The kind of an engine answer: black with a heuristic name is suspicious, black otherwise a
        /// virus; the extend type marks encrypted, bad and big files.
        /// </summary>
        public static ScanResultDataType ClassifyScanAnswer(RespScanFile resp)
        {
            if (resp.WbgState == (int)FileWhiteBlackGrayStatus.Black)
                return resp.VirusName.Contains("Heuristic") ? ScanResultDataType.Suspicious : ScanResultDataType.Virus;
            switch ((FileExtendType)resp.ExtendType)
            {
                case FileExtendType.ExtendTypeEncrypted:
                    return ScanResultDataType.Encrypted;
                case FileExtendType.ExtendTypeBADFILE:
                    return ScanResultDataType.BadFile;
                case FileExtendType.ExtendTypeBigFile:
                    return ScanResultDataType.BigFile;
                default:
                    return ScanResultDataType.None;
            }
        }

        /// <summary>
        /// Reads each setting from the ini's AppSetting section under its property name (bools as 1/0).
        /// </summary>
        public static void LoadSettings(IniOperations iniOp, SettingPageViewModel settings)
        {
            var saved = iniOp.ReadSection("AppSetting");
            foreach (var prop in typeof(SettingPageViewModel).GetProperties())
            {
                if (!saved.TryGetValue(prop.Name, out string value))
                    continue;
                if (prop.PropertyType == typeof(bool))
                    prop.SetValue(settings, value == "1");
                else if (int.TryParse(value, out int number))
                    prop.SetValue(settings, number);
            }
        }

        /// <summary>
        /// Writes the changed setting back to the ini's AppSetting section.
        /// </summary>
        public static void SaveSetting(IniOperations iniOp, SettingPageViewModel settings, string propertyName)
        {
            object value = typeof(SettingPageViewModel).GetProperty(propertyName).GetValue(settings);
            iniOp.WriteString("AppSetting", propertyName, value is bool b ? (b ? "1" : "0") : value.ToString());
        }

        /// <summary>
        /// Applies the settings that act outside the ini, under HKCU: RightMenuScan registers (or
        /// removes) the Explorer right-click entry that starts exePath with the clicked file or
        /// folder, AutoStartOnSystemStartup names (or removes) exePath under the Run key.
        /// </summary>
        public static void ApplyShellSettings(SettingPageViewModel settings, string exePath, string menuText)
        {
            foreach (string type in new[] { "*", "Directory" })
            {
                string shellKey = @"Software\Classes\" + type + @"\shell\LorvadexScan";
                if (!settings.RightMenuScan)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(shellKey, false);
                    continue;
                }
                using (var key = Registry.CurrentUser.CreateSubKey(shellKey))
                    key.SetValue("", menuText);
                using (var key = Registry.CurrentUser.CreateSubKey(shellKey + @"\command"))
                    key.SetValue("", "\"" + exePath + "\" \"%1\"");
            }
            using (var run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                if (settings.AutoStartOnSystemStartup)
                    run.SetValue("LorvadexMain", "\"" + exePath + "\"");
                else
                    run.DeleteValue("LorvadexMain", false);
            }
        }

        /// <summary>
        /// The daily scheduled scan and clean is due when it is on, now is in its hour and it has
        /// not started on this day (lastRunDay) yet.
        /// </summary>
        public static bool IsTimerScanCleanDue(SettingPageViewModel settings, DateTime now, DateTime lastRunDay)
        {
            return settings.TimerScanClean && now.Hour == settings.TimerScanCleanHour && now.Date != lastRunDay;
        }

        public static BitmapImage Bitmap2BitmapImage(Bitmap bitmap)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
