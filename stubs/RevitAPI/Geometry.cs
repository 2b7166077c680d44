// Stand-in of the CAD host's API (Autodesk.Revit.DB geometry): a plain replacement written from
// the add-in's calls, so that its code builds and runs outside the host. See README.md.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or vector in the host's internal units (feet).</summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        /// <summary>
        /// An index other than 0 or 1 gives Z in this stub, while the host's XYZ throws for an
        /// index outside 0 to 2.
        /// </summary>
        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { var l = GetLength(); return l == 0 ? this : this / l; }
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public XYZ Multiply(double f) => this * f;
        public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;

        public double AngleTo(XYZ o)
        {
            var c = DotProduct(o) / (GetLength() * o.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
        public static XYZ operator /(XYZ a, double f) => new XYZ(a.X / f, a.Y / f, a.Z / f);

        public override string ToString() => FormattableString.Invariant($"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})");
    }

    /// <summary>A 2D point in UV space.</summary>
    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
        public UV Subtract(UV o) => this - o;
        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
        public static UV operator *(UV a, double f) => new UV(a.U * f, a.V * f);
        public static UV operator /(UV a, double f) => new UV(a.U / f, a.V / f);
    }

    /// <summary>A 2D rectangle.</summary>
    public class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV)
        {
            Min = new UV(minU, minV);
            Max = new UV(maxU, maxV);
        }

        public UV Min { get; }
        public UV Max { get; }
    }

    /// <summary>An affine transform: basis vectors and origin.</summary>
    public class Transform
    {
        public Transform(Transform source)
        {
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
            Origin = source.Origin;
        }

        private Transform() { }

        public static Transform Identity => new Transform { BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ, Origin = XYZ.Zero };
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        public bool IsIdentity =>
            BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) &&
            BasisZ.IsAlmostEqualTo(XYZ.BasisZ) && Origin.IsAlmostEqualTo(XYZ.Zero);

        public double Determinant =>
            BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        public bool HasReflection => Determinant < 0;
        public bool IsConformal =>
            Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9 &&
            Math.Abs(BasisX.DotProduct(BasisZ)) < 1e-9 &&
            Math.Abs(BasisX.GetLength() - BasisY.GetLength()) < 1e-9 && Math.Abs(BasisY.GetLength() - BasisZ.GetLength()) < 1e-9;

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public static Transform CreateTranslation(XYZ vector)
        {
            var t = Identity;
            t.Origin = vector;
            return t;
        }

        /// <summary>Rotation by angle (radians) about an axis through a point.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var a = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            XYZ Rotate(XYZ v) => v * c + a.CrossProduct(v) * s + a * (a.DotProduct(v) * (1 - c));
            var t = new Transform { BasisX = Rotate(XYZ.BasisX), BasisY = Rotate(XYZ.BasisY), BasisZ = Rotate(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }
    }

    /// <summary>A box in its own coordinate system.</summary>
    public class BoundingBoxXYZ
    {
        public Transform Transform { get; set; } = Transform.Identity;
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    /// <summary>Eye, up and forward directions of a 3D view.</summary>
    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            EyePosition = eyePosition;
            UpDirection = upDirection;
            ForwardDirection = forwardDirection;
        }

        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    /// <summary>An axis-aligned box given by two corners.</summary>
    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }
    }
}
