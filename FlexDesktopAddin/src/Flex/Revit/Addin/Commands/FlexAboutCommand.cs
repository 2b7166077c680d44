/*
 * Builds and shows an About task dialog with the add-in's current version and whether
 * VersionService reports a newer one. Execute assembles and shows the dialog, then passes the
 * result to HandleResult. HandleResult either opens a second dialog with build details or hands
 * the Flex home address to the shell. The command reports success to Revit whatever the user
 * chose.
 */
using Flex.Desktop.Common;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Serilog;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Flex.Revit.Addin.Commands
{
    /// <summary>
    /// Displays a dialogue with information about the add-in.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    internal class FlexAboutCommand : IExternalCommand
    {
        private static readonly Assembly thisAssembly = Assembly.GetExecutingAssembly();
        private ILogger log;
        /// <summary>
        /// Read from the file version resource of the executing assembly each time a command
        /// instance is created, and shown as the release number in the build information dialog.
        /// </summary>
        private readonly string productVersion = FileVersionInfo.GetVersionInfo(thisAssembly.Location).ProductVersion;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FlexAboutCommand()
        {
            this.log = Log.ForContext<FlexAboutCommand>();
        }

        /// <summary>
        /// Main function of the command
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var dlg = new TaskDialog("About Flex");
            dlg.MainInstruction = "About Xbim Flex";
            // This only reads the update state held by VersionService. It does not check for
            // updates itself.
            var updateText = VersionService.IsUpdateAvailable ? $" - A newer version is available : {VersionService.LatestVersion}" : "The latest version";
            dlg.MainContent =
                $"Xbim Flex is a free Revit add-in to simplify communications around your model data.\r\n\r\nVersion: {VersionService.CurrentVersion} {updateText}";
            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Version information...");
            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Learn more about Flex...");
            dlg.CommonButtons = TaskDialogCommonButtons.Close;
            dlg.DefaultButton = TaskDialogResult.Close;
            var flexLink = Constants.FlexHomeEndPoint;
            // The footer holds an HTML anchor, so the task dialog shows the home address as a
            // clickable link.
            dlg.FooterText = "For help and more information see <a href=\""+
                             flexLink+"\">" + flexLink + "</a>";
            // Show blocks until the dialog closes and returns the button or command link that
            // closed it.
            var taskDialogResult = dlg.Show();
            HandleResult(taskDialogResult);
            return Result.Succeeded;
        }

        /// <summary>
        /// A Close result matches neither check below, so nothing further happens.
        /// </summary>
        private void HandleResult(TaskDialogResult result)
        {
            if (TaskDialogResult.CommandLink1 == result)
            {
                var dlg = new TaskDialog("Flex Build Information");
                dlg.MainContent =
                    "File Version: " + VersionService.CurrentVersion+"\n"+
                    "Release number: " + productVersion+"\n";
                dlg.Show();
            }

            if (TaskDialogResult.CommandLink2 == result)
            {
                // Process.Start with a URL hands it to the shell, which opens it in the default
                // browser.
                Process.Start(Constants.FlexHomeEndPoint);
            }
        }
    }
}
