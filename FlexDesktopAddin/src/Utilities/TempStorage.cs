/*
 * Keeps a cached folder named Flex under the user's temp path, hands out unique file paths in it,
 * and deletes the files in it.
 */
using System;
using System.IO;

namespace Flex.Desktop.Addin.Utilities
{
    class TempStorage
    {
        private const string appName = "Flex";

        private static string _tempDir;

        public static string GetTempDirectory()
        {
            if (!string.IsNullOrEmpty(_tempDir))
            {
                return _tempDir;
            }

            _tempDir = Path.Combine(Path.GetTempPath(), appName);
            if (!Directory.Exists(_tempDir))
            {
                Directory.CreateDirectory(_tempDir);
            }

            return _tempDir;
        }

        public static string GetTempFile(string extension=null)
        {
            var name = Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(extension))
            {
                // Leading dots are stripped, so "ifc" and ".ifc" both give "<guid>.ifc". The file
                // itself is not created.
                extension = extension.TrimStart('.');
                name = name + "." + extension;
            }

            return Path.Combine(GetTempDirectory(), name);
        }

        public static bool ClearTempDir()
        {
            // If no path was ever requested, this class created nothing, so there is nothing to
            // clear. Only top-level files are deleted, and a failed delete sets the result to
            // false without stopping the loop.
            if (string.IsNullOrEmpty(_tempDir))
                return true;
            bool success = true;
            foreach (var file in Directory.EnumerateFiles(_tempDir))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    success = false;
                }
            }
            return success;
        }
    }
}
