/*
 * Plain data holders shared across the app. They cover a host and version description and a
 * product recommendation whose JSON keys are mapped with Newtonsoft attributes. EventArgs
 * subclasses carry a plugin description, a day count until expiry, a scan verdict and a
 * recommended product with its icon. BaseAppContext gathers app-wide paths, settings, loggers,
 * identifiers and handles into one object. None of these types hold logic beyond constructors that
 * copy their arguments into properties.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Serilog;
using AppMutex;

namespace AlbeDor
{
    public class SystemInfo
    {
        public string? HostName { get; set; }
        public string? HostVersion { get; set; }
        public string? AddinVersion { get; set; }
        public string? CoreVersion { get; set; }

        public SystemInfo()
        {
        }
    }
    
    public class ProductRecommend
    {
        /// <summary>
        /// The attribute strings, such as "product_id", are the JSON keys used for both reading and
        /// writing. Renaming a C# property leaves the wire format unchanged, but editing a string
        /// stops that key from matching.
        /// </summary>
        [JsonProperty("product_id")]
        public string? ProductId { get; set; }
        [JsonProperty("product_name")]
        public string? ProductName { get; set; }
        [JsonProperty("product_desc")]
        public string? ProductDesc { get; set; }
        [JsonProperty("icon_url")]
        public string? IconUrl { get; set; }
        [JsonProperty("web_page")]
        public string? WebPage { get; set; }
        [JsonProperty("view_page")]
        public string? ViewPage { get; set; }
        [JsonProperty("download_url")]
        public string? DownloadUrl { get; set; }
    }
    public class PluginDeadEventArgs : EventArgs
    {
        public string? PluginDesc { get; set; }

        public PluginDeadEventArgs(string desc) {
            PluginDesc = desc;
        }
    }

    public class SoonToExpireEventArgs : EventArgs
    {
        public int DaysToExpire { get; set; }
        public SoonToExpireEventArgs(int diffDays)
        {
            // The value is stored as given, with no range check, so zero or negative day counts
            // pass through to handlers.
            DaysToExpire = diffDays;        
        }
    }

    public class ScanVirusDoneEventArgs : EventArgs
    {
        public bool IsVirus { get; set; }   
        public string? VirusName { get; set; }
        public bool IsCleaned { get; set; }

        /// <summary>
        /// The arguments are stored as given. IsVirus and IsCleaned are independent flags, so every
        /// combination can be constructed.
        /// </summary>
        public ScanVirusDoneEventArgs(bool isVirus, string virusName, bool isCleaned)
        {
            IsVirus = isVirus;
            VirusName = virusName;
            IsCleaned = isCleaned;
        }
    }

    public class ProductRecommendDoneEventArgs : EventArgs
    {
        public Bitmap? ProductIcon { get; set; }
        public ProductRecommend? Product { get; set; }

        public ProductRecommendDoneEventArgs(ProductRecommend product, Bitmap bitmapIcon)
        {
            Product = product;
            ProductIcon = bitmapIcon;
        }
    }

    /// <summary>
    /// Mixes public fields with one auto-property. AppLanguage is the only member given a starting
    /// value, "zh-CN". The reference members start null, and ExitAppCtx starts as the default
    /// token, which never signals cancellation.
    /// </summary>
    public class BaseAppContext
    {
        public string? AppDir;
        public string? AppTitle;
        public string AppLanguage { get; set;} = "zh-CN";
        public string? AppVer;
        public string? DownloadDir;
        public string? UserProgramDataDir;
        public string? AppTempDir;
        public IniOperations? AppConfigIni;
        public string? WebServerHost;
        public string? CloudScanHost;

        public CancellationToken ExitAppCtx;
        public ILogger? Logger;
        public ExeMutex? ExeMutexInfo;
        public string? Uuid;
        public string? MachineIDHash;

        public ILogger? ScanLogger;
        /// <summary>
        /// Stays null until some code assigns a dictionary, so readers must check before looking up
        /// entries.
        /// </summary>
        public Dictionary<string, object>? ExtInterface = null;
    }
}
