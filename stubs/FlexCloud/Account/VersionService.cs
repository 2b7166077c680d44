// Stand-in of the Flex update service (part of Flex.Desktop.Common): checks a latest-version
// record in the cloud stand-in's store. See README.md.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xbim.Flex.Client;

namespace Flex.Desktop.Common
{
    /// <summary>The add-in's version and the latest one published.</summary>
    public static class VersionService
    {
        public static event EventHandler<UpdateAvailableChangeEventArgs> UpdateStatusChanged;

        /// <summary>The add-in's file version.</summary>
        public static string CurrentVersion =>
            FileVersionInfo.GetVersionInfo(typeof(VersionService).Assembly.Location).FileVersion;

        public static bool IsUpdateAvailable { get; private set; }

        public static Version LatestVersion { get; private set; } = new Version(0, 0);

        /// <summary>
        /// Reads "latest-version.txt" (a version, and a download link on the next line) from the
        /// store; no record means the current version is the latest.
        /// </summary>
        public static Task CheckForUpdate()
        {
            var record = Path.Combine(CloudStore.Folder, "latest-version.txt");
            var lines = File.Exists(record) ? File.ReadAllLines(record) : new string[0];
            var current = Version.Parse(CurrentVersion);
            LatestVersion = lines.Length > 0 ? Version.Parse(lines[0].Trim()) : current;
            IsUpdateAvailable = LatestVersion > current;
            UpdateStatusChanged?.Invoke(null, new UpdateAvailableChangeEventArgs(IsUpdateAvailable, LatestVersion, lines.Length > 1 ? lines[1].Trim() : Constants.FlexHomeEndPoint));
            return Task.CompletedTask;
        }
    }
}
