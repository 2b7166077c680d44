// Stand-in of the IFC toolkit's IFC4 schema (Xbim.Ifc4.*): the interfaces, entities and Create
// factory members that the add-in and the host stand-in call, as plain classes. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.UtilityResource;

namespace Xbim.Ifc4.UtilityResource
{
    /// <summary>A 22 character IFC GUID (the base-64 form of a GUID that the IFC format uses).</summary>
    public struct IfcGloballyUniqueId
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        public IfcGloballyUniqueId(string value)
        {
            Value = value;
        }

        public string Value { get; }

        /// <summary>The 128 bits of the GUID, most significant first, in 22 base-64 digits.</summary>
        public static string ConvertToBase64(Guid guid)
        {
            var b = guid.ToByteArray();
            // The GUID's text order: the first three groups are stored little-endian.
            var bytes = new[] { b[3], b[2], b[1], b[0], b[5], b[4], b[7], b[6], b[8], b[9], b[10], b[11], b[12], b[13], b[14], b[15] };
            var chars = new char[22];
            chars[0] = Digits[bytes[0] >> 6];
            chars[1] = Digits[bytes[0] & 63];
            for (int i = 0; i < 5; i++)
            {
                int n = (bytes[1 + 3 * i] << 16) | (bytes[2 + 3 * i] << 8) | bytes[3 + 3 * i];
                for (int j = 0; j < 4; j++)
                    chars[2 + 4 * i + j] = Digits[(n >> (18 - 6 * j)) & 63];
            }
            return new string(chars);
        }

        public static implicit operator IfcGloballyUniqueId(string value) => new IfcGloballyUniqueId(value);
        public static implicit operator IfcGloballyUniqueId(Guid value) => new IfcGloballyUniqueId(ConvertToBase64(value));
        public static implicit operator string(IfcGloballyUniqueId value) => value.Value;
        public static bool operator ==(IfcGloballyUniqueId a, IfcGloballyUniqueId b) => a.Value == b.Value;
        public static bool operator !=(IfcGloballyUniqueId a, IfcGloballyUniqueId b) => a.Value != b.Value;
        public override bool Equals(object obj) => obj is IfcGloballyUniqueId o && o.Value == Value;
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => Value;
    }
}

namespace Xbim.Ifc4.Interfaces
{
    /// <summary>
    /// Only six unit types here; the toolkit's IfcUnitEnum lists every IFC unit type, with
    /// ABSORBEDDOSEUNIT first, so these members' numeric values do not match it.
    /// </summary>
    public enum IfcUnitEnum { LENGTHUNIT, AREAUNIT, VOLUMEUNIT, PLANEANGLEUNIT, THERMODYNAMICTEMPERATUREUNIT, PRESSUREUNIT }
    /// <summary>
    /// Only five prefixes here; the toolkit's IfcSIPrefix holds the schema's sixteen, from EXA to
    /// ATTO, so MEGA is 0 here but not there.
    /// </summary>
    public enum IfcSIPrefix { MEGA, KILO, DECI, CENTI, MILLI }
    /// <summary>
    /// Only seven unit names here; the toolkit's IfcSIUnitName holds all of the schema's SI names,
    /// such as AMPERE or SECOND.
    /// </summary>
    public enum IfcSIUnitName { METRE, SQUARE_METRE, CUBIC_METRE, RADIAN, KELVIN, DEGREE_CELSIUS, PASCAL }

    /// <summary>A value of a property or measure.</summary>
    public interface IIfcValue
    {
        object Value { get; }
    }

    public interface IIfcUnit : IPersistEntity { }
    public interface IIfcObjectReferenceSelect : IPersistEntity { }
    public interface IIfcObjectPlacement : IPersistEntity { }
    public interface IIfcAxis2Placement : IPersistEntity { }
    public interface IIfcPropertySetDefinitionSelect : IPersistEntity { }

    public interface IIfcOwnerHistory : IPersistEntity { }

    public interface IIfcRoot : IPersistEntity
    {
        IfcGloballyUniqueId GlobalId { get; set; }
        IIfcOwnerHistory OwnerHistory { get; set; }
        IfcLabel? Name { get; set; }
    }

    public interface IIfcObjectDefinition : IIfcRoot { }
    public interface IIfcProduct : IIfcObjectDefinition { }

    public interface IIfcElement : IIfcProduct
    {
        IfcIdentifier? Tag { get; set; }
    }

    public interface IIfcFeatureElement : IIfcElement { }
    public interface IIfcSpatialElement : IIfcProduct { }

