/*
 * Turns the active Revit model's display units into IFC unit entities inside an xbim model, so
 * that exported quantities can say which unit they use. Each Get*Unit method maps one quantity's
 * Revit DisplayUnitType to an IFC unit. Metric choices become an SI unit with a prefix. Imperial
 * and angular choices become a conversion-based unit whose factor is measured in an SI base unit.
 * All of these methods share one cache keyed by DisplayUnitType, so each display type produces its
 * entities once per UnitsCache instance. Types a method does not handle return null, and nothing
 * is added to the model for them.
 */
using Autodesk.Revit.DB;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Flex.Desktop.Addin.Exporter
{
    class UnitsCache
    {
        Document _document;
        Units _units;
        IModel _model;
        IIfcUnitAssignment _assignment;
        Create _create;

        public UnitsCache(Document document, IModel model)
        {
            _document = document;
            // The document's unit settings are read once here, and DecimalSymbol and
            // GetDefaultUnit read from this field afterwards.
            _units = document.GetUnits();
            _model = model;
            _create = new Create(model);
            // This is the model's first IIfcUnitAssignment, or null when the model has none.
            _assignment = _model.Instances.OfType<IIfcUnitAssignment>().FirstOrDefault();
        }

        /// <summary>
        /// Cached decimal separator of active model
        /// </summary>
        public DecimalSymbol DecimalSymbol => _units.DecimalSymbol;


        /// <summary>
        /// Dictionary of created units by Revit display type
        /// </summary>
        private Dictionary<DisplayUnitType, IIfcUnit> _cache = new Dictionary<DisplayUnitType, IIfcUnit>();

        /// <summary>
        /// Returns default unit of given type for active Revit model
        /// </summary>
        public DisplayUnitType GetDefaultUnit(UnitType unitType)
        {
            // Results are memoised per UnitType, so every later call returns the display unit
            // found by the first lookup.
            if (_defaultCache.TryGetValue(unitType, out DisplayUnitType unit))
                return unit;

            unit = _units.GetFormatOptions(unitType).DisplayUnits;
            _defaultCache.Add(unitType, unit);
            return unit;
        }

        Dictionary<UnitType, DisplayUnitType> _defaultCache = new Dictionary<UnitType, DisplayUnitType>();


        List<UnitType> _unitTypes = Enum.GetValues(typeof(UnitType)).Cast<UnitType>().ToList();

        /// <summary>
        /// Creates or gets existing value based on display unit type
        /// </summary>
        public IIfcUnit GetLengthUnit(DisplayUnitType displayType)
        {
            // These defaults describe a plain metre; the switch below only overrides the prefix,
            // or the conversion name and flag.
            IfcUnitEnum lenUnitType = IfcUnitEnum.LENGTHUNIT;
            IfcSIPrefix? lenPrefix = null;
            IfcSIUnitName lenUnitName = IfcSIUnitName.METRE;
            bool needsConversion = false;
            string lenConvName = null;

            // The cache check comes before the switch, so a repeated display type returns the
            // first entity it created and does not add another to the model.
            if (_cache.TryGetValue(displayType, out IIfcUnit cachedUnit))
                return cachedUnit;

            switch (displayType)
            {
                // Centimetres and millimetres jump to the metre branch with a prefix set, which
                // gives an SI metre carrying CENTI or MILLI.
                case DisplayUnitType.DUT_CENTIMETERS: lenPrefix = IfcSIPrefix.CENTI; goto case DisplayUnitType.DUT_METERS;
                case DisplayUnitType.DUT_MILLIMETERS: lenPrefix = IfcSIPrefix.MILLI; goto case DisplayUnitType.DUT_METERS;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES: 
                    // Foot display types keep a plain metre as the base unit but set the flag, so
                    // the branch below wraps that metre in a conversion-based unit named FOOT.
                    lenConvName = "FOOT"; needsConversion = true; goto case DisplayUnitType.DUT_METERS;
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                case DisplayUnitType.DUT_DECIMAL_INCHES: 
                    lenConvName = "INCH"; needsConversion = true; goto case DisplayUnitType.DUT_METERS;
                case DisplayUnitType.DUT_METERS:
                // Metres-and-centimetres is stored as a plain unprefixed metre.
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    var lengthSiUnit = _create.SIUnit(u => {
                        u.UnitType = lenUnitType;
                        u.Prefix = lenPrefix;
                        u.Name = lenUnitName;
                    });

                    // Metric cases stop here and cache the SI unit itself; only the imperial cases
                    // go on to build a conversion factor.
                    if (!needsConversion)
                    {
                        _cache.Add(displayType, lengthSiUnit);
                        return lengthSiUnit;
                    }

                    // Revit's internal length unit is the foot. For decimal feet, scFactor is 1
                    // and the metre value is 0.3048, so the ratio is 0.3048. For inches, scFactor
                    // is 12, which gives 0.3048 / 12 = 0.0254 metres per inch.
                    double scFactor = UnitUtils.ConvertFromInternalUnits(1, displayType);
                    double lengthSIScaleFactor = UnitUtils.ConvertFromInternalUnits(1, DisplayUnitType.DUT_METERS) / scFactor;
                    // The exponents are length to the first power with every other exponent zero,
                    // which marks the unit as a length.
                    var lenDims = this.CreateExponents(1, 0, 0, 0, 0, 0, 0);

                    var lenType = _create.ConversionBasedUnit(u => {
                        u.Dimensions = lenDims;
                        u.UnitType = lenUnitType;
                        u.Name = lenConvName;
                        u.ConversionFactor = _create.MeasureWithUnit(m => {
                            m.UnitComponent = lengthSiUnit;
                            m.ValueComponent = new IfcRatioMeasure(lengthSIScaleFactor);
                        });
                    });

                    _cache.Add(displayType, lenType);
                    return lenType;
                // Unsupported display types return null without being cached, so every call with
                // them runs the switch again.
                default:
                    return null;

            }
        }

        /// <summary>
        /// Helper method to create dimensional exponents
        /// </summary>
        public IIfcDimensionalExponents CreateExponents(int length, int mass, int time, int elec, int temp, int substs, int lumin)
        {
            // The seven arguments map to the seven SI base dimensions in the order length, mass,
            // time, electric current, temperature, amount of substance and luminous intensity.
            return _create.DimensionalExponents(d => {


                d.LengthExponent = length;
                d.MassExponent = mass;
                d.TimeExponent = time;
                d.ElectricCurrentExponent = elec;
                d.ThermodynamicTemperatureExponent = temp;
                d.AmountOfSubstanceExponent = substs;
                d.LuminousIntensityExponent = lumin;
            });
        }

        /// <summary>
        /// Creates or gets existing value based on display unit type
        /// </summary>
        public IIfcUnit GetAreaUnit(DisplayUnitType displayType)
        {
            IfcUnitEnum unitType = IfcUnitEnum.AREAUNIT;
            IfcSIPrefix? prefix = null;
            IfcSIUnitName name = IfcSIUnitName.SQUARE_METRE;
            bool needsConversion = false;
            string convName = null;

            // This lookup uses the same dictionary as the other Get*Unit methods, which works
            // because each handled DisplayUnitType belongs to only one quantity.
            if (_cache.TryGetValue(displayType, out IIfcUnit cachedUnit))
                return cachedUnit;

            switch (displayType)
            {
                // The prefix applies to the square metre, so CENTI here means square centimetres.
                case DisplayUnitType.DUT_SQUARE_CENTIMETERS: prefix = IfcSIPrefix.CENTI; goto case DisplayUnitType.DUT_SQUARE_METERS;
                case DisplayUnitType.DUT_SQUARE_MILLIMETERS: prefix = IfcSIPrefix.MILLI; goto case DisplayUnitType.DUT_SQUARE_METERS;
                case DisplayUnitType.DUT_SQUARE_FEET: 
                    convName = "SQUARE FOOT"; needsConversion = true; goto case DisplayUnitType.DUT_SQUARE_METERS;
                case DisplayUnitType.DUT_SQUARE_INCHES: 
                    convName = "SQUARE INCH"; needsConversion = true; goto case DisplayUnitType.DUT_SQUARE_METERS;
                case DisplayUnitType.DUT_SQUARE_METERS:
                    var areaSiUnit = _create.SIUnit(u => {
                        u.UnitType = unitType;
                        u.Prefix = prefix;
                        u.Name = name;
                    });
                    if (!needsConversion)
                    {
                        _cache.Add(displayType, areaSiUnit);
                        return areaSiUnit;
                    }
                            
                    // Revit keeps area in square feet internally. For square feet, scFactor is 1
                    // and one square foot is about 0.0929 square metres, which becomes the ratio.
                    // For square inches, scFactor is 144, so the ratio is about 0.000645.
                    double scFactor = UnitUtils.ConvertFromInternalUnits(1, displayType);
                    double siScaleFactor = UnitUtils.ConvertFromInternalUnits(1, DisplayUnitType.DUT_SQUARE_METERS) / scFactor;

                    // An exponent of 2 on length marks the unit as an area.
                    var areaDims = this.CreateExponents(2, 0, 0, 0, 0, 0, 0);
                    var areaConvFactor = _create.MeasureWithUnit(m => {
                        m.UnitComponent = areaSiUnit;
                        m.ValueComponent = new IfcRatioMeasure(siScaleFactor);
                    });

                    var areaType = _create.ConversionBasedUnit(u => {
                        u.Dimensions = areaDims;
                        u.UnitType = unitType;
                        u.ConversionFactor = areaConvFactor;
                        u.Name = convName;

                    });

                    _cache.Add(displayType, areaType);
                    return areaType;
                default:
                    return null;

            }
        }

        /// <summary>
        /// Creates or gets existing value based on display unit type
        /// </summary>
        public IIfcUnit GetVolumeUnit(DisplayUnitType displayType)
        {
            IfcUnitEnum unitType = IfcUnitEnum.VOLUMEUNIT;
            IfcSIPrefix? prefix = null;
            IfcSIUnitName name = IfcSIUnitName.CUBIC_METRE;
            bool needsConversion = false;
            string convName = null;

            if (_cache.TryGetValue(displayType, out IIfcUnit cachedUnit))
                return cachedUnit;

            switch (displayType)
            {
                // A DECI prefix on cubic metre means a cubic decimetre, and (0.1 m)^3 = 0.001 m^3,
                // which is one litre.
                case DisplayUnitType.DUT_LITERS: prefix = IfcSIPrefix.DECI;  goto case DisplayUnitType.DUT_CUBIC_METERS;
                case DisplayUnitType.DUT_CUBIC_CENTIMETERS: prefix = IfcSIPrefix.CENTI; goto case DisplayUnitType.DUT_CUBIC_METERS;
                case DisplayUnitType.DUT_CUBIC_MILLIMETERS: prefix = IfcSIPrefix.MILLI; goto case DisplayUnitType.DUT_CUBIC_METERS;
                case DisplayUnitType.DUT_CUBIC_FEET: 
                    convName = "CUBIC FOOT"; needsConversion = true; goto case DisplayUnitType.DUT_CUBIC_METERS;
                case DisplayUnitType.DUT_CUBIC_INCHES:
                    convName = "CUBIC INCH"; needsConversion = true; goto case DisplayUnitType.DUT_CUBIC_METERS;
                case DisplayUnitType.DUT_CUBIC_METERS:
                    var siUnit = _create.SIUnit(u => {
                        u.Name = name;
                        u.UnitType = unitType;
                        u.Prefix = prefix;
                    });

                    if (!needsConversion)
                    {
                        _cache.Add(displayType, siUnit);
                        return siUnit;
                    }

                    // The internal volume unit is the cubic foot, so the ratio for cubic feet is
                    // about 0.0283 cubic metres. For cubic inches, scFactor is 1728, which gives
                    // about 0.0000164.
                    double scFactor = UnitUtils.ConvertFromInternalUnits(1, displayType);
                    double volumeSIScaleFactor = UnitUtils.ConvertFromInternalUnits(1, DisplayUnitType.DUT_CUBIC_METERS) / scFactor;

                    // An exponent of 3 on length marks the unit as a volume.
                    var volumeDims = this.CreateExponents(3, 0, 0, 0, 0, 0, 0);
                    var convFactor = _create.MeasureWithUnit(m => {
                        m.ValueComponent = new IfcRatioMeasure(volumeSIScaleFactor);
                        m.UnitComponent = siUnit;
                    });


                    var volumeType = _create.ConversionBasedUnit(u => {
                        u.Dimensions = volumeDims;
                        u.UnitType = unitType;
                        u.Name = convName;
                        u.ConversionFactor = convFactor;
                    });

                    _cache.Add(displayType, volumeType);
                    return volumeType;
                default:
                    return null;

            }
        }

        /// <summary>
        /// Creates or gets existing value based on display unit type
        /// </summary>
        public IIfcUnit GetAngleUnit(DisplayUnitType displayType)
        {
            IfcUnitEnum unitType = IfcUnitEnum.PLANEANGLEUNIT;
            IfcSIUnitName unitName = IfcSIUnitName.RADIAN;
            bool needsConversion = false;
            string convName = null;

            if (_cache.TryGetValue(displayType, out IIfcUnit cachedUnit))
                return cachedUnit;

            // An existing radian SI unit in the model is reused as the base. This lookup runs
            // before the switch, so a radian may exist in the model even when the method returns
            // null.
            var entity = _model.Instances.FirstOrDefault<IIfcSIUnit>(u => u.Name == unitName && u.UnitType == unitType);
            // radian not found, create it
            if (entity == null)
                entity = _create.SIUnit(u => {
                    u.UnitType = unitType;
                    u.Name = unitName;
                });

            // Degree and grad cases break out of the switch to build a conversion unit below,
            // while radians return the SI unit directly.
            switch (displayType)
            {
                case DisplayUnitType.DUT_DECIMAL_DEGREES:
                case DisplayUnitType.DUT_DEGREES_AND_MINUTES: convName = "DEGREE"; needsConversion = true; break;
                case DisplayUnitType.DUT_GRADS: convName = "GRAD"; needsConversion = true; break;
                case DisplayUnitType.DUT_RADIANS: 
                    _cache.Add(displayType, entity);
                    return entity;
                default:
                    return null;
            }

            // Plane angle is dimensionless, so all seven exponents are zero.
            var dims = this.CreateExponents(0, 0, 0, 0, 0, 0, 0);

            // One decimal degree converts to pi/180, about 0.01745 radians. One grad converts to
            // pi/200, about 0.01571 radians.
            double angleScaleFactor = UnitUtils.Convert(1.0, displayType, DisplayUnitType.DUT_RADIANS);
            var convFactor = _create.MeasureWithUnit(m => {
                m.UnitComponent = entity;
                m.ValueComponent = new IfcRatioMeasure(angleScaleFactor);
            });

            var unit = _create.ConversionBasedUnit(u => {
                u.UnitType = unitType;
                u.Dimensions = dims;
                u.Name = convName;
                u.ConversionFactor = convFactor;
            });

            _cache.Add(displayType, unit);
            return unit;

        }

        /// <summary>
        /// Creates or gets existing value based on display unit type
        /// </summary>
        public IIfcUnit GetTemperatureUnit(DisplayUnitType displayUnit)
        {
            if (_cache.TryGetValue(displayUnit, out IIfcUnit cachedUnit))
                return cachedUnit;

            // Celsius and kelvin are named SI units here, so only Fahrenheit needs extra
            // construction.
            IIfcUnit unit;
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_CELSIUS:
                    unit = _create.SIUnit(u => {
                        u.UnitType = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT;
                        u.Name = IfcSIUnitName.DEGREE_CELSIUS;
                    });
                    break;
                case DisplayUnitType.DUT_KELVIN:
                    unit = _create.SIUnit(u => {
                        u.UnitType = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT;
                        u.Name = IfcSIUnitName.KELVIN;
                    });
                    break;
                case DisplayUnitType.DUT_FAHRENHEIT:
                    // GetFahrenheit does no caching of its own; the Add below caches its result
                    // under DUT_FAHRENHEIT.
                    unit = GetFahrenheit();
                    break;
                default:
                    return null;

            }

            _cache.Add(displayUnit, unit);
            return unit;
        }

        IIfcUnit GetFahrenheit()
        {
            // IfcConversionBasedUnitWithOffset belongs to IFC4, so an IFC2x3 model gets a
            // context-dependent unit that carries only a name and temperature dimensions, with no
            // numeric conversion.
            if (_model.SchemaVersion == XbimSchemaVersion.Ifc2X3)
                return _create.ContextDependentUnit(u => {
                    u.Dimensions = this.CreateExponents(0, 0, 0, 0, 1, 0, 0);
                    u.UnitType = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT;
                    u.Name = "Fahrenheit";
                });

            // The offset is added before the factor is applied. For example, 32 °F becomes (32 +
            // 459.67) × 5/9 = 273.15 K.
            return _model.Instances.New<IfcConversionBasedUnitWithOffset>(u => {
                u.ConversionOffset = new IfcReal(-459.67);
                ((IIfcNamedUnit)u).Dimensions = this.CreateExponents(0, 0, 0, 0, 1, 0, 0);
                u.UnitType = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT; 
                u.Name = "Fahrenheit";
                ((IIfcConversionBasedUnit)u).ConversionFactor = _create.MeasureWithUnit(m => {
                    // Each Fahrenheit degree is 5/9 of a kelvin, measured against a kelvin SI unit
                    // created for this conversion.
                    m.ValueComponent = new IfcThermodynamicTemperatureMeasure(5.0 / 9.0);
                    m.UnitComponent = _create.SIUnit(k => {
                        k.UnitType = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT;
                        k.Name = IfcSIUnitName.KELVIN;
                    });
                });
            });
        }


        /// <summary>
        /// Creates or gets existing value based on display unit type
        /// </summary>
        public IIfcUnit GetPressureUnit(DisplayUnitType displayUnit)
        {
            if (_cache.TryGetValue(displayUnit, out IIfcUnit cachedUnit))
                return cachedUnit;

            // The prefix stays null for plain pascals, and the two cases above set it before
            // jumping to the pascal branch.
            IfcSIPrefix? prefix = null;
            switch (displayUnit)
            {
                
                // MEGA and KILO scale the pascal, so MPa and kPa are exported as prefixed SI units
                // rather than conversion-based ones.
                case DisplayUnitType.DUT_MEGAPASCALS: prefix = IfcSIPrefix.MEGA; goto case DisplayUnitType.DUT_PASCALS;
                case DisplayUnitType.DUT_KILOPASCALS: prefix = IfcSIPrefix.KILO; goto case DisplayUnitType.DUT_PASCALS;
                case DisplayUnitType.DUT_PASCALS:
                    var unit = _create.SIUnit(u => {
                        u.UnitType = IfcUnitEnum.PRESSUREUNIT;
                        u.Name = IfcSIUnitName.PASCAL;
                        u.Prefix = prefix;
                    });

                    _cache.Add(displayUnit, unit);
                    return unit;
                // Any other pressure display type returns null and is not cached.
                default:
                    return null;

            }
        }
    }
}
