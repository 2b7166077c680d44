using Autodesk.Revit.DB;

namespace Flex.Desktop.Addin.IfcOptions
{
    /// <summary>
    /// The IFC export configuration of a message's content.
    /// </summary>
    public class IfcExportConfiguration
    {
        /// <summary>
        /// Link content is ignored, as the links dialog tells users.
        /// </summary>
        public bool ExportLinkedFiles { get; } = false;

        /// <summary>
        /// Exports what the filter view shows.
        /// </summary>
        public void UpdateOptions(IFCExportOptions options, ElementId filterViewId)
        {
            options.FilterViewId = filterViewId;
            options.AddOption("VisibleElementsOfCurrentView", true.ToString());
        }
    }

    public static class ExporterUtils
    {
        public static IfcExportConfiguration GetConfiguration()
        {
            return new IfcExportConfiguration();
        }
    }
}
