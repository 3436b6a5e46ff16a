// Stand-in for the civil tools' linear geometry (Bentley.CifNET.LinearGeometry): an alignment as a
// dense plan polyline built from lines, arcs and clothoid spirals, and a profile of change points.
// Units: 1 per metre. Offsets are positive to the right of the direction of travel.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.GeometryNET;

namespace Bentley.CifNET.LinearGeometry
{
    public enum Hand { Left, Right }

    /// <summary>A point on a linear element: where it is, its distance along and the right-hand normal there.</summary>
    public class LinearPoint
    {
        public DPoint3d Coordinates { get; internal set; }
        public DVector3d NormalVector { get; internal set; }
        public double DistanceAlong { get; internal set; }
    }

    /// <summary>One construction part: 'l' line, 'a' arc (R1), 's' spiral (R1 to R2; radius 0 = straight).</summary>
    internal class AlignmentPart
    {
        internal char Kind;
        internal double Length, R1, R2;
        internal Hand Hand;
        // Filled when the parts are laid out: plan position and heading (radians) at both ends.
        internal DPoint3d StartPoint, EndPoint;
        internal double StartHeading, EndHeading;
    }

    /// <summary>
    /// A plan polyline (Z = 0) with cumulative distances. An element built from parts (KsjJM)
    /// also keeps them (Start, Direction, Parts); cut or offset copies keep points only.
    /// </summary>
    public class LinearElement
    {
        internal readonly List<DPoint3d> Points;
        internal readonly double[] Dist;
        internal DPoint3d Start;
        internal double Direction;              // start heading, radians counter-clockwise from X
        internal List<AlignmentPart> Parts;     // null for a points-only element

        internal LinearElement(List<DPoint3d> points, double direction)
        {
            Points = points.Select(p => new DPoint3d(p.X, p.Y, 0)).ToList();
            Start = Points[0];
            Direction = direction;
            Dist = new double[Points.Count];
            for (int i = 1; i < Points.Count; i++) Dist[i] = Dist[i - 1] + Points[i].DistanceXY(Points[i - 1]);
        }

        /// <summary>Lays the parts out from start and heading into a polyline with a vertex at least every metre.</summary>
        internal static LinearElement FromParts(DPoint3d start, double direction, List<AlignmentPart> parts)
        {
            var pts = new List<DPoint3d> { new DPoint3d(start.X, start.Y, 0) };
            double x = start.X, y = start.Y, h = direction;
            foreach (var part in parts)
            {
                part.StartPoint = new DPoint3d(x, y, 0); part.StartHeading = h;
                double k1 = Curvature(part.Kind == 'l' ? 0 : part.R1), k2 = Curvature(part.Kind == 's' ? part.R2 : part.Kind == 'a' ? part.R1 : 0);
                double sign = part.Hand == Hand.Left ? 1 : -1, L = Math.Max(0, part.Length);
                int n = part.Kind == 'l' ? 1 : Math.Max(1, (int)Math.Ceiling(L));
                double step = L / n;
                for (int i = 0; i < n && L > 0; i++)
                {
                    // The chord of each step follows the heading at its middle (exact for arcs).
                    double mid = (i + 0.5) * step;
                    double hm = HeadingAt(h, sign, k1, k2, L, mid);
                    x += step * Math.Cos(hm); y += step * Math.Sin(hm);
                    pts.Add(new DPoint3d(x, y, 0));
                }
                h = HeadingAt(h, sign, k1, k2, L, L);
                part.EndPoint = new DPoint3d(x, y, 0); part.EndHeading = h;
            }
            return new LinearElement(pts, direction) { Start = new DPoint3d(start.X, start.Y, 0), Parts = parts };
        }

        static double Curvature(double radius) => radius == 0 ? 0 : 1 / Math.Abs(radius);

        /// <summary>Heading at s along a part whose curvature goes linearly from k1 to k2 over L.</summary>
        static double HeadingAt(double h0, double sign, double k1, double k2, double L, double s)
            => L <= 0 ? h0 : h0 + sign * (k1 * s + (k2 - k1) * s * s / (2 * L));

        internal double Length => Dist[Dist.Length - 1];

        public LinearPoint StartPoint => GetPointAtDistanceOffset(0, 0);
        public LinearPoint EndPoint => GetPointAtDistanceOffset(Length, 0);

        /// <summary>Index of the segment (i, i+1) holding distance d (clamped to the first/last segment).</summary>
        int SegmentAt(double d)
        {
            if (Points.Count < 2) return -1;
            int i = Array.BinarySearch(Dist, d);
            if (i < 0) i = ~i - 1;
            return Math.Max(0, Math.Min(Points.Count - 2, i));
        }

        /// <summary>Unit tangent of segment i (the start heading for a single point, i = -1).</summary>
        DVector3d Tangent(int i)
        {
            if (i < 0) return new DVector3d(Math.Cos(Direction), Math.Sin(Direction), 0);
            (Points[i + 1] - Points[i]).TryNormalize(out var t);
            return t;
        }

        static DVector3d RightNormal(DVector3d t) => new DVector3d(t.Y, -t.X, 0);

