using System.Collections.Generic;
using System.IO;

namespace SharedData
{
    // Reads a model's INI file (API_UserScenario and the user scenario screens).
    public partial class IniReader
    {
        private Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Lines must be "key=value" with exactly one '='. Lines starting with ';' and blank
        /// lines are skipped. A repeated key keeps the last value, and a repeated section is
        /// merged.
        /// </summary>
        public IniReader(string path)
        {
            string currentSection = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmedLine = line.Trim();
                if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith(";"))
                    continue;

                if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                {
                    currentSection = trimmedLine.Substring(1, trimmedLine.Length - 2);
                    if (!data.ContainsKey(currentSection))
                    {
                        data[currentSection] = new Dictionary<string, string>();
                    }
                }
                else
                {
                    string[] keyValue = trimmedLine.Split('=');
                    if (keyValue.Length == 2)
                    {
                        data[currentSection][keyValue[0].Trim()] = keyValue[1].Trim();
                    }
                }
            }
        }

        public string GetValue(string section, string key, string defaultValue = "")
        {
            if (data.ContainsKey(section) && data[section].ContainsKey(key))
                return data[section][key];
            return defaultValue;
        }
    }
}
