// Stand-in for the Org.Mentalis.Files INI file reader and writer, which cannot be had here: reads
// and writes a plain INI file ("[Section]" lines, then "Key=Value" lines).
using System.Collections.Generic;
using System.IO;

namespace Org.Mentalis.Files
{
    public class IniReader
    {
        private string fileName;

        public IniReader(string file)
        {
            fileName = file;
        }

        /// <summary>
        /// The section that Write(key, value) writes to.
        /// </summary>
        public string Section { get; set; }

        public void Write(string key, string value)
        {
            Write(Section, key, value);
        }

        public void Write(string key, int value)
        {
            Write(Section, key, value.ToString());
        }

        public void Write(string section, string key, string value)
        {
            List<string> lines = File.Exists(fileName) ? new List<string>(File.ReadAllLines(fileName)) : new List<string>();
            // Sections and keys match case-sensitively in this stub, unlike the Windows INI
            // functions, which ignore case.
            int sectionLine = lines.IndexOf("[" + section + "]");
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                sectionLine = lines.Count - 1;
            }
            int end = sectionLine + 1;
            while (end < lines.Count && !lines[end].StartsWith("["))
            {
                if (keyOf(lines[end]) == key)
                {
                    lines[end] = key + "=" + value;
                    File.WriteAllLines(fileName, lines.ToArray());
                    return;
                }
                end++;
            }
            lines.Insert(end, key + "=" + value);
            File.WriteAllLines(fileName, lines.ToArray());
        }

        public string ReadString(string section, string key, string defVal)
        {
            if (!File.Exists(fileName))
            {
                return defVal;
            }
            bool inSection = false;
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.StartsWith("["))
                {
                    inSection = line == "[" + section + "]";
                }
                else if (inSection && keyOf(line) == key)
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return defVal;
        }

        private static string keyOf(string line)
        {
            int equals = line.IndexOf('=');
            return equals < 0 ? null : line.Substring(0, equals).Trim();
        }
    }
}
