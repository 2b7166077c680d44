using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Does the host's part, and no more: starts the add-in named by its manifest, opens the sample
    /// document and runs each command class named on the command line as a ribbon button does.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The user's desktop, where commands write their files, as on the host's machines.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            var folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var manifest = XDocument.Load(Path.Combine(folder, "Flex.Revit.Addin.addin")).Descendants("AddIn").First();
            var addin = Assembly.LoadFrom(Path.Combine(folder, manifest.Element("Assembly").Value));
            var application = new Application();
            var controlled = new UIControlledApplication(application, new AddInId(new Guid(manifest.Element("AddInId").Value)));

            IExternalApplication app = null;
            Report("OnStartup", () =>
            {
                app = (IExternalApplication)Activator.CreateInstance(addin.GetType(manifest.Element("FullClassName").Value));
                return app.OnStartup(controlled);
            });

            var document = SampleDocument.Create(application);
            application.Open(document);
            var uiapp = new UIApplication(application);
            uiapp.Activate(document, document.ActiveView);
            Report("Idling", () => { uiapp.RaiseIdling(); return Result.Succeeded; });

            int failures = 0;
            foreach (var name in args)
            {
                var result = Report(name, () =>
                {
                    var command = (IExternalCommand)Activator.CreateInstance(addin.GetType(name, true));
                    var message = "";
                    var r = command.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
                    if (!string.IsNullOrEmpty(message))
                        Console.WriteLine(message);
                    return r;
                });
                if (result != Result.Succeeded)
                    failures++;
            }

            if (app != null)
                Report("OnShutdown", () => app.OnShutdown(controlled));
            return failures;
        }

        /// <summary>Runs a step and prints its Result; a step that throws is reported and the host goes on.</summary>
        private static Result Report(string step, Func<Result> run)
        {
            try
            {
                var result = run();
                Console.WriteLine($"{step}: {result}");
                return result;
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine($"{step}: Failed ({inner.GetType().Name}: {inner.Message})");
                return Result.Failed;
            }
        }
    }
}
