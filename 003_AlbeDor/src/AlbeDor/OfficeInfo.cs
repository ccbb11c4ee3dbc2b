/*
 * Gathers the places where the current Windows user's Office or WPS documents and startup items
 * live, so they can be scanned. The constructor runs two lookups once and keeps their results: the
 * per-user startup folders under roaming AppData, and the program that the registry file
 * association uses to open macro-enabled Excel workbooks. GetOfficeScanDirFileList then merges
 * four sources into one list: Excel's install-folder startup directories, the user startup
 * folders, the Microsoft Office recent-file lists and the WPS recent-file lists. Each helper
 * returns an empty string on success or a short message on failure, and puts only entries that
 * exist on disk in its out list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlbeDor
{
    public class OfficeInfo
    {
        private Serilog.ILogger Applogger ;
        /// <summary>
        /// Detected spreadsheet program, left unset when detection fails. The Microsoft Office MRU
        /// and trusted-directory lookups read it and do nothing unless its AppType is Excel.
        /// </summary>
        private OfficeAppInfo DocAppInfo;
        /// <summary>
        /// Lower-cased full paths of the user startup folders that exist, used as prefixes by
        /// IsOfficeStartUpDir.
        /// </summary>
        private List<string> officeStartUpDirs = new List<string>();


        public OfficeInfo(Serilog.ILogger applogger)
        {
            officeStartUpDirs = new List<string>();
            // The logger is assigned before the lookups below because their error paths write to
            // it.
            this.Applogger = applogger;
            List<string> outList = new List<string>();
            string msg = GetUserOfficeStartUPDirs(out outList);
            // On failure the list stays empty, so IsOfficeStartUpDir then returns false for every
            // path.
            if (string.IsNullOrEmpty(msg))
                officeStartUpDirs = outList;

            OfficeAppInfo appInfo;
            msg = GetUserExcelWpsInfo(out appInfo);
            if (string.IsNullOrEmpty(msg))
                DocAppInfo = appInfo;
        }


        public bool IsOfficeStartUpDir(string dirPath)
        {
            if (string.IsNullOrEmpty(dirPath)) return false;
            string lowerDirPath =  dirPath.ToLower();
            foreach (string path in officeStartUpDirs)
            {
                if (lowerDirPath.StartsWith(path))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Fills name, major version, folder, full path and type from the program registered to
        /// open macro-enabled Excel workbooks. Any failure, including a missing registry key,
        /// returns a fixed error message and leaves officeAppInfo as a fresh, unfilled object.
        /// </summary>
        public string GetUserExcelWpsInfo(out OfficeAppInfo officeAppInfo)
        {
            string retMsg = "";
            officeAppInfo = new OfficeAppInfo();
            try
            {
                string keyPath = @"Excel.SheetMacroEnabled.12\shell\Open\command";
                var commandKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyPath);
                // The key's default value holds the open command. If the key is absent, OpenSubKey
                // returns null, this line throws, and the catch below handles it.
                string officeOpenCommand = commandKey.GetValue("").ToString();
                commandKey.Close();
                string officeAppPath = "";
                // A quoted command like "C:\Office\EXCEL.EXE" "%1" yields the text between the
                // first two quotes, C:\Office\EXCEL.EXE. An unquoted command yields everything
                // before its first space.
                if (officeOpenCommand.Contains("\""))
                {
                    int index1 = officeOpenCommand.IndexOf("\"");
                    int index2 = officeOpenCommand.IndexOf("\"", index1 + 1);
                    officeAppPath = officeOpenCommand.Substring(index1 + 1, index2 - index1 - 1);
                }
                else
                    officeAppPath = officeOpenCommand.Split(' ')[0];

                var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(officeAppPath);

                // Only the major version is kept. A FileVersion of 16.0.5 (Build) becomes 16
                // because the dot split runs last and overrides the space split. That value fills
                // the {0}.0 part of the Office registry paths, giving 16.0.
                string version = "";
                if (versionInfo.FileVersion.Contains(" "))
                    version = versionInfo.FileVersion.Split(' ')[0];
                else
                    version = versionInfo.FileVersion;
                if (versionInfo.FileVersion.Contains("."))
                    version = versionInfo.FileVersion.Split('.')[0];

                // GetFullPath makes the extracted path absolute before the folder and base name
                // are taken from it.
                string installdir = System.IO.Path.GetFullPath(officeAppPath);
                string dir = System.IO.Path.GetDirectoryName(installdir);
                string filename = System.IO.Path.GetFileNameWithoutExtension(installdir);
                officeAppInfo.AppName = filename;
                officeAppInfo.AppVer = version;
                officeAppInfo.InstallDir = dir;
                officeAppInfo.AppFullPath = installdir;
                // The type is chosen from the executable's base name, ignoring case: EXCEL.EXE
                // gives Excel, WPS.EXE gives Wps, and anything else gives Other.
                if (filename.Equals("excel", StringComparison.OrdinalIgnoreCase))
                    officeAppInfo.AppType = OfficeAppType.Excel;
                else if (filename.Equals("wps", StringComparison.OrdinalIgnoreCase))
                    officeAppInfo.AppType = OfficeAppType.Wps;
                else
                    officeAppInfo.AppType = OfficeAppType.Other;
            }
            catch (Exception)
            {
                retMsg = "get office info failed. unknown error";
            }

            return retMsg;
        }


        /// <summary>
        /// Reports whether a per-user add-in key exists. For host Excel it opens
        /// SOFTWARE\Microsoft\Office\Excel\Addins\LorvadexImmunityExcelAddin under
        /// HKEY_CURRENT_USER. Only the key's presence counts, not its values, and any registry
        /// exception yields false.
        /// </summary>
        public static bool IsAddinInstalledFromReg(string host)
        {
            bool isInstalled = false;
            try
            {
                string keyPath = @"SOFTWARE\Microsoft\Office\" + host + "\\Addins\\LorvadexImmunity" + host + "Addin";
                using (var addinRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    isInstalled = addinRegistryKey != null;
                }
            }
            catch (Exception)
            {
            }
            return isInstalled;
        }


        /// <summary>
        /// The result mixes folders (install and user startup folders) with individual recent
        /// files, in that order. Duplicates are removed by exact, case-sensitive string match.
        /// </summary>
        public string GetOfficeScanDirFileList(out List<string> outList)
        {
            string msg = "";
            outList = new List<string>();

            try
            {
                List<string> tmpList;
                // A source is added only when it reports no message and a non-empty list. A
                // failing source is logged at debug level and skipped, so one failure does not
                // stop the rest.
                msg = GetMSOfficeTrustedDirectories(out tmpList);
                Applogger.Debug("GetMSOfficeTrustedDirectories msg:" + msg);
                if (string.IsNullOrEmpty(msg) && tmpList?.Count > 0)
                    outList.AddRange(tmpList);

                // The startup folders are looked up again here rather than taken from
                // officeStartUpDirs filled by the constructor.
                msg = GetUserOfficeStartUPDirs(out tmpList);
                Applogger.Debug("GetUserOfficeStartUPDirs msg:" + msg);
                if (string.IsNullOrEmpty(msg) && tmpList?.Count > 0)
                    outList.AddRange(tmpList);

                msg = GetMSOfficeFileMRU(out tmpList);
                Applogger.Debug("GetMSOfficeFileMRU msg:" + msg);
                if (string.IsNullOrEmpty(msg) && tmpList?.Count > 0)
                    outList.AddRange(tmpList);

                msg = GetWPSOfficeFileMRU(out tmpList);
                Applogger.Debug("GetWPSOfficeFileMRU msg:" + msg);
                if (string.IsNullOrEmpty(msg) && tmpList?.Count > 0)
                    outList.AddRange(tmpList);

                if (outList.Count > 0)
                    outList = outList.Distinct().ToList();
            }
            catch (Exception ex)
            {
                this.Applogger.Error(ex, "get office scan dir list error");
            }

            // The returned message comes from the last source, the WPS lookup, so earlier failures
            // show only in the log.
            return msg;
        }


        /// <summary>
        /// Reads both the File MRU value list and the per-account User MRU subkeys for Excel and
        /// Word, using the detected major version. With AppVer 16 the first key is
        /// Software\Microsoft\Office\16.0\excel\File MRU under HKEY_CURRENT_USER.
        /// </summary>
        public string GetMSOfficeFileMRU(out List<string> outPathList)
        {
            string msg = "";
            outPathList = new List<string>();
            try
            {
                // Recent files are read only when the association points at Excel. For WPS or an
                // unknown program the method returns a message and an empty list.
                if(DocAppInfo.AppType != OfficeAppType.Excel)
                {
                    msg = "not found ms office app";
                    return msg;
                }
                string keyFormat = @"Software\Microsoft\Office\{0}.0\{1}\File MRU";
                List<string> officeTypeList = new List<string>() { "excel", "word" };
                foreach (string officeType in officeTypeList)
                {
                    string readKey = string.Format(keyFormat, DocAppInfo.AppVer, officeType);
                    List<string> tmpList;
                    string tmpMsg = GetItemOfficeFileMRU(readKey, out tmpList);
                    // A missing key for one program is logged and skipped, so the other program's
                    // list is still read.
                    if (!string.IsNullOrEmpty(tmpMsg))
                    {
                        this.Applogger.Error(tmpMsg);
                    }
                    else
                    {
                        if (tmpList != null)
                        {
                            outPathList.AddRange(tmpList);
                        }
                    }
                }

                keyFormat = @"Software\Microsoft\Office\{0}.0\{1}\User MRU";
                foreach (string officeType in officeTypeList)
                {
                    string readKey = string.Format(keyFormat, DocAppInfo.AppVer, officeType);
                    List<string> tmpList;
                    string tmpMsg = GetItemOfficeUserMRU(readKey, out tmpList);
                    if (!string.IsNullOrEmpty(tmpMsg))
                    {
                        this.Applogger.Error(tmpMsg);
                    }
                    else
                    {
                        if (tmpList != null)
                        {
                            outPathList.AddRange(tmpList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "get ms office file mru failed.";
                this.Applogger.Error(ex, msg);
            }
            return msg;
        }


        /// <summary>
        /// Checks the templates, Excel and Word folders under roaming Microsoft AppData and returns
        /// those that exist. They are lower-cased so IsOfficeStartUpDir can prefix-match a
        /// lower-cased input.
        /// </summary>
        private string GetUserOfficeStartUPDirs(out List<string> outList)
        {
            string msg = string.Empty;
            outList = new List<string>();
            try
            {                
                string appData = Environment.GetFolderPath(
                            Environment.SpecialFolder.ApplicationData);
                if (string.IsNullOrEmpty(appData))
                {
                    msg = "not found appdata directory";
                    return msg;
                }
                string appDataPath = System.IO.Path.GetFullPath(appData);
                List<string> dirTempList = new List<string>();
                dirTempList.Add(@"microsoft\templates");
                dirTempList.Add(@"microsoft\excel");
                dirTempList.Add(@"microsoft\word");

                foreach (string tmpDir in dirTempList)
                {
                    string realPath = System.IO.Path.Combine(appDataPath, tmpDir);
                    // A failing existence check skips only that folder.
                    try
                    {
                        if (System.IO.Directory.Exists(realPath))
                        {
                            outList.Add(realPath.ToLower());
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "get user office startup directories failed.";
                this.Applogger.Error(ex, msg);
            }
            return msg;
        }


        /// <summary>
        /// Each subkey under the User MRU key has its own File MRU key. Its values Item 1, Item 2
        /// and so on are read in order, and reading stops at the first missing number, so a gap
        /// hides any later items.
        /// </summary>
        private string GetItemOfficeUserMRU(string regMRUPath, out List<string> outList)
        {
            string msg = "";
            outList = new List<string>();
            try
            {
                var keyObj = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regMRUPath);
                if (keyObj == null)
                {
                    msg = "not found registry key";
                    return msg;
                }
                // The subkey names are copied before the parent key is closed, then each child key
                // is opened by its full path.
                string[] mruNameList = keyObj.GetSubKeyNames();
                keyObj.Close();

                foreach (string mruName in mruNameList)
                {
                    string fileMRUKeyPath = regMRUPath + "\\" + mruName + "\\File MRU";
                    var filemruKeyObj = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(fileMRUKeyPath);
                    if (filemruKeyObj != null)
                    {
                        string mruIndex = "";
                        //max file numbers is 50, here iterator at 60
                        for (int i = 1; i < 60; i++)
                        {
                            mruIndex = string.Format("Item {0}", i);
                            var item = filemruKeyObj.GetValue(mruIndex);
                            if (item == null)
                                break;
                            string tmpFilePath = ParseMRUFilePath(item?.ToString());
                            if (!string.IsNullOrEmpty(tmpFilePath))
                                outList.Add(tmpFilePath);
                        }
                        filemruKeyObj.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "get item office user mru failed.";
                this.Applogger.Error(ex, msg);
            }
            return msg;
        }


        /// <summary>
        /// Takes a drive path from an MRU value, starting one character before the first colon. For
        /// prefix*C:\docs\a.xlsx the colon is at index 8, so the substring from index 7 is
        /// C:\docs\a.xlsx. No colon, a colon at index 0, a file that does not exist, or an
        /// exception in the file checks gives an empty string.
        /// </summary>
        private string ParseMRUFilePath(string value)
        {
            string filePath = string.Empty;
            if (string.IsNullOrEmpty(value))
                return filePath;

            string flag = ":";
            if (!value.Contains(flag))
                return filePath;
            int index = value.IndexOf(flag);
            if (index < 1)
                return filePath;
            string tmpFilePath = value.Substring(index - 1);

            try
            {
                if (System.IO.File.Exists(tmpFilePath))
                {
                    filePath = System.IO.Path.GetFullPath(tmpFilePath);
                }
            }
            catch
            {
            }
            return filePath;
        }


        /// <summary>
        /// Reads every value in the File MRU key whose name starts with Item, in the order the
        /// registry returns them, and keeps those that parse to an existing file.
        /// </summary>
        private string GetItemOfficeFileMRU(string regMRUPath, out List<string> outList)
        {
            string msg = "";
            outList = new List<string>();
            Microsoft.Win32.RegistryKey keyObj = null;
            try
            {
                keyObj = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regMRUPath);
                if (keyObj == null)
                {
                    msg = "not found registry key";
                    return msg;
                }

                var keyValueNames = keyObj.GetValueNames();
                if (keyValueNames == null)
                {
                    msg = "not found any mru records";
                    return msg;
                }
                foreach (var itemName in keyValueNames)
                {
                    // The match is case-sensitive and on the prefix only, so any value name
                    // beginning with Item is tried.
                    if (itemName.StartsWith("Item"))
                    {
                        var value = keyObj.GetValue(itemName);
                        if (value == null)
                            continue;
                        string tmpFilePath = ParseMRUFilePath(value?.ToString());
                        if (!string.IsNullOrEmpty(tmpFilePath))
                        {
                            outList.Add(tmpFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "get item office file mru failed.";
                this.Applogger.Error(ex, msg);
            }
            finally
            {
                // Closing in finally also releases the key on the early returns and on exceptions.
                keyObj?.Close();
            }
            return msg;
        }


        /// <summary>
        /// Returns the STARTUP and XLSTART folders inside the Excel install folder when they exist.
        /// With InstallDir C:\Office\root\Office16\ the trailing backslash is trimmed and
        /// C:\Office\root\Office16\XLSTART is checked. These paths keep their original case, unlike
        /// the user startup folders.
        /// </summary>
        private string GetMSOfficeTrustedDirectories(out List<string> outList)
        {
            string msg = "";
            outList = new List<string>();
            try
            {
                if (DocAppInfo.AppType != OfficeAppType.Excel)
                {
                    msg = "not found ms office app";
                    return msg;
                }
                string officedir = System.IO.Path.GetFullPath(DocAppInfo.InstallDir.TrimEnd('\\'));
                string path = System.IO.Path.Combine(officedir, "STARTUP");
                if (System.IO.Directory.Exists(path))
                    outList.Add(path);

                path = System.IO.Path.Combine(officedir, "XLSTART");
                if (System.IO.Directory.Exists(path))
                    outList.Add(path);
            }
            catch (Exception ex)
            {
                msg = "get ms office trusted directories failed.";
                this.Applogger.Error(ex, msg);
            }
            return msg;
        }


        /// <summary>
        /// Finds the WPS version subkey under HKEY_CURRENT_USER\Software\Kingsoft\Office, then
        /// reads the recent-file lists of the et and wps programs under it.
        /// </summary>
        private string GetWPSOfficeFileMRU(out List<string> outList)
        {
            string msg = "";
            outList = new List<string>();
            Microsoft.Win32.RegistryKey keyObj = null;
            try
            {
                string baseReadPath = @"Software\Kingsoft\Office";
                keyObj = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(baseReadPath);
                if (keyObj == null)
                {
                    msg = "not found registry key";
                    return msg;
                }
                var subVerList = keyObj.GetSubKeyNames();
                string officeVer = "";
                // The first subkey that contains a dot and whose remaining characters
                // Common.IsNumber accepts is taken as the version; 6.0, for example, is tested as
                // 60. Any later version subkeys are ignored.
                foreach (var tmpKeyName in subVerList)
                {
                    if (tmpKeyName.Contains(".") &&
                        Common.IsNumber(tmpKeyName.Replace(".", "")))
                    {
                        officeVer = tmpKeyName;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(officeVer))
                {
                    msg = "not found wps version info";
                    keyObj.Close();
                    return msg;
                }
                keyObj.Close();

                string readKeyFormat = "Software\\Kingsoft\\Office\\{0}\\{1}\\RecentFiles\\Sequence";
                List<string> officeTypeList = new List<string>();
                officeTypeList.Add("et");
                officeTypeList.Add("wps");
                foreach (var officeType in officeTypeList)
                {
                    string readKey = string.Format(readKeyFormat, officeVer, officeType);
                    string tmpMsg;
                    List<string> tmpList;
                    tmpMsg = GetWpsItemOfficeFileMRU(readKey, out tmpList);
                    // A failed list is logged at information level, not as an error, and the other
                    // program's list is still read.
                    if (!string.IsNullOrEmpty(tmpMsg))
                    {
                        this.Applogger.Information("read wps mru failed, item:" + officeType + ", msg:" + tmpMsg);
                    }
                    else
                    {
                        outList.AddRange(tmpList);
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "get wps office file mru failed.";
                this.Applogger.Error(ex, msg);
            }
            finally
            {
                keyObj?.Close();
            }
            return msg;
        }


        /// <summary>
        /// Here the value names themselves are the file paths. A name is kept only if it is at
        /// least five characters long, has a colon as its second character (as in D:\a.et) and
        /// names an existing file. Only a missing key produces a message; other exceptions are
        /// swallowed, and whatever was collected is returned with an empty message.
        /// </summary>
        private string GetWpsItemOfficeFileMRU(string readKey, out List<string> outList)
        {
            outList = new List<string>();
            string msg = "";

            Microsoft.Win32.RegistryKey keyObj = null;
            try
            {
                keyObj = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(readKey);
                if (keyObj == null)
                {
                    msg = "read key failed, no wps file mru";
                    return msg;
                }
                var keyValues = keyObj.GetValueNames();
                foreach (var tmpFilePath in keyValues)
                {
                    if (string.IsNullOrEmpty(tmpFilePath) ||
                        tmpFilePath.Length < 5 ||
                        tmpFilePath[1] != ':')
                        continue;
                    try
                    {
                        if (System.IO.File.Exists(tmpFilePath))
                        {
                            outList.Add(tmpFilePath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                keyObj?.Close();
            }
            return msg;
        }
        
    }
}
