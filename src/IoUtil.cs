using System;
using System.IO;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Static helper functions for finding files.
    /// </summary>
    internal static class IoUtil
    {
        /// <summary>
        /// Looks for fileName in directory and the folders below it. Returns true and the full path
        /// of the first match, or false and an empty path when there is none or the directory is
        /// missing.
        /// </summary>
        public static bool FindFileInPath(string directory, string fileName, out string path)
        {
            path = String.Empty;
            if (!Directory.Exists(directory))
            {
                return false;
            }

            string[] files = Directory.GetFiles(directory, fileName, SearchOption.AllDirectories);
            if (files.Length == 0)
            {
                return false;
            }

            path = Path.GetFullPath(files[0]);
            return true;
        }
    }
}
