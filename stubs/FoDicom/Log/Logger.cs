// Replacement of fo-dicom (not served by NuGet): the library's log sink. Messages use named placeholders
// ("{host}:{port}") filled from the arguments in order.
using System.Collections.Generic;
using System.Text;

namespace Dicom.Log
{
    public abstract class Logger
    {
        public abstract void Log(LogLevel level, string msg, params object[] args);

        public void Info(string msg, params object[] args)
        {
            Log(LogLevel.Info, msg, args);
        }

        public void Error(string msg, params object[] args)
        {
            Log(LogLevel.Error, msg, args);
        }

        /// <summary>
        /// Turns named placeholders into positional ones for string.Format: each distinct name gets the
        /// number of its first appearance, alignment and format are kept, "{{" and "}}" stay escaped.
        /// "{host}:{port} {host,5:X}" gives "{0}:{1} {0,5:X}".
        /// </summary>
        public static string NameFormatToPositionalFormat(string format)
        {
            StringBuilder result = new StringBuilder();
            Dictionary<string, int> names = new Dictionary<string, int>();
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                if ((c == '{' || c == '}') && i + 1 < format.Length && format[i + 1] == c)
                {
                    result.Append(c, 2);
                    i += 2;
                    continue;
                }
                int close = c == '{' ? format.IndexOf('}', i) : -1;
                if (close < 0)
                {
                    result.Append(c);
                    i++;
                    continue;
                }
                string hole = format.Substring(i + 1, close - i - 1);
                int nameEnd = hole.IndexOfAny(new[] { ',', ':' });
                string name = nameEnd < 0 ? hole : hole.Substring(0, nameEnd);
                if (!names.TryGetValue(name, out int position))
                {
                    position = names.Count;
                    names[name] = position;
                }
                result.Append('{').Append(position).Append(nameEnd < 0 ? string.Empty : hole.Substring(nameEnd)).Append('}');
                i = close + 1;
            }
            return result.ToString();
        }
    }
}
