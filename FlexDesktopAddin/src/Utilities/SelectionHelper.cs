using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using View = Autodesk.Revit.DB.View;

namespace Flex.Desktop.Addin.Utilities
{
    /// <summary>
    /// Helper class for selecting Revit elements
    /// </summary>
    internal class SelectionHelper
    {
        /// <summary>
        /// Gets the selected elements, with room, space and area tags replaced by the tagged element
        /// </summary>
        public static IEnumerable<Element> GetElements(ExternalCommandData data)
        {
            // This is an iterator, so the selection is read when enumeration starts, not when the
            // method is called.
            var uiDoc = data.Application.ActiveUIDocument;
            var selIds = uiDoc.Selection.GetElementIds();
            // An empty selection gives an empty sequence, never null.
            if (selIds.Count == 0) yield break;
            var doc = uiDoc.Document;

            using (var elements = selIds.Select(doc.GetElement).GetEnumerator())
            {
                while (elements.MoveNext())
                {
                    var element = elements.Current;
                    switch (element)
                    {
                        // Tags are replaced by the room, space or area they label, so callers get
                        // the tagged element rather than the annotation. A tag whose element is
                        // not in this model gives nothing.
                        case RoomTag roomTag:
                            if (roomTag.Room != null)
                                yield return roomTag.Room;
                            break;
                        case SpaceTag spaceTag:
                            if (spaceTag.Space != null)
                                yield return spaceTag.Space;
                            break;
                        case AreaTag areaTag:
                            if (areaTag.Area != null)
                                yield return areaTag.Area;
                            break;
                        default:
                            yield return element;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Yields one type per selected element, so a type shared by several elements appears
        /// several times. Elements without a type are skipped. The final "as" cast yields null when
        /// the id does not resolve to an ElementType.
        /// </summary>
        public static IEnumerable<ElementType> GetTypes(ExternalCommandData data)
        {
            var doc = data.Application.ActiveUIDocument.Document;
            foreach (var element in GetElements(data))
            {
                // Special cases where element is Type already
                if (element is ElementType elType)
                {
                    yield return elType;
                    continue;
                }

                // Get type id of element
                var typeId = element.GetTypeId();
                if (typeId == ElementId.InvalidElementId)
                    continue;

                // Get element type from id
                yield return doc.GetElement(typeId) as ElementType;
            }
        }
    }
}