    public interface IIfcTypeObject : IIfcObjectDefinition
    {
        List<IIfcPropertySetDefinitionSelect> HasPropertySets { get; }
    }

    public interface IIfcRelDefinesByType : IIfcRoot
    {
        List<IIfcObjectDefinition> RelatedObjects { get; }
        IIfcTypeObject RelatingType { get; set; }
    }

    public interface IIfcRelDefinesByProperties : IIfcRoot
    {
        List<IIfcObjectDefinition> RelatedObjects { get; }
        IIfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; set; }
    }

    public interface IIfcProperty : IPersistEntity
    {
        IfcIdentifier Name { get; set; }
    }

    public interface IIfcPropertySingleValue : IIfcProperty
    {
        IIfcValue NominalValue { get; set; }
        IIfcUnit Unit { get; set; }
    }

    public interface IIfcPropertyReferenceValue : IIfcProperty
    {
        IIfcObjectReferenceSelect PropertyReference { get; set; }
    }

    public interface IIfcPropertySet : IIfcRoot, IIfcPropertySetDefinitionSelect
    {
        List<IIfcProperty> HasProperties { get; }
    }

    public interface IIfcDimensionalExponents : IPersistEntity
    {
        long LengthExponent { get; set; }
        long MassExponent { get; set; }
        long TimeExponent { get; set; }
        long ElectricCurrentExponent { get; set; }
        long ThermodynamicTemperatureExponent { get; set; }
        long AmountOfSubstanceExponent { get; set; }
        long LuminousIntensityExponent { get; set; }
    }

    public interface IIfcNamedUnit : IIfcUnit
    {
        IIfcDimensionalExponents Dimensions { get; set; }
        IfcUnitEnum UnitType { get; set; }
    }

    public interface IIfcSIUnit : IIfcNamedUnit
    {
        IfcSIPrefix? Prefix { get; set; }
        IfcSIUnitName Name { get; set; }
    }

    public interface IIfcMeasureWithUnit : IPersistEntity
    {
        IIfcValue ValueComponent { get; set; }
        IIfcUnit UnitComponent { get; set; }
    }

    public interface IIfcConversionBasedUnit : IIfcNamedUnit
    {
        IfcLabel Name { get; set; }
        IIfcMeasureWithUnit ConversionFactor { get; set; }
    }

    public interface IIfcContextDependentUnit : IIfcNamedUnit
    {
        IfcLabel Name { get; set; }
    }

    public interface IIfcUnitAssignment : IPersistEntity
    {
        List<IIfcUnit> Units { get; }
    }

    public interface IIfcCartesianPoint : IPersistEntity
    {
        List<IfcLengthMeasure> Coordinates { get; }
    }

    public interface IIfcDirection : IPersistEntity
    {
        List<IfcReal> DirectionRatios { get; }
    }

    public interface IIfcAxis2Placement3D : IIfcAxis2Placement
    {
        IIfcCartesianPoint Location { get; set; }
        IIfcDirection Axis { get; set; }
        IIfcDirection RefDirection { get; set; }
    }

    public interface IIfcLocalPlacement : IIfcObjectPlacement
    {
        IIfcObjectPlacement PlacementRelTo { get; set; }
        IIfcAxis2Placement RelativePlacement { get; set; }
    }

    /// <summary>Creates the entities of a model, each set up by the action given.</summary>
    public class Create
    {
        private readonly IModel model;

        public Create(IModel model)
        {
            this.model = model;
        }

        private T New<T, TI>(Action<TI> init) where T : IPersistEntity, TI, new() =>
            model.Instances.New<T>(e => init?.Invoke(e));

        public IIfcSIUnit SIUnit(Action<IIfcSIUnit> init = null) => New<Xbim.Ifc4.MeasureResource.IfcSIUnit, IIfcSIUnit>(init);
        public IIfcConversionBasedUnit ConversionBasedUnit(Action<IIfcConversionBasedUnit> init = null) => New<IfcConversionBasedUnit, IIfcConversionBasedUnit>(init);
        public IIfcContextDependentUnit ContextDependentUnit(Action<IIfcContextDependentUnit> init = null) => New<IfcContextDependentUnit, IIfcContextDependentUnit>(init);
        public IIfcMeasureWithUnit MeasureWithUnit(Action<IIfcMeasureWithUnit> init = null) => New<IfcMeasureWithUnit, IIfcMeasureWithUnit>(init);
        public IIfcDimensionalExponents DimensionalExponents(Action<IIfcDimensionalExponents> init = null) => New<IfcDimensionalExponents, IIfcDimensionalExponents>(init);
        public IIfcUnitAssignment UnitAssignment(Action<IIfcUnitAssignment> init = null) => New<IfcUnitAssignment, IIfcUnitAssignment>(init);
        public IIfcPropertySingleValue PropertySingleValue(Action<IIfcPropertySingleValue> init = null) => New<Xbim.Ifc4.PropertyResource.IfcPropertySingleValue, IIfcPropertySingleValue>(init);
        public IIfcPropertyReferenceValue PropertyReferenceValue(Action<IIfcPropertyReferenceValue> init = null) => New<Xbim.Ifc4.PropertyResource.IfcPropertyReferenceValue, IIfcPropertyReferenceValue>(init);
        public IIfcPropertySet PropertySet(Action<IIfcPropertySet> init = null) => New<Xbim.Ifc4.Kernel.IfcPropertySet, IIfcPropertySet>(init);
        public IIfcRelDefinesByProperties RelDefinesByProperties(Action<IIfcRelDefinesByProperties> init = null) => New<Xbim.Ifc4.Kernel.IfcRelDefinesByProperties, IIfcRelDefinesByProperties>(init);
        public IIfcCartesianPoint CartesianPoint(Action<IIfcCartesianPoint> init = null) => New<Xbim.Ifc4.GeometryResource.IfcCartesianPoint, IIfcCartesianPoint>(init);
        public IIfcDirection Direction(Action<IIfcDirection> init = null) => New<Xbim.Ifc4.GeometryResource.IfcDirection, IIfcDirection>(init);
        public IIfcAxis2Placement3D Axis2Placement3D(Action<IIfcAxis2Placement3D> init = null) => New<Xbim.Ifc4.GeometryResource.IfcAxis2Placement3D, IIfcAxis2Placement3D>(init);
        public IIfcLocalPlacement LocalPlacement(Action<IIfcLocalPlacement> init = null) => New<Xbim.Ifc4.GeometricConstraintResource.IfcLocalPlacement, IIfcLocalPlacement>(init);
    }
}

