// Stand-in of the CAD host's exports (IFC and image): writes an IFC model through the IFC toolkit
// stand-in and a blank PNG, as the add-in's export calls ask. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.IFC;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.UtilityResource;
using Xbim.IO.FileModel;

namespace Autodesk.Revit.DB.IFC
{
    /// <summary>GUIDs the host's IFC export gives.</summary>
    public static class ExporterIFCUtils
    {
        /// <summary>The export GUID of an element in IFC's form, its bytes varied by the salt.</summary>
        internal static string ExportGuid(Element element, byte salt = 0)
        {
            var bytes = ExportUtils.GetExportId(element.Document, element.Id).ToByteArray();
            bytes[0] ^= salt;
            return IfcGloballyUniqueId.ConvertToBase64(new Guid(bytes));
        }

        /// <summary>The GUID that the export gives a level's storey.</summary>
        public static string CreateAlternateGUID(Element element) => ExportGuid(element, 0x5A);
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>Ids that the host's exports give elements.</summary>
    public static class ExportUtils
    {
        /// <summary>The GUID part of the element's UniqueId with the element part (its last eight hex digits) mixed into the last four bytes.</summary>
        public static Guid GetExportId(Document document, ElementId elementId)
        {
            var uid = document.GetElement(elementId).UniqueId;
            var bytes = Guid.Parse(uid.Substring(0, 36)).ToByteArray();
            var id = uint.Parse(uid.Substring(37), NumberStyles.HexNumber);
            bytes[12] ^= (byte)(id >> 24);
            bytes[13] ^= (byte)(id >> 16);
            bytes[14] ^= (byte)(id >> 8);
            bytes[15] ^= (byte)id;
            return new Guid(bytes);
        }
    }

    /// <summary>Options of an IFC export.</summary>
    public class IFCExportOptions
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>();

        public ElementId FilterViewId { get; set; } = ElementId.InvalidElementId;
        public void AddOption(string name, string value) => options[name] = value;
        public string GetOption(string name) => options.TryGetValue(name, out var v) ? v : null;
    }

    /// <summary>Options of an image export.</summary>
    public class ImageExportOptions : IDisposable
    {
        private IList<ElementId> views = new List<ElementId>();

        public string FilePath { get; set; }
        public ZoomFitType ZoomType { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public ImageResolution ImageResolution { get; set; }
        public bool ShouldCreateWebSite { get; set; }
        public int Zoom { get; set; }
        public int PixelSize { get; set; }
        public ExportRange ExportRange { get; set; }
        public void SetViewsAndSheets(IList<ElementId> ids) => views = ids.ToList();
        public IList<ElementId> GetViewsAndSheets() => views;
        public static bool IsValidFileName(string path) => !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;
        public void Dispose() { }
    }

    public partial class Document
    {
        // A 1x1 transparent PNG.
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        /// <summary>Writes a blank PNG per view, named the file path, a dash and the view's name.</summary>
        public void ExportImage(ImageExportOptions options)
        {
            // Each view gets the same fixed 1x1 transparent image, and the zoom, pixel size,
            // resolution, file types and export range are ignored, unlike Revit, which renders
            // each view at the options' size and resolution.
            foreach (var id in options.GetViewsAndSheets())
            {
                var view = GetElement(id) as View ?? throw new Exceptions.ArgumentException("Not a view: " + id);
                File.WriteAllBytes(options.FilePath + "-" + view.ViewType + "-" + view.Name + ".png", BlankPng);
            }
        }

