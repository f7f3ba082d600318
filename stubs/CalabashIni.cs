// Replacement for the maker's CalabashIni library, which is not in the repo: a plain managed INI
// reader and writer with the members the parts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalabashIni
{
    public class IniFile
    {
        private string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public string ReadString(string section, string key, string defaultValue, string encoding)
        {
            if (!File.Exists(path))
                return defaultValue;
            string current = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.GetEncoding(encoding)))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (current == section && keyOf(line) == key)
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return defaultValue;
        }

        public bool ReadBool(string section, string key, bool defaultValue, string encoding)
        {
            bool value;
            return bool.TryParse(ReadString(section, key, defaultValue.ToString(), encoding), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Replaces the key's line, or adds it to its section (and the section to the file); the
        /// folder is created when missing.
        /// </summary>
        public void WriteString(string section, string key, string value, string encoding = "UTF-8")
        {
            Encoding enc = Encoding.GetEncoding(encoding);
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, enc)) : new List<string>();
            string current = null;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (current == section)
                        insertAt = i + 1;
                }
                else if (current == section && keyOf(line) == key)
                {
                    lines[i] = key + "=" + value;
                    insertAt = -2;
                    break;
                }
                else if (current == section && line.Length > 0)
                {
                    insertAt = i + 1;
                }
            }
            if (insertAt == -1)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            if (insertAt >= 0)
                lines.Insert(insertAt, key + "=" + value);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines, enc);
        }

        public void WriteBool(string section, string key, bool value, string encoding)
        {
            WriteString(section, key, value.ToString(), encoding);
        }

        private static string keyOf(string line)
        {
            int equal = line.IndexOf('=');
            return equal > 0 ? line.Substring(0, equal).Trim() : null;
        }
    }
}
