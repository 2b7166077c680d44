using Autodesk.Revit.DB;

namespace Flex.Desktop.Addin.Utilities
{
    public static class UnitExtensions
    {
        /// <summary>
        /// Converts internal units (feet) to meters
        /// </summary>
        public static double ToMeters(this double d)
        {
            // Revit stores lengths internally in feet, e.g. 10 ft gives 3.048 m.
            return UnitUtils.ConvertFromInternalUnits(d, DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Converts internal units (feet) to Millimeters
        /// </summary>
        public static double ToMillimeters(this double d)
        {
            // For example, 10 ft gives 3.048 m, times 1000, which is 3048 mm.
            return 1000* UnitUtils.ConvertFromInternalUnits(d, DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Converts all components from feet to meters
        /// </summary>
        public static double[] ToMeters(this XYZ xyz)
        {
            return new[]
            {
                xyz.X.ToMeters(), xyz.Y.ToMeters(), xyz.Z.ToMeters()
            };
        }
        
        /// <summary>
        /// Converts all positional numbers in meters
        /// </summary>
        public static double[] ToMeters(this ProjectPosition pos)
        {
            // Order is east-west, north-south, elevation. The project angle is not included.
            return new[]
            {
                pos.EastWest.ToMeters(), pos.NorthSouth.ToMeters(), pos.Elevation.ToMeters()
            };
        }

        /// <summary>
        /// Converts all components from feet to millimeters
        /// </summary>
        public static double[] ToMillimeters(this XYZ xyz)
        {
            return new[]
            {
                xyz.X.ToMillimeters(), xyz.Y.ToMillimeters(), xyz.Z.ToMillimeters()
            };
        }

        /// <summary>
        /// Returns all components as an array, without conversion
        /// </summary>
        public static double[] ToArray(this XYZ xyz)
        {
            // Values stay in internal units (feet).
            return new[] {xyz.X, xyz.Y, xyz.Z};
        }
    }
}
