// Replacement of the Windows profile functions (GetPrivateProfileString / WritePrivateProfileString) for the ini files.
using System;
using System.Collections.Generic;
using System.IO;

namespace WPFFramework.Services
{
    internal static class IniFile
    {
        public static string Read(string path, string section, string key)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("["))
                {
                    inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && IsKey(line, key))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return null;
        }

        private static bool IsKey(string line, string key)
        {
            return (line.IndexOf('=') > 0) && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }

        public static void Write(string path, string section, string key, string value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    if (sectionEnd >= 0)
                    {
                        break;
                    }
                    if (string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase))
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (sectionEnd >= 0)
                {
                    if (IsKey(line, key))
                    {
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                    if (line.Length > 0)
                    {
                        sectionEnd = i + 1;
                    }
                }
            }

            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(path, lines);
        }
    }
}
