// Stand-in for the host's COM interop (Bentley.Interop.MicroStationDGN): Point3d, Matrix3d and the
// application object's matrix helpers.
using System;

namespace Bentley.Interop.MicroStationDGN
{
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>A 3x3 matrix given by its rows; it acts on column vectors (p' = M p).</summary>
    public struct Matrix3d
    {
        public Point3d RowX;
        public Point3d RowY;
        public Point3d RowZ;
    }

    public interface Application
    {
        Matrix3d Matrix3dZero();
        Point3d Point3dFromXYZ(double x, double y, double z);
        /// <summary>The rotation that takes the direction of v1 onto the direction of v2.</summary>
        Matrix3d Matrix3dFromRotationBetweenVectors(ref Point3d v1, ref Point3d v2);
    }

    public class ApplicationClass : Application
    {
        public Matrix3d Matrix3dZero() => new Matrix3d();

        public Point3d Point3dFromXYZ(double x, double y, double z) => new Point3d { X = x, Y = y, Z = z };

        public Matrix3d Matrix3dFromRotationBetweenVectors(ref Point3d v1, ref Point3d v2)
        {
            double[] a = Unit(v1), b = Unit(v2);
            var r = new double[3, 3];
            double c = a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
            if (c < -1 + 1e-12)
            {
                // Opposite vectors: half turn about an axis perpendicular to a (Z when a lies in XY).
                double[] u = Unit(new Point3d { X = -a[2] * a[0], Y = -a[2] * a[1], Z = 1 - a[2] * a[2] });
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        r[i, j] = 2 * u[i] * u[j] - (i == j ? 1 : 0);
            }
            else
            {
                // Rodrigues: R = I + [k]x + [k]x^2 / (1 + c), with k = a x b.
                double[] k = { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
                double[,] K = { { 0, -k[2], k[1] }, { k[2], 0, -k[0] }, { -k[1], k[0], 0 } };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                    {
                        double k2 = 0;
                        for (int m = 0; m < 3; m++) k2 += K[i, m] * K[m, j];
                        r[i, j] = (i == j ? 1 : 0) + K[i, j] + k2 / (1 + c);
                    }
            }
            return new Matrix3d
            {
                RowX = Point3dFromXYZ(r[0, 0], r[0, 1], r[0, 2]),
                RowY = Point3dFromXYZ(r[1, 0], r[1, 1], r[1, 2]),
                RowZ = Point3dFromXYZ(r[2, 0], r[2, 1], r[2, 2]),
            };
        }

        private static double[] Unit(Point3d p)
        {
            double m = Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
            return new[] { p.X / m, p.Y / m, p.Z / m };
        }
    }
}
