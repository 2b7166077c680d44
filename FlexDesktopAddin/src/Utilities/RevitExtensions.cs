using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xbim.Ifc4.UtilityResource;

namespace Flex.Desktop.Addin.Utilities
{
    public static class RevitExtensions
    {
        /// <summary>
        /// The elements of a class in the document.
        /// </summary>
        public static IEnumerable<T> Get<T>(this Document document) where T : Element
        {
            return new FilteredElementCollector(document).OfClass(typeof(T)).Cast<T>();
        }

        /// <summary>
        /// The GUID that an IFC export gives the element, in IFC's 22 character form.
        /// </summary>
        public static string IfcGUID(this Element element)
        {
            return IfcGloballyUniqueId.ConvertToBase64(ExportUtils.GetExportId(element.Document, element.Id));
        }
    }
}
