/*
 * Exports the sample document to a temporary IFC file and reopens it with xBIM to test ElementMap,
 * PropertiesExporter.ExportSchedule and UnitsCache. ElementMap is used only through static calls,
 * so each test that fills it pairs Initialize with Clear in a finally block. The "Host" collection
 * keeps these tests from running in parallel with the other tests in that collection, which also
 * share the process-wide store variable.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.Exporter;
using Flex.Desktop.Addin.IfcOptions;
using Flex.Desktop.Addin.Utilities;
using Serilog;
using Xbim.Ifc4.Interfaces;
using Xbim.IO.FileModel;
using Xunit;

namespace Flex.Revit.Addin.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time.
    /// </summary>
    [Collection("Host")]
    public class IfcTests
    {
        private static string Export(Host host)
        {
            var options = new IFCExportOptions();
            // The options are filled from the exporter configuration for the active view, so the
            // file holds what that view shows.
            ExporterUtils.GetConfiguration().UpdateOptions(options, host.Document.ActiveView.Id);
            // A GUID file name lets repeated exports share the temp folder without overwriting
            // each other. Export's bool result is asserted before the path is returned.
            var name = Guid.NewGuid().ToString("N") + ".ifc";
            Assert.True(host.Document.Export(Path.GetTempPath(), name, options));
            return Path.Combine(Path.GetTempPath(), name);
        }

        [Fact]
        public void ElementMap_maps_each_exported_product_back_to_its_element()
        {
            var host = new Host();
            var door = host.Document.Get<FamilyInstance>().Single(e => e.Name == "Door 1");
            using (var model = new FileModel(Export(host)))
            {
                var products = model.Instances.OfType<IIfcElement>().ToList();
                // The sample document exports exactly four IIfcElement products; products[0] is
                // later reused as the source of a duplicate GUID.
                Assert.Equal(4, products.Count);
                // The door's GUID differs in the file: it is found by its name and tag instead.
                var doorProduct = products.Single(p => p.GlobalId == door.IfcGUID());
                IIfcElement copy;
                using (var txn = model.BeginTransaction("Change GUID"))
                {
                    // After this, no product carries the door's GUID, so ElementMap cannot match
                    // the door by GUID alone.
                    doorProduct.GlobalId = Guid.NewGuid();
                    // A second product with a wall's GUID: the map gives it a GUID of its own.
                    copy = model.Instances.New<Xbim.Ifc4.ProductExtension.IfcBuildingElementProxy>(p => p.GlobalId = products[0].GlobalId);
                    // The commit comes before Initialize, so the map is built from the changed
                    // model.
                    txn.Commit();
                }

                ElementMap.Initialize(host.Document, model);
                try
                {
                    // Initialize gave the duplicate a different GlobalId, while the original keeps
                    // its own.
                    Assert.NotEqual(products[0].GlobalId.ToString(), copy.GlobalId.ToString());
                    foreach (var product in products)
                        Assert.Equal(product.Tag.Value.ToString(), ElementMap.TryGet(product).Id.IntegerValue.ToString());
                    // The lookup from element to product returns the very same door object.
                    Assert.Same(doorProduct, ElementMap.TryGet(door));
                    // Once matched, the door product has the element's IFC GUID written back in
                    // place of the random one.
                    Assert.Equal(door.IfcGUID(), doorProduct.GlobalId.ToString());
                }
                finally
                {
                    // Clearing in finally keeps the static map from carrying into the next test,
                    // even when an assertion fails.
                    ElementMap.Clear();
                }
            }
        }

        [Fact]
        public void ExportSchedule_writes_the_schedule_values_with_units_into_the_saved_file()
        {
            var host = new Host();
            var path = Export(host);
            var schedule = host.Document.Get<ViewSchedule>().Single();
            using (var model = new FileModel(path))
            {
                ElementMap.Initialize(host.Document, model);
                try
                {
                    // Owner history is set up on the model before ExportSchedule adds anything to
                    // it.
                    FileModelUtils.SetUpOwnerHistory(model);
                    new PropertiesExporter(model, host.Document, Log.Logger).ExportSchedule(schedule);
                }
                finally
                {
                    ElementMap.Clear();
                }
            }

            // The file is reopened from disk, so the checks below pass only if ExportSchedule
            // saved its changes to the path.
            using (var saved = new FileModel(path))
            {
                // The product for Wall 2 is found by a name ending in a colon and the element's
                // integer id.
                var wall2 = saved.Instances.OfType<IIfcElement>().Single(e => e.Name.Value.ToString().EndsWith(":" + host.Document.Get<FamilyInstance>().Single(w => w.Name == "Wall 2").Id.IntegerValue));
                // The schedule's values reach Wall 2 through exactly one IfcRelDefinesByProperties
                // whose definition is a property set.
                var set = saved.Instances.OfType<IIfcRelDefinesByProperties>().Single(r => r.RelatedObjects.Contains(wall2)).RelatingPropertyDefinition as IIfcPropertySet;
                Assert.Equal("Wall Schedule", set.Name.Value.ToString());
                var values = set.HasProperties.Cast<IIfcPropertySingleValue>().ToDictionary(p => p.Name.ToString());
                Assert.Equal("W2", values["Mark"].NominalValue.Value);
                // 20 ft in the document's millimetres.
                Assert.Equal(6096, (double)values["Length"].NominalValue.Value, 6);
                var unit = (IIfcSIUnit)values["Length"].Unit;
                Assert.Equal(IfcSIPrefix.MILLI, unit.Prefix);
                Assert.Equal(IfcSIUnitName.METRE, unit.Name);
                // Only the name is checked for area, not a prefix.
                Assert.Equal(IfcSIUnitName.SQUARE_METRE, ((IIfcSIUnit)values["Area"].Unit).Name);
                // The type parameter goes on the wall's type.
                var type = saved.Instances.OfType<IIfcRelDefinesByType>().Single(r => r.RelatedObjects.Contains(wall2)).RelatingType;
                // The type must carry exactly one property set, and Type Comments is read from it.
                var typeSet = type.HasPropertySets.OfType<IIfcPropertySet>().Single();
                Assert.Equal("Load bearing", typeSet.HasProperties.Cast<IIfcPropertySingleValue>().Single(p => p.Name == "Type Comments").NominalValue.Value);
            }
        }

        [Fact]
        public void UnitsCache_gives_the_document_units()
        {
            // A new Host is built for each unit system because the units are fixed when the sample
            // document is created.
            foreach (var system in new[] { UnitSystem.Metric, UnitSystem.Imperial })
            {
                var host = new Host(system);
                using (var model = new FileModel(Export(host)))
                using (var txn = model.BeginTransaction("Units"))
                {
                    // The lookups happen inside an open transaction that is never committed.
                    var units = new UnitsCache(host.Document, model);
                    var length = units.GetDefaultUnit(UnitType.UT_Length);
                    var unit = units.GetLengthUnit(length);
                    if (system == UnitSystem.Metric)
                    {
                        Assert.Equal(IfcSIPrefix.MILLI, ((IIfcSIUnit)unit).Prefix);
                    }
                    else
                    {
                        var foot = (IIfcConversionBasedUnit)unit;
                        Assert.Equal("FOOT", foot.Name.ToString());
                        // One foot is exactly 0.3048 m; the check is to 9 decimal places.
                        Assert.Equal(0.3048, (double)foot.ConversionFactor.ValueComponent.Value, 9);
                        // One degree Fahrenheit is 5/9 kelvin.
                        var fahrenheit = (IIfcConversionBasedUnit)units.GetTemperatureUnit(DisplayUnitType.DUT_FAHRENHEIT);
                        // 5/9 is about 0.555555556.
                        Assert.Equal(5.0 / 9.0, (double)fahrenheit.ConversionFactor.ValueComponent.Value, 9);
                    }
                }
            }
        }
    }
}
