using System;
using System.Diagnostics;
using System.IO;

namespace AppMutex
{
    /// <summary>
    /// 进程运行标记：每个程序在临时目录下写一个记录自身进程号的标记文件，其它进程据此判断它是否在运行
    /// （命名互斥量在 Mono 下不跨进程共享）。
    /// </summary>
    public class ExeMutex
    {
        private string? OwnFlagFile;

        private static string FlagFilePath(string exeName)
        {
            return Path.Combine(Path.GetTempPath(), "lorvadex_" + exeName.ToLower() + ".running");
        }

        /// <summary>
        /// Marks exeName as running in this process; false when another live process holds the flag.
        /// </summary>
        public bool SetExeRunningFlag(string exeName)
        {
            int pid = Process.GetCurrentProcess().Id;
            int owner = ReadFlagPid(exeName);
            if (owner != 0 && owner != pid)
                return false;
            File.WriteAllText(FlagFilePath(exeName), pid.ToString());
            OwnFlagFile = FlagFilePath(exeName);
            return true;
        }

        public bool IsExeRunning(string exeName)
        {
            return ReadFlagPid(exeName) != 0;
        }

        public void RemoveExeRunningFlag()
        {
            try
            {
                if (OwnFlagFile != null && File.Exists(OwnFlagFile))
                    File.Delete(OwnFlagFile);
                OwnFlagFile = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        // The process id in the flag file, or 0 when there is no flag or its process has ended.
        private static int ReadFlagPid(string exeName)
        {
            try
            {
                string file = FlagFilePath(exeName);
                if (!File.Exists(file) || !int.TryParse(File.ReadAllText(file).Trim(), out int pid))
                    return 0;
                using (var proc = Process.GetProcessById(pid))
                {
                    return proc.HasExited ? 0 : pid;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
