/*
 * Gives each test a fresh application, sample document and UI application, with the cloud store
 * variable pointed at a new temporary folder. Run executes an external command against that UI.
 * SignIn runs the silent sign-in command from a session file. CaptureConsole returns whatever an
 * action writes to the console.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;

namespace Flex.Revit.Addin.Tests
{
    /// <summary>A host with the sample document open, and a cloud store of the test's own.</summary>
    internal class Host
    {
        public Host(UnitSystem units = UnitSystem.Metric)
        {
            // The variable is process-wide, so the most recently built Host decides the store for
            // all code in the process. The "N" format gives 32 hex digits with no dashes.
            Environment.SetEnvironmentVariable("FLEX_CLOUD_STORE", Path.Combine(Path.GetTempPath(), "flex-tests-" + Guid.NewGuid().ToString("N")));
            // CreateDirectory does nothing when the folder already exists, so building many Hosts
            // does not fail here.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Application = new Application();
            Document = SampleDocument.Create(Application, units);
            UI = new UIApplication(Application);
            // The document must exist before the UI can activate it together with its active view.
            UI.Activate(Document, Document.ActiveView);
        }

        public Application Application { get; }
        public Document Document { get; }
        public UIApplication UI { get; }

        public Result Run(IExternalCommand command)
        {
            // The message is passed by reference and then dropped, so callers see only the Result.
            var message = "";
            return command.Execute(new ExternalCommandData(UI), ref message, new ElementSet());
        }

        /// <summary>Signs in the way the add-in's first idle does: silently, from a kept session.</summary>
        public static void SignIn()
        {
            File.WriteAllText(Path.Combine(Flex.Desktop.Common.Constants.AppDataDir, "session.txt"), Environment.UserName);
            new Flex.Revit.Addin.Commands.FlexSilentSignInCommand().Execute(new UIApplication(new Application()));
        }

        public static string CaptureConsole(Action action)
        {
            var old = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            // The finally block restores the previous writer even if the action throws. The
            // exception then propagates and the captured text is lost.
            try { action(); }
            finally { Console.SetOut(old); }
            return text.ToString();
        }
    }
}
