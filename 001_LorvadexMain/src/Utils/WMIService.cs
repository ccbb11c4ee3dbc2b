/*
 * Asks WMI whether a named Windows service exists and whether its registered command line contains
 * a given executable path. Any query failure is logged and treated as no match.
 */
using System;
using System.Management;
using Serilog;

namespace LorvadexMain.Utils
{
    /// <summary>
    /// Windows 服务查询（WMI）
    /// </summary>
    public class WMIService
    {
        private readonly ILogger AppLogger;

        public WMIService(ILogger logger)
        {
            AppLogger = logger;
        }

        /// <summary>
        /// True when the service is installed and runs the given executable.
        /// </summary>
        public bool IsValidService(string serviceName, string exePath)
        {
            try
            {
                // Single quotes are doubled so that a name containing one stays inside the WQL
                // string literal and does not end it.
                using (var searcher = new ManagementObjectSearcher("SELECT PathName FROM Win32_Service WHERE Name = '" + serviceName.Replace("'", "''") + "'"))
                {
                    foreach (ManagementObject service in searcher.Get())
                    {
                        string pathName = service["PathName"]?.ToString() ?? "";
                        // PathName holds the whole command line, often quoted and with arguments,
                        // so a case-insensitive substring test is used instead of equality.
                        if (pathName.IndexOf(exePath, StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "query service failed");
            }
            return false;
        }
    }
}
