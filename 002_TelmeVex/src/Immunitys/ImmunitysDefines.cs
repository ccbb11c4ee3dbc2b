/*
 * Value types for the Excel scanner: one startup-folder virus file entry and the outcome of one
 * scan. A default result has VirusID Notavirus (0), which callers read as nothing found.
 */
using AlbeDor;

namespace TelmeVex.Immunitys
{
    /// <summary>
    /// 启动目录病毒文件定义
    /// </summary>
    public struct VirusXlStartDBDefine
    {
        public string VirusTemplateFileName;
        public string VirusName;
        public VirusIDS VirusID;
    }

    /// <summary>
    /// 一次查杀的结果
    /// </summary>
    public struct ScanCleanResult
    {
        public VirusIDS VirusID;
        public string VirusName;
        public bool Cleaned;
        public string Description;
    }
}