namespace Xbim.Ifc4.MeasureResource
{
    using Xbim.Ifc4.Interfaces;

    public class IfcDimensionalExponents : PersistEntity, IIfcDimensionalExponents
    {
        public long LengthExponent { get; set; }
        public long MassExponent { get; set; }
        public long TimeExponent { get; set; }
        public long ElectricCurrentExponent { get; set; }
        public long ThermodynamicTemperatureExponent { get; set; }
        public long AmountOfSubstanceExponent { get; set; }
        public long LuminousIntensityExponent { get; set; }
    }

    public abstract class IfcNamedUnit : PersistEntity, IIfcNamedUnit
    {
        public IIfcDimensionalExponents Dimensions { get; set; }
        public IfcUnitEnum UnitType { get; set; }
    }

    public class IfcSIUnit : IfcNamedUnit, IIfcSIUnit
    {
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
    }

    public class IfcConversionBasedUnit : IfcNamedUnit, IIfcConversionBasedUnit
    {
        public IfcLabel Name { get; set; }
        public IIfcMeasureWithUnit ConversionFactor { get; set; }
    }

    public class IfcConversionBasedUnitWithOffset : IfcConversionBasedUnit
    {
        public IfcReal ConversionOffset { get; set; }
    }

    public class IfcContextDependentUnit : IfcNamedUnit, IIfcContextDependentUnit
    {
        public IfcLabel Name { get; set; }
    }

    public class IfcMeasureWithUnit : PersistEntity, IIfcMeasureWithUnit
    {
        public IIfcValue ValueComponent { get; set; }
        public IIfcUnit UnitComponent { get; set; }
    }

    public class IfcUnitAssignment : PersistEntity, IIfcUnitAssignment
    {
        public List<IIfcUnit> Units { get; } = new List<IIfcUnit>();
    }
}

namespace Xbim.Ifc4.UtilityResource
{
    using Xbim.Ifc4.Interfaces;

    public class IfcOwnerHistory : PersistEntity, IIfcOwnerHistory
    {
    }
}

namespace Xbim.Ifc4.PropertyResource
{
    using Xbim.Ifc4.Interfaces;

    public class IfcPropertySingleValue : PersistEntity, IIfcPropertySingleValue
    {
        public IfcIdentifier Name { get; set; }
        public IIfcValue NominalValue { get; set; }
        public IIfcUnit Unit { get; set; }
    }

    public class IfcPropertyReferenceValue : PersistEntity, IIfcPropertyReferenceValue
    {
        public IfcIdentifier Name { get; set; }
        public IIfcObjectReferenceSelect PropertyReference { get; set; }
    }
}

