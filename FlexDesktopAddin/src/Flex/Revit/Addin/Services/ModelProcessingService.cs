using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Flex.Revit.Addin.Services
{
    /// <summary>
    /// Packs exported model files for upload.
    /// </summary>
    public static class ModelProcessingService
    {
        /// <summary>
        /// Writes one zip entry per file, named after the file.
        /// </summary>
        public static void MergeModelsIntoZipArchive(IEnumerable<string> paths, string zipPath)
        {
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var path in paths)
                    archive.CreateEntryFromFile(path, Path.GetFileName(path));
            }
        }
    }
}
