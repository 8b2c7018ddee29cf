using System.IO;

namespace SF
{
    /// <summary>
    /// Path helpers.
    /// </summary>
    public static class SFileUtils
    {
        /// <summary>
        /// The path without its file extension.
        /// </summary>
        public static string GetPurePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var extension = Path.GetExtension(path);
            return string.IsNullOrEmpty(extension) ? path : path.Substring(0, path.Length - extension.Length);
        }
    }
}
