/*
 * Reads the project base point and the shared base point from the Revit document, converts their
 * values from Revit internal units into the document's display units, and attaches them to the
 * first IFC site in the model as one property set. If the model has no site, nothing is written.
 * The property set and the relationship that binds it to the site are created inside a single xbim
 * transaction, which is committed at the end.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.Utilities;
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.Interfaces;
using Create = Xbim.Ifc4.Interfaces.Create;

namespace Flex.Desktop.Addin.Exporter
{
    internal class BasePointsExporter
    {
        public static void Export(Document document, IModel model)
        {
            // Only the first site found receives the data. Any further sites get no base-point
            // properties.
            var site = model.Instances.FirstOrDefault<IIfcSite>();
            if (site == null)
            {
                return;
            }

            // The display units set in the project decide the units of the exported numbers. For
            // example, in a project shown in millimetres, an internal easting of 3.28084 ft is
            // exported as 1000.
            var units = document.GetUnits();
            var distanceUnit = units.GetFormatOptions(UnitType.UT_Length).DisplayUnits;


            var angleUnit = units.GetFormatOptions(UnitType.UT_Angle).DisplayUnits;

            // Both points come from one list and are told apart by category: the project base
            // point and the shared base point.
            var basePoints = document.Get<BasePoint>().ToList();
            var basePoint = basePoints.FirstOrDefault(p => p.Category.Id == new ElementId(BuiltInCategory.OST_ProjectBasePoint));
            var siteBasePoint = basePoints.FirstOrDefault(p => p.Category.Id == new ElementId(BuiltInCategory.OST_SharedBasePoint));

            var create = new Create(model);
            // xbim only allows entities to be created while a transaction is open, so every entity
            // below is built inside this one.
            using (var txn = model.BeginTransaction("Basepoints export"))
            {
               
                // Revit returns these parameters in internal units, which are feet for lengths and
                // radians for angles.
                var easting = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
                var northing = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
                var angle = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).AsDouble();
                var elevation = basePoint.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();

                easting = UnitUtils.ConvertFromInternalUnits(easting, distanceUnit);
                northing = UnitUtils.ConvertFromInternalUnits(northing, distanceUnit);
                elevation = UnitUtils.ConvertFromInternalUnits(elevation, distanceUnit);
                // The angle uses the angle display unit, not the length one. For example, 0.5236
                // rad shown in degrees becomes 30.
                angle = UnitUtils.ConvertFromInternalUnits(angle, angleUnit);

                // No angle is read for the shared point, so only its three length values are
                // exported.
                var siteEasting = siteBasePoint.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
                var siteNorthing = siteBasePoint.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
                var siteElevation = siteBasePoint.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();

                siteEasting = UnitUtils.ConvertFromInternalUnits(siteEasting, distanceUnit);
                siteNorthing = UnitUtils.ConvertFromInternalUnits(siteNorthing, distanceUnit);
                siteElevation = UnitUtils.ConvertFromInternalUnits(siteElevation, distanceUnit);

                // The relationship binds the new property set to the site alone.
                create.RelDefinesByProperties(r =>
                {
                    r.RelatedObjects.Add(site);
                    r.RelatingPropertyDefinition =
                        create.PropertySet(ps =>
                        {
                            // Readers of the exported IFC find these values by the property set
                            // name and the property names below.
                            ps.Name = "FlexSystem_Original_Base_Points";

                            ps.HasProperties.AddRange(new[]
                            {
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "ProjectEasting";
                                    // IfcLengthMeasure only wraps the number, so the stored value
                                    // stays in the display unit chosen above.
                                    p.NominalValue = new IfcLengthMeasure(easting);
                                }),
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "ProjectNorthing";
                                    p.NominalValue = new IfcLengthMeasure(northing);
                                }),
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "ProjectElevation";
                                    p.NominalValue = new IfcLengthMeasure(elevation);
                                }),
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "ProjectAngleToNorth";
                                    p.NominalValue = new IfcPlaneAngleMeasure(angle);
                                }),
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "SiteEasting";
                                    p.NominalValue = new IfcLengthMeasure(siteEasting);
                                }),
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "SiteNorthing";
                                    p.NominalValue = new IfcLengthMeasure(siteNorthing);
                                }),
                                create.PropertySingleValue(p =>
                                {
                                    p.Name = "SiteElevation";
                                    p.NominalValue = new IfcLengthMeasure(siteElevation);
                                })
                            });
                        });

                });

               

                // Disposing a transaction that has not been committed rolls it back. Committing
                // here keeps the property set and its relationship.
                txn.Commit();
            }

        }
    }
}
