/*
 * Collects scan results into separate lists by result type, so they can be read back per type
 * after a scan. AddClassification routes a file into the list for its ScanResultDataType, and
 * GetClassification returns a new object list copied from that store. Clean failures have their
 * own add and get pair instead. Clear empties every list, so one instance can be reused across
 * runs.
 */
using LorvadexMain.Utils;
using System.Collections.Generic;
using System.Linq;

namespace LorvadexMain.MainUI
{
    /// <summary>
    /// A value type, so an entry read from VirusList is a copy; a changed copy has to be written
    /// back to alter the stored entry.
    /// </summary>
    public struct ItemFileVirusInfo
    {
        public string FullFileName { get; set; }
        public string VirusName { get; set; }
    }

    /// <summary>
    /// 分类保存扫描结果
    /// </summary>
    public class WorkResultClassification
    {
        //加密的文档(加密的大型文档)
        private List<string> EncryptedList { get; set; } = new List<string>();

        //清除失败项目
        private List<string> CleanFailedList { get; set; } = new List<string>();//里面的文件可以做白名单

        //疑似文档
        private List<string> SuspectedList { get; set; } = new List<string>();//里面的文件可以做白名单

        //病毒文档
        public List<ItemFileVirusInfo> VirusList { get; set; } = new List<ItemFileVirusInfo>();//里面的文件可以做白名单

        //损坏文档
        private List<string> BadFileList { get; set; } = new List<string>();

        // Classification
        public void AddCleanFailedItem(string cleanFailedItem)
        {
            CleanFailedList.Add(cleanFailedItem);
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that adds or removes items changes what
        /// this object holds; GetClassification copies instead.
        /// </summary>
        public List<string> GetCleanFailedList()
        {
            return CleanFailedList;
        }

        /// <summary>
        /// Returns true only for Virus, Encrypted, BadFile and Suspicious. None, BigFile,
        /// MemoryVirus and undefined values are dropped with false. virusName is kept only for
        /// Virus, and duplicates are not filtered, so the same file added twice is stored twice.
        /// </summary>
        public bool AddClassification(ScanResultDataType dataType, string fullFileName, string virusName)
        {
            bool bRet = false;

            switch (dataType)
            {
                case ScanResultDataType.Virus:
                    VirusList.Add(new ItemFileVirusInfo { FullFileName = fullFileName, VirusName = virusName });
                    bRet = true;
                    break;
                case ScanResultDataType.Encrypted:
                    EncryptedList.Add(fullFileName);
                    bRet = true;
                    break;
                case ScanResultDataType.BadFile:
                    BadFileList.Add(fullFileName);
                    bRet = true;
                    break;
                case ScanResultDataType.Suspicious:
                    SuspectedList.Add(fullFileName);
                    bRet = true;
                    break;
                default:
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Returns null rather than an empty list for the types AddClassification rejects. Virus
        /// items come back as boxed ItemFileVirusInfo copies, and other types as the stored
        /// strings; each call builds a new list, so changing it leaves the stored lists untouched.
        /// </summary>
        public List<object> GetClassification(ScanResultDataType dataType)
        {
            List<object> dstList = null;

            switch (dataType)
            {
                case ScanResultDataType.Virus:
                    dstList = VirusList.Cast<object>().ToList();
                    break;
                case ScanResultDataType.Encrypted:
                    dstList = EncryptedList.Cast<object>().ToList();
                    break;
                case ScanResultDataType.BadFile:
                    dstList = BadFileList.Cast<object>().ToList();
                    break;
                case ScanResultDataType.Suspicious:
                    dstList = SuspectedList.Cast<object>().ToList();
                    break;
                default:
                    break;
            }

            return dstList;
        }

        /// <summary>
        /// Also empties the clean-failed list, which GetClassification cannot reach.
        /// </summary>
        public void Clear()
        {
            EncryptedList.Clear();
            CleanFailedList.Clear();
            SuspectedList.Clear();
            VirusList.Clear();
            BadFileList.Clear();
        }
    }
}