        /// <summary>The point at distance along (extended along the end tangents outside the element) and offset to the right.</summary>
        public LinearPoint GetPointAtDistanceOffset(double distanceAlong, double offset)
        {
            int i = SegmentAt(distanceAlong);
            var t = Tangent(i);
            var n = RightNormal(t);
            var basePt = i < 0 ? Points[0] : Points[i];
            double along = distanceAlong - (i < 0 ? 0 : Dist[i]);
            var p = DPoint3d.Add(DPoint3d.Add(basePt, t, along), n, offset);
            return new LinearPoint { Coordinates = p, NormalVector = n, DistanceAlong = distanceAlong };
        }

        /// <summary>The foot of the perpendicular from point (plan) on the element: the nearest one, the end segments extended.</summary>
        public LinearPoint ProjectPointOnPerpendicular(DPoint3d point)
        {
            double best = double.MaxValue, bestD = 0;
            for (int i = 0; i < Points.Count - 1; i++)
            {
                double len = Dist[i + 1] - Dist[i];
                var t = Tangent(i);
                double u = (point.X - Points[i].X) * t.X + (point.Y - Points[i].Y) * t.Y;
                if (i > 0) u = Math.Max(0, u);
                if (i < Points.Count - 2) u = Math.Min(len, u);
                var foot = DPoint3d.Add(Points[i], t, u);
                double dd = foot.DistanceXY(point);
                if (dd < best - 1e-12) { best = dd; bestD = Dist[i] + u; }
            }
            return GetPointAtDistanceOffset(bestD, 0);
        }

        /// <summary>The part between two distances (clamped to the element); null when nothing of it is left.</summary>
        public LinearElement GetPartialByDistances(double startDistance, double endDistance)
        {
            double a = Math.Max(0, Math.Min(startDistance, endDistance)), b = Math.Min(Length, Math.Max(startDistance, endDistance));
            if (b - a < 1e-9) return null;
            var pts = new List<DPoint3d> { GetPointAtDistanceOffset(a, 0).Coordinates };
            for (int i = 0; i < Points.Count; i++)
                if (Dist[i] > a + 1e-9 && Dist[i] < b - 1e-9) pts.Add(Points[i]);
            pts.Add(GetPointAtDistanceOffset(b, 0).Coordinates);
            return new LinearElement(pts, Direction);
        }

        /// <summary>A copy moved sideways by offset (positive to the right), vertex by vertex.</summary>
        public LinearElement GetOffsetElement(double offset)
        {
            var pts = new List<DPoint3d>();
            for (int i = 0; i < Points.Count; i++)
            {
                // Vertex normal: the mean of the normals of the segments that meet there.
                var n1 = RightNormal(Tangent(Math.Max(0, Math.Min(Points.Count - 2, i - 1))));
                var n2 = RightNormal(Tangent(Math.Max(0, Math.Min(Points.Count - 2, i))));
                (n1 + n2).TryNormalize(out var n);
                pts.Add(DPoint3d.Add(Points[i], n, offset));
            }
            return new LinearElement(pts, Direction);
        }
    }

    /// <summary>A vertical profile: change points (X distance along, Y elevation, Z vertical curve radius).</summary>
    public class ProfileElement
    {
        internal readonly List<DPoint3d> ChangePoints;

        internal ProfileElement(IEnumerable<DPoint3d> changePoints) { ChangePoints = changePoints.OrderBy(p => p.X).ToList(); }

        /// <summary>Elevation by straight grades between change points; the end grades go on beyond the ends.</summary>
        internal double ElevationAt(double distance)
        {
            var c = ChangePoints;
            if (c.Count == 1) return c[0].Y;
            int i = 0;
            while (i < c.Count - 2 && distance > c[i + 1].X) i++;
            double len = c[i + 1].X - c[i].X;
            return len <= 0 ? c[i].Y : c[i].Y + (c[i + 1].Y - c[i].Y) * (distance - c[i].X) / len;
        }
    }
}

namespace Bentley.CifNET.Geometry
{
    /// <summary>A civil mesh: the polyface it was made from.</summary>
    public class MeshElement
    {
        internal PolyfaceHeader Header;
        public MeshElement(PolyfaceHeader header) { Header = header; }
    }
}

// Namespaces the add-in imports without taking anything from them.
namespace Bentley.CifNET.Formatting { /// <summary>Placeholder.</summary>
    public static class FormattingPlaceholder { } }
namespace Bentley.CifNET.GeometryModel.Geometry { /// <summary>Placeholder.</summary>
    public static class GeometryPlaceholder { } }
namespace Bentley.CifNET.GeometryModel.LinearGeometry { /// <summary>Placeholder.</summary>
    public static class LinearGeometryPlaceholder { } }
namespace Bentley.CifNET.GeometryModel.Tool { /// <summary>Placeholder.</summary>
    public static class ToolPlaceholder { } }
namespace Bentley.CifNET.Model { /// <summary>Placeholder.</summary>
    public static class ModelPlaceholder { } }
namespace Bentley.CifNET.UI.Tools { /// <summary>Placeholder.</summary>
    public static class UIToolsPlaceholder { } }
