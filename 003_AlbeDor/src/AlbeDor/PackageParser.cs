/*
 * Checks that the files of an installed application are present and large enough, against a
 * package.json manifest in the root folder. Parse loads the manifest, GetIncorrectFileList
 * compares each listed file against it, and AppIntegrityIsBroken turns any failure into a single
 * true result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace AlbeDor
{
    public struct IncorrectFileInfo
    {
        [JsonProperty("file_name")]
        public string FileName { get; set; }
        [JsonProperty("err_msg")]
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// One manifest entry. file_path is joined to the root to find the file, file_name is used only
    /// when reporting it, and min_size is the smallest length in bytes that passes.
    /// </summary>
    public struct FileSumInfo
    {
        [JsonProperty("file_name")]
        public string FileName { get; set; }
        [JsonProperty("file_path")]
        public string FilePath { get; set; }
        [JsonProperty("min_size")]
        public int MinSize { get; set; }
        [JsonProperty("file_hash")]
        public string FileHash { get; set; }
    }


    public struct PackageInfo
    {
        [JsonProperty("files")]
        public List<FileSumInfo> Files { get; set; }
    }

    /// <summary>
    /// 解析包配置文件 package.json
    /// </summary>
    public class PackageParser
    {
        public const string PACKAGE_FILE_NAME = "package.json";

        private string RootDir { get; set; }

        //解析配置文件
        private string Parse(out PackageInfo pkgInfo)
        {
            pkgInfo = new PackageInfo();
            string outMsg = "";

            var file = Path.Combine(RootDir, PACKAGE_FILE_NAME);
            // A missing manifest is returned as a message. A JSON error is printed to the console
            // and also becomes a message, and either one makes the app count as broken.
            if (!File.Exists(file))
            {
                outMsg = "lost file package.json";
                return outMsg;
            }
            string jsonText = File.ReadAllText(file);
            if (jsonText == null)
            {
                outMsg = "read file package.json failed";
                return outMsg;
            }
            try
            {
                pkgInfo = JsonConvert.DeserializeObject<PackageInfo>(jsonText);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                outMsg = "parse file package.json failed";
            }

            return outMsg;
        }

        //获取错误文件列表
        private string GetIncorrectFileList(out List<IncorrectFileInfo> fileList)
        {
            string outMsg = "";
            fileList = new List<IncorrectFileInfo>();

            PackageInfo packageInfo;
            outMsg = Parse(out packageInfo);
            if (outMsg != "")
                return outMsg;

            // An empty or absent files array counts as an error rather than as nothing to check.
            var files = packageInfo.Files;
            if (files == null || files.Count < 1)
            {
                outMsg = "not found any file in package info";
                return outMsg;
            }



            //循环检查文件完整性
            foreach (var fileInfo in files)
            {
                int minSize = fileInfo.MinSize;
                string dir = fileInfo.FilePath;
                string fileName = fileInfo.FileName;

                // Path.Combine returns file_path unchanged when it is absolute, ignoring RootDir
                // in that case.
                var realPath = Path.Combine(RootDir, dir);
                IncorrectFileInfo errInfo = new IncorrectFileInfo() ;
                if (!File.Exists(realPath))
                {
                    errInfo = new IncorrectFileInfo() { FileName = fileName, ErrMsg = "file not exist" };
                }
                else
                {
                    FileInfo tmpFile = new FileInfo(realPath);
                    // With min_size 1024, a 1000-byte file is reported as file size not match,
                    // while a file of 1024 bytes or more passes.
                    if (tmpFile.Length < minSize)
                        errInfo = new IncorrectFileInfo() { FileName = fileName, ErrMsg = "file size not match" };
                }

                // A default errInfo has a null FileName, which marks the file as fine, so an entry
                // with an empty file_name is never reported.
                if (!string.IsNullOrEmpty(errInfo.FileName))
                    fileList.Add(errInfo);
            }
            return outMsg;
        }

        //构造函数
        public PackageParser(string rootDir)
        {
            RootDir = rootDir;
        }

        /// <summary>
        /// 检查本地进程程序完整性
        /// </summary>
        /// <returns>文件完整性是否被破坏</returns>
        public bool AppIntegrityIsBroken(out List<IncorrectFileInfo> missList)
        {
            bool isBroken = false;
            missList = new List<IncorrectFileInfo>();
            try
            {
                // The app counts as broken on any message, any listed file or any exception, so a
                // missing package.json also reports broken, with an empty list.
                string result = GetIncorrectFileList(out missList);
                if (result != "" || missList.Count > 0)
                    isBroken = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                isBroken = true;
            }

            return isBroken;
        }
    }



}
