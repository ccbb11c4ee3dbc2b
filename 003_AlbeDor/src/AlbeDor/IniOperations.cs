/*
 * Reads and writes an INI file by parsing plain lines. Each read loads the whole file again, so
 * values written by another process show up on the next call. A write reloads the file, edits the
 * line list in memory and rewrites the whole file as UTF-8 without a BOM, with a static lock
 * serializing file access within the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AlbeDor
{
    /// <summary>
    /// INI 文件读写（纯托管实现，不依赖 kernel32）。每次读写都重新读取文件，其它进程的修改随即可见。
    /// </summary>
    public class IniOperations
    {
        private readonly string IniFilePath;
        private readonly Serilog.ILogger AppLogger;
        /// <summary>
        /// Static, so all instances in the process share it, even for different files. The lock is
        /// reentrant, so WriteString can call ReadLines while holding it.
        /// </summary>
        private static readonly object FileLock = new object();
        private static readonly Encoding NoBomUtf8 = new UTF8Encoding(false);

        public IniOperations(string iniFilePath, Serilog.ILogger logger)
        {
            IniFilePath = iniFilePath;
            AppLogger = logger;
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            return ReadSection(section).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public Dictionary<string, string> ReadSection(string section)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Keys that come before the first header belong to no section and are never returned.
            string current = null;
            foreach (var raw in ReadLines())
            {
                string line = raw.Trim();
                // A repeated section name reopens that section, so duplicate sections are merged.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("=") && !line.StartsWith(";"))
                {
                    // Splits at the first '=', so a=b=c gives key a and value b=c. A repeated key
                    // keeps its last value, and keys compare without case.
                    int index = line.IndexOf('=');
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            return values;
        }

        public bool WriteString(string section, string key, string value)
        {
            try
            {
                lock (FileLock)
                {
                    var lines = ReadLines();
                    int sectionLine = -1, insertAt = -1;
                    for (int i = 0; i < lines.Count; i++)
                    {
                        string line = lines[i].Trim();
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            // The next header after the matched section ends the search.
                            if (sectionLine >= 0)
                                break;
                            if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                                sectionLine = insertAt = i;
                        }
                        else if (sectionLine >= 0 && line.Contains("="))
                        {
                            // insertAt tracks the section's last key line, so a new key goes right
                            // after it. For example, writing B=2 into [general] A=1 [other] puts
                            // B=2 after A=1 and before [other].
                            insertAt = i;
                            if (string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            {
                                lines[i] = key + "=" + value;
                                File.WriteAllLines(IniFilePath, lines, NoBomUtf8);
                                return true;
                            }
                        }
                    }
                    // If the section is missing, a header is appended at the end and the key goes
                    // right under it.
                    if (sectionLine < 0)
                    {
                        lines.Add("[" + section + "]");
                        insertAt = lines.Count - 1;
                    }
                    lines.Insert(insertAt + 1, key + "=" + value);
                    // The folder may not exist yet on the first write.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(IniFilePath)));
                    File.WriteAllLines(IniFilePath, lines, NoBomUtf8);
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLogger?.Error(ex, "write ini failed");
                return false;
            }
        }

        private List<string> ReadLines()
        {
            try
            {
                lock (FileLock)
                {
                    if (File.Exists(IniFilePath))
                        return new List<string>(File.ReadAllLines(IniFilePath, Encoding.UTF8));
                }
            }
            catch (Exception ex)
            {
                AppLogger?.Error(ex, "read ini failed");
            }
            // A missing or unreadable file reads as empty, so reads return their defaults and a
            // write creates the file.
            return new List<string>();
        }
    }
}
