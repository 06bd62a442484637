// Stand-in for the maker's CommonLang library (served nowhere): only the Properties members Pomelo calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CommonLang
{
    /// <summary>
    /// key=value settings read from a file.
    /// </summary>
    public class Properties : Dictionary<string, string>
    {
        /// <summary>
        /// Reads the file at path: each line is split at the first separator and both sides are
        /// trimmed; blank lines, lines starting with '#' and lines without the separator are skipped.
        /// A later key replaces an earlier one.
        /// </summary>
        public static Properties LoadFromResource(string path, string separator)
        {
            Properties prop = new Properties();
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int at = line.IndexOf(separator, StringComparison.Ordinal);
                if (at < 0)
                {
                    continue;
                }
                prop[line.Substring(0, at).Trim()] = line.Substring(at + separator.Length).Trim();
            }
            return prop;
        }

        /// <summary>
        /// The value for key, or null when missing.
        /// </summary>
        public string Get(string key)
        {
            string value;
            return TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// The entries whose key starts with prefix, with the prefix taken off the key.
        /// </summary>
        public Properties SubProperties(string prefix)
        {
            Properties sub = new Properties();
            foreach (KeyValuePair<string, string> pair in this)
            {
                if (pair.Key.StartsWith(prefix, StringComparison.Ordinal))
                {
                    sub[pair.Key.Substring(prefix.Length)] = pair.Value;
                }
            }
            return sub;
        }
    }
}
