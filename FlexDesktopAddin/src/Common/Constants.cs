using System;
using System.IO;
using Serilog;

namespace Flex.Desktop.Common
{
    /// <summary>
    /// Fixed values shared by the add-in: endpoints, the dockable pane id and the data folder.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Id of the Flex dockable pane, registered at startup and shown or hidden by the commands.
        /// </summary>
        public static readonly Guid DockingGuid = new Guid("C5F2B0E4-0B5E-4B8A-9F0A-3D6C2B7E41A9");

        public const string FlexHomeEndPoint = "https://flex.example";

        public const string CommsHomeEndPoint = "https://comms.flex.example";

        /// <summary>
        /// Storage provider named on the files attached to a message.
        /// </summary>
        public const string ProviderName = "Flex";

        /// <summary>
        /// The add-in's data folder under the user's application data, created on first use.
        /// </summary>
        public static string AppDataDir
        {
            get
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Xbim", "Flex");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Sets Serilog's global logger to a daily file named after the application under AppDataDir.
        /// </summary>
        public static void SetUpLogger(string name)
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(AppDataDir, "Logs", name + "-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }
    }
}
