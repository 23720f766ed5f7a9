/*
 * Builds file paths inside a "Data" folder under the application's base directory, creating that
 * folder on first use and caching its path for later calls.
 */
using System.IO;

namespace Rad.DotNetCtrls.View
{
    public static class GlobalVars
    {
        static string _DataFolderPath;
        public static string GetDataPath(string fileName)
        {
            if (_DataFolderPath == null)
            {
                _DataFolderPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data");
                if (!Directory.Exists(_DataFolderPath)) Directory.CreateDirectory(_DataFolderPath);
            }

            // If fileName is an absolute path, Path.Combine returns fileName unchanged, ignoring
            // the data folder.
            return Path.Combine(_DataFolderPath, fileName);
        }
    }
}
