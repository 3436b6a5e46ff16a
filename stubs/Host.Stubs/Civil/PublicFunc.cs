// Stand-in for the KSJ SDK's public route functions (KSJ.PublicFunc.*): the route data exchanged
// with the project database, its read-back from an alignment, and station/profile utilities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;

namespace KSJ.PublicFunc.BMData
{
    /// <summary>Route header: start point, station and elevation, name, length of the last straight.</summary>
    public class BMRoute_Data
    {
        public double StartX, StartY, StartElevation, LastLength;
        public string StartStation;
        public string RoadName;
    }

    /// <summary>A station equation: back ("pre") and ahead ("post") stations as prefix + number, e.g. DK1234.</summary>
    public class BMRoute_DlData
    {
        public string _pre_station, _post_station;
        public int _no;
    }

    /// <summary>A grade ending at _station: its length, gradient (ratio) and the vertical curve radius there.</summary>
    public class BMRoute_SlopeData
    {
        public string _station;
        public int _no;
        public double _length, _radius, _slope;
    }

    /// <summary>An intersection point (JD) with its curve: transitions, arc radius and length, direction "l"/"r".</summary>
    public class BMRoute_JDData
    {
        public string _curve_dir;
        public int _jd_no;
        public double _jd_x, _jd_y, _pre_trans_len, _circular_radius, _circular_len, _post_trans_len;
    }

    public static class ExportBMRoute_Data
    {
        /// <summary>Reads an alignment back into route data.</summary>
        public static void GetExportBMRoute_Data(LinearEntity2dInPlan alignment, IObjectSpace os, out BMRoute_Data route,
            out List<BMRoute_JDData> jd, out List<BMRoute_DlData> dl, out List<BMRoute_SlopeData> slope)
        {
            route = new BMRoute_Data();
            jd = new List<BMRoute_JDData>();
            dl = new List<BMRoute_DlData>();
            slope = new List<BMRoute_SlopeData>();
            var inv = CultureInfo.InvariantCulture;
            var st = alignment.StationingEntity;
            var g = alignment.BaseGeometry;
            var profile = alignment.LongSectionSpace.Profile.ChangePoints;

            route.RoadName = alignment.Name;
            route.StartX = g.Start.X;
            route.StartY = g.Start.Y;
            route.StartStation = StationingEntity.FormatStation(st.StartPrefix, st.StartStation);
            route.StartElevation = alignment.ElevationAt(0);
            var last = g.Parts.LastOrDefault();
            route.LastLength = last != null && last.Kind == 'l' ? last.Length : 0;

            int no = 0;
            foreach (var e in st.Equations)
                dl.Add(new BMRoute_DlData
                {
                    _no = ++no,
                    _pre_station = e.BackPrefix + e.Back.ToString("0.###", inv),
                    _post_station = e.AheadPrefix + e.Ahead.ToString("0.###", inv),
                });

            // One grade per change point after the first (which is the start elevation).
            for (int i = 1; i < profile.Count; i++)
            {
                double len = profile[i].X - profile[i - 1].X;
                st.StationAt(profile[i].X, out string prefix, out double value);
                slope.Add(new BMRoute_SlopeData
                {
                    _no = i, _station = StationingEntity.FormatStation(prefix, value), _length = len,
                    _slope = len == 0 ? 0 : (profile[i].Y - profile[i - 1].Y) / len, _radius = profile[i].Z,
                });
            }

            jd.AddRange(Curves(g.Parts));
        }

        /// <summary>
        /// One JD per arc: the spiral just before (ending at a radius) and just after (starting at
        /// one) are its transitions; the JD is where the tangents at the curve's two ends meet.
        /// </summary>
        static IEnumerable<BMRoute_JDData> Curves(List<AlignmentPart> parts)
        {
            int no = 0;
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i].Kind != 'a') continue;
                var arc = parts[i];
                var pre = i > 0 && parts[i - 1].Kind == 's' && parts[i - 1].R2 != 0 ? parts[i - 1] : null;
                var post = i + 1 < parts.Count && parts[i + 1].Kind == 's' && parts[i + 1].R1 != 0 ? parts[i + 1] : null;
                var first = pre ?? arc;
                var end = post ?? arc;
                var jdPoint = Intersect(first.StartPoint, first.StartHeading, end.EndPoint, end.EndHeading)
                              ?? arc.StartPoint + (arc.EndPoint - arc.StartPoint) * 0.5;
                yield return new BMRoute_JDData
                {
                    _jd_no = ++no, _jd_x = jdPoint.X, _jd_y = jdPoint.Y, _curve_dir = arc.Hand == Hand.Left ? "l" : "r",
                    _circular_radius = Math.Abs(arc.R1), _circular_len = arc.Length,
                    _pre_trans_len = pre?.Length ?? 0, _post_trans_len = post?.Length ?? 0,
                };
            }
        }

        /// <summary>Where the lines through a and b with the given headings meet; null when they are parallel.</summary>
        static DPoint3d? Intersect(DPoint3d a, double ha, DPoint3d b, double hb)
        {
            double ax = Math.Cos(ha), ay = Math.Sin(ha), bx = Math.Cos(hb), by = Math.Sin(hb);
            double den = ax * by - ay * bx;
            if (Math.Abs(den) < 1e-9) return null;
            double t = ((b.X - a.X) * by - (b.Y - a.Y) * bx) / den;
            return new DPoint3d(a.X + ax * t, a.Y + ay * t, 0);
        }
    }
}

namespace KSJ.PublicFunc.Util
{
    public static class DLUtil
    {
        /// <summary>Distance along for station text, station equations applied.</summary>
        public static double GetDisFromStation(LinearEntity2dInPlan plan, string stationText) => plan.StationingEntity.DistanceOf(stationText);
    }

    public static class ProfileUtil
    {
        /// <summary>A profile from change points: X distance along, Y elevation, Z vertical curve radius.</summary>
        public static ProfileElement CreateProFromSolpeChangePts(List<DPoint3d> points) => new ProfileElement(points);
    }

    public static class UnitUtil
    {
        public static double UORsPerMeter => 1;
    }

    public static class RoadUtil
    {
        /// <summary>Gives the alignment the profile, in its long-section space.</summary>
        public static void SetProfileLinear(LinearEntity2dInPlan plan, ProfileElement profile, LongSectionSpace space, IFeatureFactory featureFactory, IObjectSpace os)
            => space.Profile = profile;
    }
}
