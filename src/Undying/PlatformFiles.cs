using System;
using System.IO;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The platform's storage for the game's files, with paths relative to the save folder
    /// (the application's persistent data folder). It is ready (Inited) once the folder exists,
    /// which it makes on first use.
    /// </summary>
    public static class PlatformFiles
    {
        public static bool Inited { get; private set; }

        private static string Root => Application.persistentDataPath;

        static PlatformFiles()
        {
            Directory.CreateDirectory(Root);
            Inited = true;
        }

        private static string FullPath(string path)
        {
            return Path.Combine(Root, path ?? string.Empty);
        }

        public static bool FileExist(string path)
        {
            return File.Exists(FullPath(path));
        }

        public static bool CheckDirectoryExist(string path)
        {
            return Directory.Exists(FullPath(path));
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(FullPath(path));
        }

        /// <summary>
        /// The names of the files in the folder (not in its sub-folders); none when it does not
        /// exist.
        /// </summary>
        public static string[] GetAllFiles(string path)
        {
            var directory = FullPath(path);
            if (!Directory.Exists(directory))
            {
                return Array.Empty<string>();
            }

            var files = Directory.GetFiles(directory);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }

            return files;
        }

        public static byte[] ReadBytesFromFile(string path)
        {
            return File.ReadAllBytes(FullPath(path));
        }

        /// <summary>
        /// Writes the file, making its folder when needed.
        /// </summary>
        public static void WriteBytesToFile(string path, byte[] bytes)
        {
            var fullPath = FullPath(path);
            var directory = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(fullPath, bytes);
        }

        public static void DeleteFile(string path)
        {
            var fullPath = FullPath(path);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Stores the player's settings now.
        /// </summary>
        public static void SavePlayerPrefsData()
        {
            PlayerPrefs.Save();
        }
    }
}
