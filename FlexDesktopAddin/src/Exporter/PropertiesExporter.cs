using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Serilog;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Flex.Desktop.Addin.Exporter
{
    /// <summary>
    /// Writes the values of a schedule's fields onto the IFC products of the elements it lists, as
    /// one property set named after the schedule. Type parameters go on the element's IFC type
    /// where the model has one.
    /// </summary>
    internal class PropertiesExporter
    {
        private readonly IModel model;
        private readonly Document document;
        private readonly ILogger logger;
        private readonly Create create;
        private readonly UnitsCache units;
        private readonly PropertiesCache properties;

        public PropertiesExporter(IModel model, Document document, ILogger logger)
        {
            this.model = model;
            this.document = document;
            this.logger = logger;
            create = new Create(model);
            units = new UnitsCache(document, model);
            properties = new PropertiesCache(model);
        }

        public void ExportSchedule(ViewSchedule schedule)
        {
            if (schedule == null)
                return;
            var fields = schedule.Definition.GetFieldOrder()
                .Select(id => schedule.Definition.GetField(id))
                .Where(f => !f.IsHidden)
                .ToList();
            using (var txn = model.BeginTransaction("Schedule " + schedule.Name))
            {
                var typeSets = new Dictionary<IIfcTypeObject, IIfcPropertySet>();
                foreach (var element in new FilteredElementCollector(document, schedule.Id))
                {
                    var product = ElementMap.TryGet(element);
                    if (product == null)
                    {
                        logger.Debug("Element {id} of schedule {schedule} is not in the model", element.Id, schedule.Name);
                        continue;
                    }
                    var type = document.GetElement(element.GetTypeId());
                    var ifcType = model.Instances.OfType<IIfcRelDefinesByType>()
                        .FirstOrDefault(r => r.RelatedObjects.Contains(product))?.RelatingType;
                    var instanceValues = new List<IIfcProperty>();
                    foreach (var field in fields)
                    {
                        var parameter = element.LookupParameter(field.GetName());
                        if (parameter != null)
                        {
                            AddProperty(instanceValues, field, parameter);
                            continue;
                        }
                        var typeParameter = type?.LookupParameter(field.GetName());
                        if (typeParameter == null)
                            continue;
                        if (ifcType == null)
                        {
                            AddProperty(instanceValues, field, typeParameter);
                            continue;
                        }
                        if (!typeSets.TryGetValue(ifcType, out var typeSet))
                        {
                            typeSet = create.PropertySet(p => p.Name = schedule.Name);
                            ifcType.HasPropertySets.Add(typeSet);
                            typeSets.Add(ifcType, typeSet);
                        }
                        if (!typeSet.HasProperties.Any(p => p.Name == field.GetName()))
                            AddProperty(typeSet.HasProperties, field, typeParameter);
                    }
                    if (!instanceValues.Any())
                        continue;
                    var set = create.PropertySet(p =>
                    {
                        p.Name = schedule.Name;
                        p.HasProperties.AddRange(instanceValues);
                    });
                    create.RelDefinesByProperties(r =>
                    {
                        r.RelatedObjects.Add(product);
                        r.RelatingPropertyDefinition = set;
                    });
                }
                txn.Commit();
            }
        }

        private void AddProperty(IList<IIfcProperty> target, ScheduleField field, Parameter parameter)
        {
            if (!parameter.HasValue)
                return;
            IIfcValue value;
            IIfcUnit unit = null;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    var unitType = parameter.Definition.UnitType;
                    var displayUnit = units.GetDefaultUnit(unitType);
                    var display = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), displayUnit);
                    switch (unitType)
                    {
                        case UnitType.UT_Length:
                            value = new IfcLengthMeasure(display);
                            unit = units.GetLengthUnit(displayUnit);
                            break;
                        case UnitType.UT_Area:
                            value = new IfcAreaMeasure(display);
                            unit = units.GetAreaUnit(displayUnit);
                            break;
                        case UnitType.UT_Volume:
                            value = new IfcVolumeMeasure(display);
                            unit = units.GetVolumeUnit(displayUnit);
                            break;
                        case UnitType.UT_Angle:
                            value = new IfcPlaneAngleMeasure(display);
                            unit = units.GetAngleUnit(displayUnit);
                            break;
                        default:
                            value = new IfcReal(parameter.AsDouble());
                            break;
                    }
                    break;
                case StorageType.Integer:
                    value = new IfcInteger(parameter.AsInteger());
                    break;
                case StorageType.String:
                    value = new IfcLabel(parameter.AsString());
                    break;
                default:
                    value = new IfcLabel(parameter.AsValueString());
                    break;
            }
            target.Add(properties.GetOrCreateSingle(field.GetName(), value, unit));
        }
    }
}
