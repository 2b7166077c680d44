/*
 * Treats two IFC property sets as equal when they have the same name and hold exactly the same
 * property entity labels, in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xbim.Ifc4.Interfaces;

namespace Flex.Desktop.Addin.Utilities
{
    internal class UniquePsetComparer : IEqualityComparer<IIfcPropertySet>
    {
        public bool Equals(IIfcPropertySet x, IIfcPropertySet y)
        {
            var yProps = new HashSet<int>(from p in y.HasProperties select p.EntityLabel);
            return x.Name == y.Name && x.HasProperties.Count == y.HasProperties.Count &&
                   x.HasProperties.All(p => yProps.Contains(p.EntityLabel));
        }

        public int GetHashCode(IIfcPropertySet obj)
        {
            var result = 17;
            result = result * 31 + obj.Name.GetHashCode();
            // Labels are sorted before hashing, so equal sets listed in different orders give the
            // same hash code.
            foreach (var prop in from i in obj.HasProperties orderby i.EntityLabel select i)
            {
                result = result * 31 + prop.EntityLabel;
            }
            return result;
        }
    }
}
