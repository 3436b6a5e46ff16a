// Stand-in for the host's geometry library (Bentley.GeometryNET): points, vectors, matrices,
// ranges, angles and the polyface (mesh) point holder. Units: 1 per metre.
using System;
using System.Collections.Generic;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y) { X = x; Y = y; Z = 0; }
        public DPoint3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static DPoint3d Zero => new DPoint3d(0, 0, 0);
        public static DPoint3d FromXYZ(double x, double y, double z) => new DPoint3d(x, y, z);

        public static DPoint3d Add(DPoint3d point, DVector3d vector, double scale)
            => new DPoint3d(point.X + vector.X * scale, point.Y + vector.Y * scale, point.Z + vector.Z * scale);

        public static DVector3d operator -(DPoint3d a, DPoint3d b) => new DVector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static DPoint3d operator +(DPoint3d a, DVector3d v) => new DPoint3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);

        public double DistanceXY(DPoint3d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));

        public void ScaleInPlace(double s) { X *= s; Y *= s; Z *= s; }
    }

    public struct DPoint2d
    {
        public double X, Y;
        public DPoint2d(double x, double y) { X = x; Y = y; }
        public static DPoint2d Zero => new DPoint2d(0, 0);
    }

    public struct DVector3d
    {
        public double X, Y, Z;

        public DVector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>The unit vector in result; false (and result unchanged in direction) for a zero vector.</summary>
        public bool TryNormalize(out DVector3d result)
        {
            double m = Magnitude;
            if (m == 0) { result = this; return false; }
            result = new DVector3d(X / m, Y / m, Z / m);
            return true;
        }

        /// <summary>Angle of the vector's XY projection, from the X axis, counter-clockwise.</summary>
        public Angle AngleXY => Angle.FromRadians(Math.Atan2(Y, X));

        public static DVector3d operator *(DVector3d v, double s) => new DVector3d(v.X * s, v.Y * s, v.Z * s);
        public static DVector3d operator +(DVector3d a, DVector3d b) => new DVector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static DVector3d operator -(DVector3d a) => new DVector3d(-a.X, -a.Y, -a.Z);
    }

    /// <summary>A 3x3 matrix given row by row; it acts on column vectors (p' = M p).</summary>
    public struct DMatrix3d
    {
        internal double XX, XY, XZ, YX, YY, YZ, ZX, ZY, ZZ;

        public DMatrix3d(double xx, double xy, double xz, double yx, double yy, double yz, double zx, double zy, double zz)
        {
            XX = xx; XY = xy; XZ = xz; YX = yx; YY = yy; YZ = yz; ZX = zx; ZY = zy; ZZ = zz;
        }

        public static DMatrix3d Identity => new DMatrix3d(1, 0, 0, 0, 1, 0, 0, 0, 1);

        internal DPoint3d Multiply(DPoint3d p)
            => new DPoint3d(XX * p.X + XY * p.Y + XZ * p.Z, YX * p.X + YY * p.Y + YZ * p.Z, ZX * p.X + ZY * p.Y + ZZ * p.Z);
    }

    public struct DRange3d
    {
        public DPoint3d Low, High;

        /// <summary>The empty range (Low above High) that the first extension replaces.</summary>
        public static DRange3d NullRange => new DRange3d
        {
            Low = new DPoint3d(double.MaxValue, double.MaxValue, double.MaxValue),
            High = new DPoint3d(-double.MaxValue, -double.MaxValue, -double.MaxValue)
        };

        internal void Extend(DPoint3d p)
        {
            Low = new DPoint3d(Math.Min(Low.X, p.X), Math.Min(Low.Y, p.Y), Math.Min(Low.Z, p.Z));
            High = new DPoint3d(Math.Max(High.X, p.X), Math.Max(High.Y, p.Y), Math.Max(High.Z, p.Z));
        }

        internal bool Contains(DPoint3d p)
            => p.X >= Low.X && p.X <= High.X && p.Y >= Low.Y && p.Y <= High.Y && p.Z >= Low.Z && p.Z <= High.Z;

        internal static DRange3d FromPoints(IEnumerable<DPoint3d> points)
        {
            var r = NullRange;
            foreach (var p in points) r.Extend(p);
            return r;
        }
    }

    public struct Angle
    {
        private double radians;
        public double Radians => radians;
        public static Angle PI => FromRadians(Math.PI);
        public static Angle FromRadians(double r) => new Angle { radians = r };
    }

    /// <summary>A mesh: its vertices (the stand-in keeps points only).</summary>
    public class PolyfaceHeader
    {
        public IList<DPoint3d> Point { get; set; } = new List<DPoint3d>();
    }
}

namespace Bentley.GeometryNET.Structs
{
    /// <summary>Placeholder: the namespace is imported but nothing is taken from it.</summary>
    public static class StructsPlaceholder { }
}
