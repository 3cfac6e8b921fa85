using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DocumentCapture
{
    /// <summary>
    /// An INI document: sections of keys and values, read and written as text.
    /// Names are compared without case, as the Windows profile functions do. A missing file or key
    /// gives the default; Save writes every section and key the document holds.
    /// </summary>
    public class IniDocument
    {
        private readonly List<string> sectionOrder = new List<string>();
        /// <summary>
        /// sectionOrder keeps each name as first spelled and fixes the order Save writes; lookups
        /// here ignore case.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> sections =
            new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Replaces the content with the file's; a missing file leaves the document empty.
        /// </summary>
        public void Load(string path)
        {
            this.Clear();
            if (File.Exists(path))
            {
                // Encoding.Default is the system ANSI code page, so non-ASCII text reads back as
                // written only on a machine with the same code page.
                this.Parse(File.ReadAllText(path, Encoding.Default));
            }
        }

        public void Save(string path)
        {
            // The whole file is rewritten from the document, so comments and any lines the parser
            // skipped are lost.
            File.WriteAllText(path, this.ToString(), Encoding.Default);
        }

        /// <summary>
        /// Replaces the content with the INI text <paramref name="iniText"/>.
        /// </summary>
        public void CreateFromString(string iniText)
        {
            this.Clear();
            this.Parse(iniText ?? String.Empty);
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in this.sectionOrder)
            {
                // A section with no keys is still written, as a bare header.
                text.Append('[').Append(name).Append("]\r\n");
                foreach (KeyValuePair<string, string> entry in this.sections[name])
                {
                    text.Append(entry.Key).Append('=').Append(entry.Value).Append("\r\n");
                }
            }
            return text.ToString();
        }

        public bool HasSection(string section)
        {
            return section != null && this.sections.ContainsKey(section);
        }

        public void DeleteSection(string section)
        {
            if (this.HasSection(section))
            {
                this.sections.Remove(section);
                // The match ignores case because sectionOrder holds the name as first spelled,
                // which may differ in case from the argument.
                this.sectionOrder.RemoveAll(name => String.Equals(name, section, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The keys of <paramref name="section"/>; none when it is missing.
        /// </summary>
        public IEnumerable<string> GetSectionKeys(string section)
        {
            List<string> keys = new List<string>();
            if (this.HasSection(section))
            {
                foreach (KeyValuePair<string, string> entry in this.sections[section])
                {
                    keys.Add(entry.Key);
                }
            }
            return keys;
        }

        public string GetValueAsString(string section, string key, string defaultValue)
        {
            string value;
            return this.TryGetValue(section, key, out value) ? value : defaultValue;
        }

        public int GetValueAsInt(string section, string key)
        {
            return this.GetValueAsInt(section, key, 0);
        }

        public int GetValueAsInt(string section, string key, int defaultValue)
        {
            string value;
            int result;
            // A leading sign is allowed. "1.5", "0x10" or a value outside the Int32 range gives
            // the default.
            if (this.TryGetValue(section, key, out value) &&
                Int32.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public double GetValueAsDouble(string section, string key, double defaultValue)
        {
            string value;
            double result;
            if (this.TryGetValue(section, key, out value) &&
                Double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public void SetValueAsString(string section, string key, string value)
        {
            List<KeyValuePair<string, string>> entries;
            // A null section is stored under the empty name.
            if (!this.sections.TryGetValue(section ?? String.Empty, out entries))
            {
                entries = new List<KeyValuePair<string, string>>();
                this.sections.Add(section ?? String.Empty, entries);
                this.sectionOrder.Add(section ?? String.Empty);
            }
            KeyValuePair<string, string> entry = new KeyValuePair<string, string>(key, value ?? String.Empty);
            // An existing key is replaced in place, so keys keep their order; the new spelling of
            // the key replaces the old one.
            int index = entries.FindIndex(e => String.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                entries.Add(entry);
            }
            else
            {
                entries[index] = entry;
            }
        }

        public void SetValueAsInt(string section, string key, int value)
        {
            this.SetValueAsString(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValueAsDouble(string section, string key, double value)
        {
            // "R" writes a string that parses back to the same double.
            this.SetValueAsString(section, key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        private bool TryGetValue(string section, string key, out string value)
        {
            value = null;
            List<KeyValuePair<string, string>> entries;
            if (section == null || key == null || !this.sections.TryGetValue(section, out entries))
            {
                return false;
            }
            int index = entries.FindIndex(e => String.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                return false;
            }
            value = entries[index].Value;
            return true;
        }

        private void Clear()
        {
            this.sections.Clear();
            this.sectionOrder.Clear();
        }

        private void Parse(string text)
        {
            string section = null;
            // Splitting on '\n' and then trimming accepts both CRLF and LF files.
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.Trim();
                // Only a line that starts with ';' is a comment; a ';' later in a value stays part
                // of the value.
                if (line.Length == 0 || line[0] == ';')
                {
                    continue;
                }
                if (line[0] == '[' && line.EndsWith("]", StringComparison.Ordinal))
                {
                    // "[ A ]" names section "A". A repeated header adds to the section already
                    // read.
                    section = line.Substring(1, line.Length - 2).Trim();
                    if (!this.sections.ContainsKey(section))
                    {
                        this.sections.Add(section, new List<KeyValuePair<string, string>>());
                        this.sectionOrder.Add(section);
                    }
                    continue;
                }
                int separator = line.IndexOf('=');
                // Lines before the first header, lines without '=', and lines starting with '='
                // are dropped. The split is at the first '=': "a=b=c" gives key "a" and value
                // "b=c". A repeated key keeps the last value.
                if (section != null && separator > 0)
                {
                    this.SetValueAsString(section, line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
                }
            }
        }
    }
}
