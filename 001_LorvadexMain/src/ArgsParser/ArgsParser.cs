/*
 * Turns command-line arguments into the list of paths to scan, and marks the launch as a
 * right-menu scan when at least one path remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorvadexMain.MainUI;

namespace LorvadexMain.ArgsParser
{
    /// <summary>
    /// 命令行解析：资源管理器右键菜单把要扫描的文件或目录作为参数传入
    /// </summary>
    public class ArgsParser
    {
        public ScanSourceID ScanSource { get; }
        public List<string> ScanPaths { get; }

        /// <summary>
        /// Skips the first element, the program's own path.
        /// </summary>
        public ArgsParser() : this(Environment.GetCommandLineArgs().Skip(1).ToArray())
        {
        }

        public ArgsParser(string[] args)
        {
            // For example, ["-x", "\"C:\a.doc\""] keeps only C:\a.doc.
            ScanPaths = args.Where(a => !string.IsNullOrWhiteSpace(a) && !a.StartsWith("-") && !a.StartsWith("/")).Select(a => a.Trim('"')).ToList();
            ScanSource = ScanPaths.Count > 0 ? ScanSourceID.RightMenuScan : ScanSourceID.None;
        }
    }
}