namespace Xbim.Ifc4.GeometryResource
{
    using Xbim.Ifc4.Interfaces;

    public class IfcCartesianPoint : PersistEntity, IIfcCartesianPoint
    {
        public List<IfcLengthMeasure> Coordinates { get; } = new List<IfcLengthMeasure>();
    }

    public class IfcDirection : PersistEntity, IIfcDirection
    {
        public List<IfcReal> DirectionRatios { get; } = new List<IfcReal>();
    }

    public class IfcAxis2Placement3D : PersistEntity, IIfcAxis2Placement3D
    {
        public IIfcCartesianPoint Location { get; set; }
        public IIfcDirection Axis { get; set; }
        public IIfcDirection RefDirection { get; set; }
    }
}

namespace Xbim.Ifc4.GeometricConstraintResource
{
    using Xbim.Ifc4.Interfaces;

    public class IfcLocalPlacement : PersistEntity, IIfcLocalPlacement
    {
        public IIfcObjectPlacement PlacementRelTo { get; set; }
        public IIfcAxis2Placement RelativePlacement { get; set; }
    }
}

namespace Xbim.Ifc4.Kernel
{
    using Xbim.Ifc4.Interfaces;

    public abstract class IfcRoot : PersistEntity, IIfcRoot
    {
        private IfcGloballyUniqueId globalId = Guid.NewGuid();

        public IfcGloballyUniqueId GlobalId
        {
            get => globalId;
            set { Changing(); globalId = value; }
        }
        public IIfcOwnerHistory OwnerHistory { get; set; }
        public IfcLabel? Name { get; set; }
    }

    public class IfcProject : IfcRoot, IIfcObjectDefinition
    {
        public IIfcUnitAssignment UnitsInContext { get; set; }
    }

    public class IfcPropertySet : IfcRoot, IIfcPropertySet
    {
        public List<IIfcProperty> HasProperties { get; } = new List<IIfcProperty>();
    }

    public class IfcRelDefinesByProperties : IfcRoot, IIfcRelDefinesByProperties
    {
        public List<IIfcObjectDefinition> RelatedObjects { get; } = new List<IIfcObjectDefinition>();
        public IIfcPropertySetDefinitionSelect RelatingPropertyDefinition { get; set; }
    }

    public class IfcRelDefinesByType : IfcRoot, IIfcRelDefinesByType
    {
        public List<IIfcObjectDefinition> RelatedObjects { get; } = new List<IIfcObjectDefinition>();
        public IIfcTypeObject RelatingType { get; set; }
    }

    public class IfcRelAggregates : IfcRoot
    {
        public IIfcObjectDefinition RelatingObject { get; set; }
        public List<IIfcObjectDefinition> RelatedObjects { get; } = new List<IIfcObjectDefinition>();
    }
}

namespace Xbim.Ifc4.ProductExtension
{
    using Xbim.Ifc4.Interfaces;
    using Xbim.Ifc4.Kernel;

    public abstract class IfcProduct : IfcRoot, IIfcProduct
    {
        public IIfcObjectPlacement ObjectPlacement { get; set; }
    }

    public class IfcSite : IfcProduct, IIfcSpatialElement { }

    public class IfcBuilding : IfcProduct, IIfcSpatialElement { }

    public class IfcBuildingStorey : IfcProduct, IIfcSpatialElement
    {
        public IfcLengthMeasure? Elevation { get; set; }
    }

    /// <summary>A model element of any kind, with its id in Tag.</summary>
    public class IfcBuildingElementProxy : IfcProduct, IIfcElement
    {
        /// <summary>
        /// Tag is declared on this class, which derives straight from IfcProduct here. In the
        /// toolkit, as in the IFC4 schema, it derives through IfcBuildingElement and IfcElement,
        /// and its type class derives through IfcTypeProduct and IfcTypeObject rather than straight
        /// from IfcRoot.
        /// </summary>
        public IfcIdentifier? Tag { get; set; }
    }

    /// <summary>The type of model elements.</summary>
    public class IfcBuildingElementProxyType : IfcRoot, IIfcTypeObject
    {
        public List<IIfcPropertySetDefinitionSelect> HasPropertySets { get; } = new List<IIfcPropertySetDefinitionSelect>();
    }

    public class IfcRelContainedInSpatialStructure : IfcRoot
    {
        public List<IIfcProduct> RelatedElements { get; } = new List<IIfcProduct>();
        public IIfcSpatialElement RelatingStructure { get; set; }
    }
}
