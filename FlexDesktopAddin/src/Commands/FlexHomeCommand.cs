/*
 * Opens Constants.FlexHomeEndPoint through Process.Start and returns Succeeded without reading or
 * changing any Revit document.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Flex.Desktop.Common;
using Serilog;
using Document = Autodesk.Revit.DB.Document;

namespace Flex.Desktop.Addin.Commands
{   
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class FlexHomeCommand : IExternalCommand
    {
        Serilog.ILogger log;

        public FlexHomeCommand()
        {
            log = Log.ForContext<FlexHomeCommand>();            
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            
            // The started process is neither awaited nor checked, so the command's result does not
            // depend on whether the endpoint opens.
            Process.Start(Constants.FlexHomeEndPoint);           
            return Result.Succeeded;
        }
    }

   
}
