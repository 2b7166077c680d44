/*
 * Holds a fixed catalogue of schedule definitions. Each one gives a schedule name, the Revit
 * category it covers and, optionally, built-in parameters. The copy constructor copies the
 * parameter array, so changing the copy's array leaves the catalogue entry untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Flex.Desktop.Addin.Exporter
{
    class BuiltInSchedule
    {
        public string Name { get; set; }
        public BuiltInCategory Category { get; set; }
        public BuiltInParameter[] Parameters { get; set; }

        public BuiltInSchedule() { }

        public BuiltInSchedule(BuiltInSchedule s)
        {
            this.Name = s.Name;
            this.Category = s.Category;
            // The null-conditional keeps a missing parameter list null instead of throwing. Only
            // the air terminals entry sets one.
            this.Parameters = s.Parameters?.ToArray();
        }
    }

    class BuiltInSchedules
    {
        /// <summary>
        /// The entries without Parameters leave it null, so callers must handle a null list.
        /// </summary>
        private static BuiltInSchedule[] _schedules =
        {
            new BuiltInSchedule {Name="Air Terminals Schedule", Category = BuiltInCategory.OST_AirTerminal, Parameters = new [] {BuiltInParameter.ALL_MODEL_MODEL, BuiltInParameter.ALL_MODEL_TYPE_NAME}},
            new BuiltInSchedule {Name="Ducts Schedule", Category = BuiltInCategory.OST_DuctCurves, },
            new BuiltInSchedule {Name="Ducts Fittings Schedule", Category = BuiltInCategory.OST_DuctFitting },
            new BuiltInSchedule {Name="Ducts Accessories Schedule", Category = BuiltInCategory.OST_DuctAccessory},
        };

        public static IEnumerable<BuiltInSchedule> Schedules
        {
            get
            {
                return _schedules;
            }
        }
    }
}
