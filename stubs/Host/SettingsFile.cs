// Stand-in for the host's settings store: one plain key=value file, read by Rem and Cos.
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixvera.Ctlrsvc.Host
{
    public class SettingsFile
    {
        private readonly Dictionary<string, string> _mValues = new Dictionary<string, string>();

        public SettingsFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            foreach (string line in File.ReadAllLines(Path))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.StartsWith("#"))
                {
                    _mValues[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public string Path { get; private set; }

        public string Get(string key)
        {
            string value;
            return _mValues.TryGetValue(key, out value) ? value : "";
        }

        public bool GetBool(string key)
        {
            return string.Equals(Get(key), "true", StringComparison.OrdinalIgnoreCase);
        }

        public int GetInt(string key)
        {
            int value;
            return int.TryParse(Get(key), out value) ? value : 0;
        }
    }
}
