using Autodesk.Revit.DB;

namespace Flex.Revit.Addin.Services
{
    /// <summary>
    /// An exported IFC file and the transform that places it in the host model.
    /// </summary>
    public class LinkedExportWithTransform
    {
        public string Path { get; set; }

        public Transform Transform { get; set; }
    }
}
