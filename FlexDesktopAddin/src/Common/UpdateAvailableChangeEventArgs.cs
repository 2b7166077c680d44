using System;

namespace Flex.Desktop.Common
{
    /// <summary>
    /// Raised by VersionService after an update check.
    /// </summary>
    public class UpdateAvailableChangeEventArgs : EventArgs
    {
        public UpdateAvailableChangeEventArgs(bool isUpdateAvailable, Version latestVersion, string downloadLink)
        {
            IsUpdateAvailable = isUpdateAvailable;
            LatestVersion = latestVersion;
            DownloadLink = downloadLink;
        }

        public bool IsUpdateAvailable { get; }

        public Version LatestVersion { get; }

        public string DownloadLink { get; }
    }
}
