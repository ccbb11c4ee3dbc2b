/*
 * Checks a server for a newer application package, downloads it with resume support, verifies it
 * and launches it as the installer. mUpdateInfo is the shared state: CheckForUpdate or
 * CheckLocalUpdate set it, and DownloadUpdate, SaveUpdateInfoToFile and GetUpdateVersion read it,
 * so a check has to succeed before a download. A finished download is kept as an .exe plus a .json
 * holding its expected size and MD5. A later run can confirm that pair with CheckLocalUpdate and
 * hand it to ShellLocalUpdateApp. The update operations catch and log their own exceptions and
 * report failure through their results.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Windows.Forms;

namespace AlbeDor
{
    /// <summary>
    /// Progress snapshot raised after each written chunk. Its byte counts include any part resumed
    /// from an earlier attempt.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(int percentage, long downloadedSize, long totalSize)
        {
            Percentage = percentage;
            DownloadedSize = downloadedSize;
            TotalSize = totalSize;
        }

        public int Percentage { get; }
        public long DownloadedSize { get; }
        public long TotalSize { get; }
    }

    /// <summary>
    /// Server reply describing one package. It is also written to and read back from the local
    /// .json file, so its JSON names define that file's layout too. Size is in bytes and is
    /// compared with the file length; Md5 is compared as an exact string with the output of
    /// Common.CalculateMD5.
    /// </summary>
    public class UpdateInfo
    {
        [JsonProperty("force_update")]
        public bool ForceUpdate { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("md5")]
        public string Md5 { get; set; }
        [JsonProperty("size")]
        public int Size { get; set; }
        [JsonProperty("desc")]
        public string Desc { get; set; }
        public UpdateInfo()
        {
        }
    }

    public class UpdateMgr
    {
        private readonly string mServerHost;
        private readonly string mDownDir;
        private readonly Serilog.ILogger mLogger;
        /// <summary>
        /// Null until a server check or local check succeeds.
        /// </summary>
        private UpdateInfo mUpdateInfo;
        /// <summary>
        /// With filePrefix app the three paths are app.json, app.exe and app.tmp in mDownDir. The
        /// .tmp holds a partial download between attempts.
        /// </summary>
        private readonly string mUpdateJsonFile;
        private readonly string mUpdatePKGFile;
        private readonly string mUpdateTempFile;

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        public UpdateMgr(string serverHost, string downDir,string filePrefix, Serilog.ILogger logger)
        {
            mServerHost = serverHost;
            mDownDir = downDir;
            mLogger = logger;
            // This sets the allowed protocols for the whole process, not just for this object.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 |
                System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;
            mUpdateJsonFile = System.IO.Path.Combine(mDownDir, filePrefix+".json");
            mUpdatePKGFile = System.IO.Path.Combine(mDownDir, filePrefix + ".exe");
            mUpdateTempFile = System.IO.Path.Combine(mDownDir, filePrefix + ".tmp");
            mUpdateInfo = null;
        }

        /// <summary>
        /// Returns null before any check has succeeded.
        /// </summary>
        public string GetUpdateVersion()
        {
            if(mUpdateInfo==null)
                return null;
            return mUpdateInfo.Version;
        }

        /// <summary>
        /// Confirms that a previously downloaded package is ready to install. Both files must
        /// exist, the .json must parse with a non-empty Md5, and the .exe must match its Size and
        /// MD5. Only a full match replaces mUpdateInfo. Each check is cheaper than the next, so the
        /// MD5 hash runs last.
        /// </summary>
        public bool CheckLocalUpdate()
        {
            bool ret = false;
            try
            {
                mLogger.Information("CheckLocalUpdate check update in file is exist?");
                if (!System.IO.File.Exists(mUpdateJsonFile))
                    return false;

                mLogger.Information("check update package file is exist");
                if (!System.IO.File.Exists(mUpdatePKGFile))
                    return false;

                mLogger.Information("load update info file");
                var updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(System.IO.File.ReadAllText(mUpdateJsonFile));
                if (updateInfo == null || updateInfo.Md5 == null || updateInfo.Md5.Length == 0)
                    return false;

                mLogger.Information("check update package file size");
                System.IO.FileInfo info = new System.IO.FileInfo(mUpdatePKGFile);
                if (info.Length != updateInfo.Size)
                    return false;

                mLogger.Information("check update package file md5");
                if (Common.CalculateMD5(mUpdatePKGFile) == updateInfo.Md5)
                {
                    mLogger.Information("check update package file md5 success");
                    mUpdateInfo = updateInfo;
                    ret = true;
                }
            }
            catch(Exception ex)
            {
                mLogger.Error(ex, "CheckLocalUpdate");
            }
            return ret;
        }

        /// <summary>
        /// Deletes only the package. The .json stays, but CheckLocalUpdate fails while the .exe is
        /// missing.
        /// </summary>
        public void ResetLocalUpdateInfo()
        {
            try
            {
                if (System.IO.File.Exists(mUpdatePKGFile))
                    System.IO.File.Delete(mUpdatePKGFile);
            }
            catch (Exception ex)
            {
                mLogger.Error(ex, "ResetLocalUpdateInfo");
            }
        }

        public void ShellLocalUpdateApp()
        {
            try
            {
                mLogger.Information("PromptUserToUpdate: start update program");

                // GetTempFileName creates an empty file with a unique name and only that name is
                // reused, so tmpAB12.tmp gives oavupdate_tmpAB12.exe in the same folder.
                string tmpFileName = System.IO.Path.GetTempFileName();
                string tmpDir = System.IO.Path.GetDirectoryName(tmpFileName);
                string baseName = System.IO.Path.GetFileNameWithoutExtension(tmpFileName);
                string destPkg = System.IO.Path.Combine(tmpDir,"oavupdate_" + baseName +".exe");
                if (System.IO.File.Exists(destPkg))
                    System.IO.File.Delete(destPkg);
                // Moving the file clears the download folder, and deleting the .json afterwards
                // stops CheckLocalUpdate from offering the same package again. If the move throws,
                // the .json stays and nothing is started.
                System.IO.File.Move(mUpdatePKGFile, destPkg);
                System.IO.File.Delete(mUpdateJsonFile);
                System.Diagnostics.Process.Start(destPkg);
            }
            catch (Exception ex)
            {
                mLogger.Error(ex, "PromptUserToUpdate");
            }
        }

        /// <summary>
        /// Posts the versions dictionary as a JSON object to mServerHost plus uri and blocks until
        /// the reply arrives. An update counts only when the reply parses with a non-empty Url and
        /// a Size above 1000 bytes; it then becomes mUpdateInfo. updateInfo may be filled even when
        /// false is returned, and any exception gives false with a logged message.
        /// </summary>
        public bool CheckForUpdate(string uri,
            Dictionary<string, string> versions, out UpdateInfo updateInfo)
        {
            updateInfo = null;
            bool hasUpdate = false;
            try
            {
                string url = mServerHost + uri;
                mLogger.Information("CheckForUpdate: url=" + url);

                string strDict = JsonConvert.SerializeObject(versions);
                mLogger.Information("CheckForUpdate: versions json=" + strDict);


                using (var httpClient = new HttpClient())
                {
                    var content = new StringContent(strDict);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var response = httpClient.PostAsync(url, content).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = response.Content.ReadAsStringAsync().Result;

                        mLogger.Information("CheckForUpdate: response json=" + responseString);

                        updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(responseString);
                        if (updateInfo != null && updateInfo.Url != null && updateInfo.Url.Length > 0 && updateInfo.Size > 1000)
                        {
                            mUpdateInfo = updateInfo;
                            hasUpdate = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                mLogger.Error("update failed");
            }
            return hasUpdate;
        }

        /// <summary>
        /// Writes mUpdateInfo to the .json file, overwriting any existing one. Returns false when
        /// no check has succeeded yet or the write fails.
        /// </summary>
        public bool SaveUpdateInfoToFile()
        {
            bool ret = false;
            try
            {
                if (mUpdateInfo == null)
                    return false;

                var jsonStr = JsonConvert.SerializeObject(mUpdateInfo);
                System.IO.File.WriteAllText(mUpdateJsonFile, jsonStr);
                ret = true;
            }
            catch(Exception ex)
            {
                mLogger.Error(ex, "SaveUpdateInfoToFile");
            }
            return ret;
        }

        /// <summary>
        /// Downloads mUpdateInfo.Url into the .tmp file, resuming from its current length, then
        /// checks size and MD5 before renaming it to the .exe and saving the .json. On a size or
        /// MD5 mismatch the .tmp is deleted so the next attempt starts over. On cancellation it is
        /// kept so the next attempt resumes.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DownloadUpdate(CancellationToken cancellationToken)
        {
            bool ret = false;
            try
            {
                mLogger.Information("check update info fields");
                // A Size under 10 bytes is rejected here, a looser bound than the 1000 used by
                // CheckForUpdate.
                if(mUpdateInfo==null || mUpdateInfo.Url==null || mUpdateInfo.Url.Length==0 || mUpdateInfo.Size<10)
                {
                    mLogger.Error(string.Format("update info fields is invalid, updateinfo:{0}", mUpdateInfo));
                    return false;
                }
                int totalSize = mUpdateInfo.Size;

                mLogger.Information("download update package file");
                using (HttpClient client = new HttpClient())
                {
                    System.IO.Directory.CreateDirectory(mDownDir);
                    // 获取已下载文件的大小
                    long existingSize = 0;
                    // With 3000 bytes already in the .tmp, the request asks for bytes=3000-, which
                    // is the rest of the file.
                    if (System.IO.File.Exists(mUpdateTempFile))
                    {
                        existingSize = new System.IO.FileInfo(mUpdateTempFile).Length;
                    }

                    // 设置 HTTP 请求头部，实现断点续传
                    client.DefaultRequestHeaders.Add("Range", $"bytes={existingSize}-");
                    var response = await client.GetAsync(mUpdateInfo.Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    // A token cancelled by the time the headers arrive ends the attempt with false
                    // and leaves the .tmp as it was.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        mLogger.Information("download update package file is cancelled");
                        return false;
                    }
                    if (response.IsSuccessStatusCode)
                    {
                        // A server that ignores the range sends the whole file, which replaces the part.
                        if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                            existingSize = 0;
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // Append continues a partial file. Create truncates it when starting
                            // from zero, so a full response never lands after old bytes.
                            using (var fs = new System.IO.FileStream(mUpdateTempFile, existingSize > 0 ? System.IO.FileMode.Append : System.IO.FileMode.Create))
                            {
                                var buffer = new byte[8192];
                                long downloadedSize = existingSize;
                                
                                int bytesRead;
                                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                {
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        mLogger.Information("download update package file is cancelled");
                                        return false;
                                    }
                                    fs.Write(buffer, 0, bytesRead);
                                    downloadedSize += bytesRead;
                                    // The percentage uses the expected size: 5,000,000 of
                                    // 20,000,000 bytes gives 25.
                                    DownloadProgressChanged?.Invoke(this, new DownloadProgressEventArgs((int)(downloadedSize * 100 / totalSize), downloadedSize, totalSize));
                                }
                            }
                        }
                        mLogger.Information("check update package file size");
                        System.IO.FileInfo info = new System.IO.FileInfo(mUpdateTempFile);
                        // The length check runs before hashing, so a short or oversized file is
                        // rejected without computing its MD5.
                        if (info.Length != mUpdateInfo.Size)
                        {
                            //删除临时文件
                            try
                            {
                                System.IO.File.Delete(mUpdateTempFile);
                            }
                            catch(Exception ex)
                            {
                                mLogger.Error(ex, "DownloadUpdate");
                            }
                            mLogger.Error(string.Format("update package file size is invalid, size:{0}, updateinfo:{1}", info.Length, mUpdateInfo));
                            return false;
                        }

                        mLogger.Information("check update package file md5");
                        string md5 = Common.CalculateMD5(mUpdateTempFile);
                        if (md5 != mUpdateInfo.Md5)
                        {
                            //删除临时文件
                            try
                            {
                                System.IO.File.Delete(mUpdateTempFile);
                            }
                            catch(Exception ex)
                            {
                                mLogger.Error(ex, "DownloadUpdate");
                            }
                            mLogger.Error(string.Format("update package file md5 is invalid, md5:{0}, updateinfo:{1}", md5, mUpdateInfo));
                            return false;
                        }

                        mLogger.Information("download update package file success");
                        // Any older package is deleted first because File.Move fails when the
                        // target already exists.
                        if (System.IO.File.Exists(mUpdatePKGFile))
                            System.IO.File.Delete(mUpdatePKGFile);
                        System.IO.File.Move(mUpdateTempFile, mUpdatePKGFile);

                        // Its result does not affect the return value. If the .json cannot be
                        // written the method still returns true, but CheckLocalUpdate will not
                        // find the pair later.
                        SaveUpdateInfoToFile();
                        await System.Threading.Tasks.Task.Delay(300);
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(ex, "DownloadUpdate");
            }
            return ret;
        }
    }
}
