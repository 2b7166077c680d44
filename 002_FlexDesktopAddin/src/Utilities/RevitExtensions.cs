using System;
using System.Collections.Generic;
using System.Globalization;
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
        /// The GUID that an IFC export gives the element: the GUID part of its UniqueId with the
        /// element part (the last eight hex digits) mixed into its last four bytes, in IFC's
        /// 22 character form.
        /// </summary>
        public static string IfcGUID(this Element element)
        {
            var uniqueId = element.UniqueId;
            var bytes = Guid.Parse(uniqueId.Substring(0, 36)).ToByteArray();
            var elementPart = uint.Parse(uniqueId.Substring(37), NumberStyles.HexNumber);
            bytes[12] ^= (byte)(elementPart >> 24);
            bytes[13] ^= (byte)(elementPart >> 16);
            bytes[14] ^= (byte)(elementPart >> 8);
            bytes[15] ^= (byte)elementPart;
            return IfcGloballyUniqueId.ConvertToBase64(new Guid(bytes));
        }
    }
}
