/*
 * Runs each add-in command through Host.Run and checks both the Result it returns and what it
 * leaves behind. That covers a CSV on the desktop, the 3D view's parameters, the dockable pane's
 * visibility, the About text captured from the console, the sign-in state and what the
 * availability classes report. The last test drives FlexEventWrapper through the host's idling
 * event to show how raised arguments are queued. Each test starts from a new Host, and those that
 * sign in sign out before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.Applications;
using Flex.Desktop.Addin.Commands;
using Flex.Desktop.Addin.ExternalEvents;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Common;
using Flex.Revit.Addin.Applications;
using Flex.Revit.Addin.Commands;
using Serilog;
using Xunit;

namespace Flex.Revit.Addin.Tests
{
    [Collection("Host")]
    public class CommandTests
    {
        [Fact]
        public void Dump3DView_writes_a_row_per_far_clip_value_and_keeps_only_the_reset()
        {
            var host = new Host();
            // The sample document opens on a 3D view; otherwise the cast would throw.
            var view = (View3D)host.Document.ActiveView;

            Assert.Equal(Result.Succeeded, host.Run(new FlexDump3DViewCommand()));

            // The command writes its rows to a CSV on the desktop named after the view.
            var rows = File.ReadAllLines(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), view.Name + ".csv"));
            // 18 rows in all, and the last one begins with a far clip of 150000.
            Assert.Equal(18, rows.Length);
            Assert.StartsWith("150000,", rows[17]);
            // The far clip values were rolled back: the reset's 10 stands.
            Assert.Equal(10d, view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).AsDouble());
            // The reset stands: the eye moved from the sample's position to the origin.
            Assert.Equal(XYZ.Zero.ToString(), view.GetOrientation().EyePosition.ToString());
        }

        [Fact]
        public void Dump3DView_is_cancelled_outside_a_3D_view()
        {
            var host = new Host();
            // Making a plan view active leaves the command no 3D view to work on, so it cancels.
            host.UI.Activate(host.Document, host.Document.Get<ViewPlan>().First());

            Assert.Equal(Result.Cancelled, host.Run(new FlexDump3DViewCommand()));
        }

        [Fact]
        public void ShowPanel_shows_the_registered_pane_and_reports_an_unregistered_one()
        {
            var host = new Host();
            // With no pane registered yet, the command reports Failed.
            Assert.Equal(Result.Failed, host.Run(new FlexShowPanelCommand()));

            // The show and hide commands look for the pane registered under Constants.DockingGuid;
            // the provider sets nothing up.
            new UIControlledApplication(host.Application, null).RegisterDockablePane(new DockablePaneId(Constants.DockingGuid), "Flex", new Provider());
            Assert.Equal(Result.Succeeded, host.Run(new FlexShowPanelCommand()));
            Assert.True(host.UI.GetDockablePane(new DockablePaneId(Constants.DockingGuid)).IsShown());

            // Hide works on the same pane, so IsShown turns back to false.
            Assert.Equal(Result.Succeeded, host.Run(new FlexHidePanelCommand()));
            Assert.False(host.UI.GetDockablePane(new DockablePaneId(Constants.DockingGuid)).IsShown());
        }

        private class Provider : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }

        [Fact]
        public void About_shows_the_version_and_an_update_found_by_the_check()
        {
            var host = new Host();
            // This check runs before latest-version.txt is written, so About reports the installed
            // version as the latest.
            VersionService.CheckForUpdate().Wait();
            var text = Host.CaptureConsole(() => Assert.Equal(Result.Succeeded, host.Run(new FlexAboutCommand())));
            Assert.Contains("Version: " + VersionService.CurrentVersion + " The latest version", text);

            // A higher version number in the store's latest-version.txt makes the next check find
            // an update, which About then names.
            File.WriteAllText(Path.Combine(Xbim.Flex.Client.CloudStore.Folder, "latest-version.txt"), "99.0");
            VersionService.CheckForUpdate().Wait();
            text = Host.CaptureConsole(() => host.Run(new FlexAboutCommand()));
            Assert.Contains("A newer version is available : 99.0", text);
        }

        [Fact]
        public void Availability_follows_the_document_and_sign_in()
        {
            var host = new Host();
            LogInService.SignOutAsync().Wait();
            // While signed out, the document and landing-page commands stay available, but the
            // ones that need the Flex API or a workspace switch do not.
            Assert.True(new DocumentAvailability().IsCommandAvailable(host.UI, new CategorySet()));
            Assert.True(new LandingPageAvailability().IsCommandAvailable(host.UI, new CategorySet()));
            Assert.False(new FlexApiAvailability().IsCommandAvailable(host.UI, new CategorySet()));
            Assert.False(new FlexTenantSwitchAvailability().IsCommandAvailable(host.UI, new CategorySet()));

            // A family document makes the document-bound commands unavailable.
            host.Document.IsFamilyDocument = true;
            Assert.False(new DocumentAvailability().IsCommandAvailable(host.UI, new CategorySet()));

            Host.SignIn();
            Assert.True(new FlexApiAvailability().IsCommandAvailable(host.UI, new CategorySet()));
            LogInService.SignOutAsync().Wait();
        }

        [Fact]
        public void SilentSignIn_signs_in_only_from_a_kept_session()
        {
            var host = new Host();
            LogInService.SignOutAsync().Wait();
            // With no kept session, the command still succeeds but leaves the user signed out.
            Assert.Equal(Result.Succeeded, host.Run(new FlexSilentSignInCommand()));
            Assert.False(LogInService.IsLoggedIn);

            // A session.txt holding the current user name in the app data folder is the kept
            // session that silent sign-in picks up.
            File.WriteAllText(Path.Combine(Constants.AppDataDir, "session.txt"), Environment.UserName);
            host.Run(new FlexSilentSignInCommand());
            Assert.True(LogInService.IsLoggedIn);
            LogInService.SignOutAsync().Wait();
        }

        /// <summary>
        /// Records every argument it is handed and, on "second", raises a new one from inside its
        /// own Execute.
        /// </summary>
        private class Recorder : FlexEventWrapper<string>
        {
            public readonly List<string> Received = new List<string>();

            public override void Execute(UIApplication app, ILogger logger, string args)
            {
                Received.Add(args);
                if (args == "second")
                    Raise("during");
            }
        }

        [Fact]
        public void EventWrapper_hands_every_argument_in_order_and_keeps_one_raised_during_a_run_for_the_next()
        {
            var host = new Host();
            var recorder = new Recorder();
            recorder.Raise("first");
            recorder.Raise("second");

            // The first idling pass hands over the two queued arguments in the order they were
            // raised; "during", raised while that pass ran, waits.
            host.UI.RaiseIdling();
            Assert.Equal(new[] { "first", "second" }, recorder.Received);

            // The next pass delivers the argument kept from the run before.
            host.UI.RaiseIdling();
            Assert.Equal(new[] { "first", "second", "during" }, recorder.Received);
        }
    }
}
