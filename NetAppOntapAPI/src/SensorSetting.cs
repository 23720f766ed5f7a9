/*
 * Loads name=value lines from one file into a dictionary once, when the object is built, and
 * rewrites the whole file from the dictionary after every add or set, so the file holds exactly
 * the current counters; GetCounter converts the stored text to the requested type through
 * Utils.Convert.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NetAppUtils
{
    /// <summary>
    /// Named counter values kept between sensor runs in one file ("name=value" lines); every
    /// change is written at once.
    /// </summary>
    public class SensorSetting
    {
        private readonly string file;
        private readonly Dictionary<string, string> counters = new Dictionary<string, string>();

        public SensorSetting(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file).Where(l => l.Contains("=")))
                {
                    // Splits at the first '=', so "a=b=c" stores name "a" with value "b=c"; a name
                    // that appears on two lines keeps the later value.
                    counters[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
        }

        public bool CounterExists(string name) => counters.ContainsKey(name);

        public void AddCounter(string name, string value)
        {
            // Throws on a name that is already present, before Save runs, so the file is left as
            // it was.
            counters.Add(name, value);
            Save();
        }

        public void SetCounter(string name, string value)
        {
            counters[name] = value;
            Save();
        }

        public T GetCounter<T>(string name) => Utils.Convert<T>(counters[name], name);

        private void Save() => File.WriteAllLines(file, counters.Select(c => c.Key + "=" + c.Value));
    }
}
