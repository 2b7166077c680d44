// Stand-in of the IFC toolkit's measure and value types (Xbim.Ifc4.MeasureResource): a plain
// replacement written from the add-in's calls. See README.md.
using System;
using System.Globalization;
using Xbim.Ifc4.Interfaces;

namespace Xbim.Ifc4.MeasureResource
{
    /// <summary>A LengthMeasure value.</summary>
    public struct IfcLengthMeasure : IIfcValue
    {
        public IfcLengthMeasure(double value)
        {
            Value = value;
        }

        public object Value { get; }
        /// <summary>
        /// Only an explicit cast from double, and none back to double; the toolkit's measure types
        /// convert implicitly both ways.
        /// </summary>
        public static explicit operator IfcLengthMeasure(double value) => new IfcLengthMeasure(value);
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A RatioMeasure value.</summary>
    public struct IfcRatioMeasure : IIfcValue
    {
        public IfcRatioMeasure(double value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A Real value.</summary>
    public struct IfcReal : IIfcValue
    {
        public IfcReal(double value)
        {
            Value = value;
        }

        public object Value { get; }
        public static explicit operator IfcReal(double value) => new IfcReal(value);
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A ThermodynamicTemperatureMeasure value.</summary>
    public struct IfcThermodynamicTemperatureMeasure : IIfcValue
    {
        public IfcThermodynamicTemperatureMeasure(double value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A AreaMeasure value.</summary>
    public struct IfcAreaMeasure : IIfcValue
    {
        public IfcAreaMeasure(double value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A VolumeMeasure value.</summary>
    public struct IfcVolumeMeasure : IIfcValue
    {
        public IfcVolumeMeasure(double value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A PlaneAngleMeasure value.</summary>
    public struct IfcPlaneAngleMeasure : IIfcValue
    {
        public IfcPlaneAngleMeasure(double value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => ((double)Value).ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>A Label value.</summary>
    public struct IfcLabel : IIfcValue
    {
        public IfcLabel(string value)
        {
            Value = value;
        }

        public object Value { get; }
        public static implicit operator IfcLabel(string value) => new IfcLabel(value);
        public static implicit operator string(IfcLabel value) => (string)value.Value;
        public static bool operator ==(IfcLabel a, IfcLabel b) => (string)a.Value == (string)b.Value;
        public static bool operator !=(IfcLabel a, IfcLabel b) => !(a == b);
        public override bool Equals(object obj) => obj is IfcLabel o && this == o;
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => (string)Value;
    }

    /// <summary>A Identifier value.</summary>
    public struct IfcIdentifier : IIfcValue
    {
        public IfcIdentifier(string value)
        {
            Value = value;
        }

        public object Value { get; }
        public static implicit operator IfcIdentifier(string value) => new IfcIdentifier(value);
        public static implicit operator string(IfcIdentifier value) => (string)value.Value;
        public static bool operator ==(IfcIdentifier a, IfcIdentifier b) => (string)a.Value == (string)b.Value;
        public static bool operator !=(IfcIdentifier a, IfcIdentifier b) => !(a == b);
        public override bool Equals(object obj) => obj is IfcIdentifier o && this == o;
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => (string)Value;
    }

    /// <summary>An integer value.</summary>
    public struct IfcInteger : IIfcValue
    {
        public IfcInteger(long value)
        {
            Value = value;
        }

        public object Value { get; }
        public override string ToString() => Value.ToString();
    }
}
