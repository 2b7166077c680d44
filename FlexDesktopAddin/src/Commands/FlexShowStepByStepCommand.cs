/*
 * Opens the step-by-step dialog through the static FlexApplication.thisApp, either from the ribbon
 * or directly with a UIApplication. Both entry points make the same call.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.Applications;
using Serilog;
using Document = Autodesk.Revit.DB.Document;

namespace Flex.Desktop.Addin.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class FlexShowStepByStepCommand : IExternalCommand
    {
        Serilog.ILogger log;

        public FlexShowStepByStepCommand()
        {
            log = Log.ForContext<FlexShowStepByStepCommand>();
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Succeeded is returned once ShowStepByStep returns; nothing the dialog does later
            // affects this result.
            FlexApplication.thisApp.ShowStepByStep(commandData.Application);
            return Result.Succeeded;
        }

        public Result Execute(UIApplication uiapp)
        {
            FlexApplication.thisApp.ShowStepByStep(uiapp);
            return Result.Succeeded;
        }
    }

}
