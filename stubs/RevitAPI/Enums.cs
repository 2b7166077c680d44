// Stand-in of the CAD host's API (Autodesk.Revit.DB enumerations and units): a plain replacement
// written from the add-in's calls. See README.md.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Members here count up from 0 after INVALID, whereas Revit gives built-in parameters large
    /// negative values, so their integers, as in an ElementId or in stored data, differ from the
    /// host's.
    /// </summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        VIEW_NAME,
        VIEW_DETAIL_LEVEL,
        VIEWER_BOUND_OFFSET_FAR,
        MODEL_GRAPHICS_STYLE,
        IFC_GUID,
        RVT_LINK_INSTANCE_GUID,
        ALL_MODEL_MODEL,
        ALL_MODEL_TYPE_NAME,
        PROJECT_ADDRESS,
        PROJECT_BUILDING_NAME
    }

    /// <summary>
    /// These count up from 0, whereas Revit's built-in categories have negative values, so category
    /// ids built from them differ from the host's.
    /// </summary>
    public enum BuiltInCategory
    {
        OST_Walls,
        OST_Doors,
        OST_Views,
        OST_Sheets,
        OST_MultiCategory,
        OST_KeynoteTags,
        OST_RvtLinks,
        OST_AirTerminal,
        OST_DuctAccessory,
        OST_DuctCurves,
        OST_DuctFitting
    }

    public enum ViewType { FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, AreaPlan, Section }
    public enum ViewFamily { ThreeDimensional }
    public enum ViewDetailLevel { Coarse, Fine }
    public enum DisplayStyle { Shading, FlatColors }
    public enum StorageType { Integer, Double, String }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
    public enum ChangePriority { Views }
    public enum SectionType { Body }
    public enum ScheduleHeadingOrientation { Horizontal, Up }
    public enum ScheduleHorizontalAlignment { Left, Center, Right }
    public enum ImageFileType { PNG }
    public enum ImageResolution { DPI_150 }
    public enum ZoomFitType { FitToPage, Zoom }
    public enum ExportRange { SetOfViews }
    public enum UnitSystem { Metric, Imperial }
    public enum DecimalSymbol { Dot }
    public enum UndoOperation { TransactionCommitted, TransactionUndone, TransactionRedone }
    public enum UnitType { UT_Undefined, UT_Length, UT_Area, UT_Volume, UT_Angle }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED,
        DUT_METERS, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_FEET, DUT_FEET_FRACTIONAL_INCHES, DUT_FRACTIONAL_INCHES, DUT_DECIMAL_INCHES,
        DUT_METERS_CENTIMETERS, DUT_SQUARE_FEET, DUT_SQUARE_INCHES, DUT_SQUARE_METERS, DUT_SQUARE_CENTIMETERS, DUT_SQUARE_MILLIMETERS,
        DUT_CUBIC_FEET, DUT_CUBIC_INCHES, DUT_CUBIC_METERS, DUT_CUBIC_CENTIMETERS, DUT_CUBIC_MILLIMETERS, DUT_LITERS,
        DUT_DECIMAL_DEGREES, DUT_DEGREES_AND_MINUTES, DUT_RADIANS, DUT_GRADS,
        DUT_CELSIUS, DUT_FAHRENHEIT, DUT_KELVIN, DUT_PASCALS, DUT_KILOPASCALS, DUT_MEGAPASCALS
    }

    /// <summary>How values of one unit type are shown.</summary>
    public class FormatOptions
    {
        public FormatOptions(DisplayUnitType displayUnits)
        {
            DisplayUnits = displayUnits;
        }

        public DisplayUnitType DisplayUnits { get; }
    }

    /// <summary>A document's display units.</summary>
    public class Units
    {
        private readonly Dictionary<UnitType, FormatOptions> options = new Dictionary<UnitType, FormatOptions>();

        public Units(UnitSystem unitSystem)
        {
            bool metric = unitSystem == UnitSystem.Metric;
            options[UnitType.UT_Length] = new FormatOptions(metric ? DisplayUnitType.DUT_MILLIMETERS : DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
            options[UnitType.UT_Area] = new FormatOptions(metric ? DisplayUnitType.DUT_SQUARE_METERS : DisplayUnitType.DUT_SQUARE_FEET);
            options[UnitType.UT_Volume] = new FormatOptions(metric ? DisplayUnitType.DUT_CUBIC_METERS : DisplayUnitType.DUT_CUBIC_FEET);
            options[UnitType.UT_Angle] = new FormatOptions(DisplayUnitType.DUT_DECIMAL_DEGREES);
        }

        /// <summary>
        /// This is always Dot and cannot be set here, unlike Revit, whose Units lets the decimal
        /// symbol be changed.
        /// </summary>
        public DecimalSymbol DecimalSymbol { get; } = DecimalSymbol.Dot;

        public FormatOptions GetFormatOptions(UnitType unitType) =>
            options.TryGetValue(unitType, out var o) ? o : new FormatOptions(DisplayUnitType.DUT_UNDEFINED);
    }

    /// <summary>Converts between the host's internal units (feet, radians, kelvin...) and display units.</summary>
    public static class UnitUtils
    {
        private const double Foot = 0.3048;

        // Display units per internal unit, with an offset for temperatures.
        private static (double factor, double offset) Of(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS:
                case DisplayUnitType.DUT_METERS_CENTIMETERS: return (Foot, 0);
                case DisplayUnitType.DUT_CENTIMETERS: return (Foot * 100, 0);
                case DisplayUnitType.DUT_MILLIMETERS: return (Foot * 1000, 0);
                case DisplayUnitType.DUT_DECIMAL_FEET:
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES: return (1, 0);
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                case DisplayUnitType.DUT_FRACTIONAL_INCHES: return (12, 0);
                case DisplayUnitType.DUT_SQUARE_FEET: return (1, 0);
                case DisplayUnitType.DUT_SQUARE_INCHES: return (144, 0);
                case DisplayUnitType.DUT_SQUARE_METERS: return (Foot * Foot, 0);
                case DisplayUnitType.DUT_SQUARE_CENTIMETERS: return (Foot * Foot * 1e4, 0);
                case DisplayUnitType.DUT_SQUARE_MILLIMETERS: return (Foot * Foot * 1e6, 0);
                case DisplayUnitType.DUT_CUBIC_FEET: return (1, 0);
                case DisplayUnitType.DUT_CUBIC_INCHES: return (1728, 0);
                case DisplayUnitType.DUT_CUBIC_METERS: return (Foot * Foot * Foot, 0);
                case DisplayUnitType.DUT_CUBIC_CENTIMETERS: return (Foot * Foot * Foot * 1e6, 0);
                case DisplayUnitType.DUT_CUBIC_MILLIMETERS: return (Foot * Foot * Foot * 1e9, 0);
                case DisplayUnitType.DUT_LITERS: return (Foot * Foot * Foot * 1e3, 0);
                case DisplayUnitType.DUT_DECIMAL_DEGREES:
                case DisplayUnitType.DUT_DEGREES_AND_MINUTES: return (180 / Math.PI, 0);
                case DisplayUnitType.DUT_GRADS: return (200 / Math.PI, 0);
                case DisplayUnitType.DUT_CELSIUS: return (1, -273.15);
                case DisplayUnitType.DUT_FAHRENHEIT: return (1.8, -459.67);
                case DisplayUnitType.DUT_KILOPASCALS: return (1e-3 / Foot, 0);
                case DisplayUnitType.DUT_MEGAPASCALS: return (1e-6 / Foot, 0);
                case DisplayUnitType.DUT_PASCALS: return (1 / Foot, 0);
                default: return (1, 0);
            }
        }

        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit)
        {
            var (f, o) = Of(unit);
            return value * f + o;
        }

        public static double ConvertToInternalUnits(double value, DisplayUnitType unit)
        {
            var (f, o) = Of(unit);
            return (value - o) / f;
        }

        /// <summary>
        /// Any two units are accepted here, so a length can be turned into an area without
        /// complaint; Revit rejects a conversion between display units that are not of the same
        /// unit type.
        /// </summary>
        public static double Convert(double value, DisplayUnitType from, DisplayUnitType to) =>
            ConvertFromInternalUnits(ConvertToInternalUnits(value, from), to);
    }
}
