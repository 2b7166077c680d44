// Stand-in of the CAD host's API (Autodesk.Revit.DB enumerations and units): a plain replacement
// written from the add-in's calls. See README.md.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        VIEW_NAME = -1005100,
        VIEW_DETAIL_LEVEL = -1005101,
        VIEWER_BOUND_OFFSET_FAR = -1005102,
        MODEL_GRAPHICS_STYLE = -1005103,
        IFC_GUID = -1005104,
        RVT_LINK_INSTANCE_GUID = -1005105,
        ALL_MODEL_MODEL = -1005106,
        ALL_MODEL_TYPE_NAME = -1005107,
        BASEPOINT_EASTWEST_PARAM = -1005108,
        BASEPOINT_NORTHSOUTH_PARAM = -1005109,
        BASEPOINT_ELEVATION_PARAM = -1005110,
        BASEPOINT_ANGLETON_PARAM = -1005111,
        PROJECT_ADDRESS = -1005112,
        PROJECT_BUILDING_NAME = -1005113
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Doors = -2000023,
        OST_Windows = -2000014,
        OST_Floors = -2000032,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Sheets = -2003100,
        OST_MultiCategory = -2000514,
        OST_KeynoteTags = -2000515,
        OST_RvtLinks = -2001352,
        OST_ProjectBasePoint = -2001271,
        OST_SharedBasePoint = -2001272,
        OST_AirTerminal = -2008013,
        OST_DuctAccessory = -2008016,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010
    }

    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, ProjectBrowser, Report, DraftingView, Legend, EngineeringPlan, AreaPlan, Section, Detail, CostReport, LoadsReport, PresureLossReport, ColumnSchedule, PanelSchedule, Walkthrough, Rendering, SystemBrowser, Internal }
    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Section, Elevation, Schedule, Sheet }
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic }
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
    public enum ChangePriority { Annotations, Views, MEPSystems, Structure, FloorsRoofsStructuralWalls, DoorsOpeningsWindows, RoomsSpacesZones, GridsLevelsReferencePlanes, MEPAccessoriesFittingsSegmentsWires, MEPFixtures, MEPCalculations, InteriorWalls, FreeStandingComponents, Rebar, Connections }
    public enum SectionType { None, Header, Body, Summary, Footer }
    public enum ScheduleHeadingOrientation { Horizontal, Up }
    public enum ScheduleHorizontalAlignment { Left, Center, Right }
    public enum ScheduleFieldType { Instance, ElementType, Count, ViewBased, Formula }
    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmallest, PNG, TARGA, TIFF }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum ZoomFitType { FitToPage, Zoom }
    public enum ExportRange { VisibleRegionOfCurrentView, CurrentView, SetOfViews }
    public enum UnitSystem { Metric, Imperial }
    public enum DecimalSymbol { Dot, Comma }
    public enum UndoOperation { TransactionCommitted, TransactionUndone, TransactionRedone, TransactionGroupRolledBack, TransactionRolledBack }
    public enum UnitType { UT_Undefined = -2, UT_Custom = -1, UT_Length = 0, UT_Area, UT_Volume, UT_Angle, UT_HVAC_Temperature, UT_HVAC_Pressure }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2, DUT_CUSTOM = -1,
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

        public DisplayUnitType DisplayUnits { get; set; }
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
            options[UnitType.UT_HVAC_Temperature] = new FormatOptions(metric ? DisplayUnitType.DUT_CELSIUS : DisplayUnitType.DUT_FAHRENHEIT);
            options[UnitType.UT_HVAC_Pressure] = new FormatOptions(metric ? DisplayUnitType.DUT_PASCALS : DisplayUnitType.DUT_KILOPASCALS);
        }

        public DecimalSymbol DecimalSymbol { get; set; } = DecimalSymbol.Dot;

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

        public static double Convert(double value, DisplayUnitType from, DisplayUnitType to) =>
            ConvertFromInternalUnits(ConvertToInternalUnits(value, from), to);
    }
}
