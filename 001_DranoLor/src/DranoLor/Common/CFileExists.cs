using System.IO;


namespace DranoLor.Common
{
    /// <summary>
    /// File and folder name helpers.
    /// </summary>
    public static class CFileExists
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The last folder of a path or URL folder, e.g. "mod1" from "http://host/check/mod1" or
        /// "C:\check\mod1\"; both separators count.
        /// </summary>
        public static string GetLastFolderName(string folderPath)
        {
            string[] parts = folderPath.TrimEnd('\\', '/').Split('\\', '/');
            return parts[parts.Length - 1];
        }
    } /* class CFileExists */
} /* namespace DranoLor.Common */