        /// <summary>
        /// Writes the IFC model of the options' filter view (or of the whole document): project, site, building, a storey
        /// per level and one product per model element that the view shows, lengths in the
        /// document's length unit. Returns false when it cannot write.
        /// </summary>
        public bool Export(string folder, string name, IFCExportOptions options)
        {
            var path = Path.Combine(folder ?? "", name);
            if (!Directory.Exists(folder))
                return false;
            // Without a filter view of this document (a linked document's export) the whole model goes.
            var view = GetElement(options.FilterViewId) as View3D;
            var elements = view != null ? new FilteredElementCollector(this, view.Id) : new FilteredElementCollector(this);
            if (File.Exists(path))
                File.Delete(path);
            var lengthUnit = GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
            double Length(double feet) => UnitUtils.ConvertFromInternalUnits(feet, lengthUnit);
            using (var model = new FileModel(path))
            using (var txn = model.BeginTransaction("Export"))
            {
                var create = new Create(model);
                var project = model.Instances.New<IfcProject>(p =>
                {
                    p.GlobalId = ExporterIFCUtils.ExportGuid(ProjectInformation);
                    p.Name = ProjectInformation.Name;
                    p.UnitsInContext = create.UnitAssignment(u => u.Units.Add(LengthUnit(create, lengthUnit)));
                });
                var site = model.Instances.New<IfcSite>(s => { s.GlobalId = ExporterIFCUtils.ExportGuid(SiteLocation); s.Name = SiteLocation.PlaceName; });
                var building = model.Instances.New<IfcBuilding>(b => b.Name = ProjectInformation.BuildingName);
                model.Instances.New<IfcRelAggregates>(r => { r.RelatingObject = project; r.RelatedObjects.Add(site); });
                model.Instances.New<IfcRelAggregates>(r => { r.RelatingObject = site; r.RelatedObjects.Add(building); });
                var storeys = new List<IIfcObjectDefinition>();
                foreach (var level in AllElements.OfType<Level>())
                    storeys.Add(model.Instances.New<IfcBuildingStorey>(s =>
                    {
                        s.GlobalId = ExporterIFCUtils.CreateAlternateGUID(level);
                        s.Name = level.Name;
                        s.Elevation = new IfcLengthMeasure(Length(level.Elevation));
                    }));
                model.Instances.New<IfcRelAggregates>(r => { r.RelatingObject = building; r.RelatedObjects.AddRange(storeys); });
                var types = new Dictionary<ElementId, IfcRelDefinesByType>();
                var contained = model.Instances.New<IfcRelContainedInSpatialStructure>(r => r.RelatingStructure = building);
                // Each placed element becomes a proxy with a name, a tag and a placement point but
                // no geometry, unlike Revit's IFC exporter, which maps elements to IFC classes by
                // category, such as walls to IfcWall and doors to IfcDoor, and writes their
                // shapes. Only FamilyInstance objects are taken, so the view's other elements are
                // left out.
                foreach (var element in elements.OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>())
                {
                    var type = GetElement(element.GetTypeId()) as ElementType;
                    var product = model.Instances.New<IfcBuildingElementProxy>(p =>
                    {
                        p.GlobalId = ExporterIFCUtils.ExportGuid(element);
                        p.Name = $"{type?.FamilyName}:{type?.Name}:{element.Id.IntegerValue}";
                        p.Tag = element.Id.IntegerValue.ToString(CultureInfo.InvariantCulture);
                        p.ObjectPlacement = create.LocalPlacement(lp => lp.RelativePlacement = create.Axis2Placement3D(a =>
                            a.Location = create.CartesianPoint(c =>
                            {
                                c.Coordinates.Add(new IfcLengthMeasure(Length(element.Location.X)));
                                c.Coordinates.Add(new IfcLengthMeasure(Length(element.Location.Y)));
                                c.Coordinates.Add(new IfcLengthMeasure(Length(element.Location.Z)));
                            })));
                    });
                    contained.RelatedElements.Add(product);
                    if (type == null)
                        continue;
                    if (!types.TryGetValue(type.Id, out var rel))
                        types[type.Id] = rel = model.Instances.New<IfcRelDefinesByType>(r => r.RelatingType =
                            model.Instances.New<IfcBuildingElementProxyType>(t =>
                            {
                                t.GlobalId = ExporterIFCUtils.ExportGuid(type);
                                t.Name = $"{type.FamilyName}:{type.Name}";
                            }));
                    rel.RelatedObjects.Add(product);
                }
                txn.Commit();
            }
            // Link instances that the options name get the same model under their own names.
            if (int.TryParse(options.GetOption("NumberOfExportedLinkInstances"), out var count))
                for (int i = 2; i <= count; i++)
                    if (options.GetOption("ExportLinkInstanceFileName" + i) is string other)
                        File.Copy(path, other, true);
            return true;
        }

        private static IIfcUnit LengthUnit(Create create, DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_MILLIMETERS:
                    return create.SIUnit(u => { u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Prefix = IfcSIPrefix.MILLI; u.Name = IfcSIUnitName.METRE; });
                case DisplayUnitType.DUT_CENTIMETERS:
                    return create.SIUnit(u => { u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Prefix = IfcSIPrefix.CENTI; u.Name = IfcSIUnitName.METRE; });
                case DisplayUnitType.DUT_METERS:
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    return create.SIUnit(u => { u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Name = IfcSIUnitName.METRE; });
                default:
                    var metre = create.SIUnit(u => { u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Name = IfcSIUnitName.METRE; });
                    var inch = unit == DisplayUnitType.DUT_DECIMAL_INCHES || unit == DisplayUnitType.DUT_FRACTIONAL_INCHES;
                    return create.ConversionBasedUnit(u =>
                    {
                        u.UnitType = IfcUnitEnum.LENGTHUNIT;
                        u.Name = inch ? "INCH" : "FOOT";
                        u.ConversionFactor = create.MeasureWithUnit(m =>
                        {
                            m.UnitComponent = metre;
                            m.ValueComponent = new IfcRatioMeasure(inch ? 0.0254 : 0.3048);
                        });
                    });
            }
        }
    }
}
