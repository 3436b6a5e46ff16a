// Stand-in for the civil tools' geometry model (Bentley.CifNET.GeometryModel): alignments with
// stationing and profile, corridors with template drops, and their mesh surfaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.CifNET.Geometry;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using KSJ.SDK.CivilSystem.ITL;

namespace Bentley.CifNET.GeometryModel
{
    public enum GeometryClass { Primary, Construction }

    /// <summary>Passed on to profile creation; nothing is read from it.</summary>
    public interface IFeatureFactory { }

    public class NamedEntity
    {
        public string Name { get; internal set; }
    }

    public class GeometricEntity : NamedEntity
    {
        public GeometryClass GeometryClass { get; set; }
    }

    /// <summary>The civil objects of one design file (its object space holds the same data).</summary>
    public class GeometricModel
    {
        internal CivilFileData Data;
        internal GeometricModel(CivilFileData data) { Data = data; }
    }

    public class LinearEntity2d : GeometricEntity
    {
        public LinearElement BaseGeometry { get; internal set; }
    }

    /// <summary>A horizontal alignment: plan geometry, stationing and its profile.</summary>
    public class LinearEntity2dInPlan : LinearEntity2d
    {
        public StationingEntity StationingEntity { get; } = new StationingEntity();
        public LongSectionSpace LongSectionSpace { get; internal set; }

        /// <summary>Profile elevation at a distance along.</summary>
        internal double ElevationAt(double distance) => LongSectionSpace.Profile.ElevationAt(distance);
    }

    /// <summary>A station equation: where the back station is reached, stationing goes on from the ahead station.</summary>
    internal class StationEquation
    {
        internal string BackPrefix, AheadPrefix;
        internal double Back, Ahead;
    }

    /// <summary>
    /// The stationing of an alignment: start station (value and prefix) and station equations.
    /// Station text: "DK12+345.6" is prefix DK, value 12345.6; "DK12345.6" and plain numbers too.
    /// </summary>
    public class StationingEntity
    {
        public double StartStation { get; internal set; }
        internal string StartPrefix = "";
        internal List<StationEquation> Equations = new List<StationEquation>();

        /// <summary>One stretch of equal stationing: from distance D on, station S with prefix P, up to station End.</summary>
        struct Region { internal double D, S, End; internal string P; }

        List<Region> Regions()
        {
            var list = new List<Region>();
            double d = 0, s = StartStation;
            string p = StartPrefix;
            foreach (var eq in Equations)
            {
                list.Add(new Region { D = d, S = s, End = eq.Back, P = p });
                d += eq.Back - s;
                s = eq.Ahead;
                p = eq.AheadPrefix;
            }
            list.Add(new Region { D = d, S = s, End = double.PositiveInfinity, P = p });
            return list;
        }

        /// <summary>Distance along for a station: the stretch holding the value (the one with the same prefix first).</summary>
        internal double DistanceOf(string prefix, double value)
        {
            var regions = Regions();
            var holding = regions.Where(r => value >= r.S - 1e-6 && value <= r.End + 1e-6).ToList();
            var pick = holding.FirstOrDefault(r => !string.IsNullOrEmpty(prefix) && string.Equals(r.P, prefix, StringComparison.OrdinalIgnoreCase));
            if (pick.P == null) pick = holding.FirstOrDefault();
            // Outside every stretch: before the start, or in a gap (back station below the ahead one).
            if (pick.P == null) pick = regions.Where(r => r.S <= value).DefaultIfEmpty(regions[0]).Last();
            return pick.D + value - pick.S;
        }

        internal double DistanceOf(string stationText)
        {
            ParseStation(stationText, out string prefix, out double value);
            return DistanceOf(prefix, value);
        }

        /// <summary>Station (prefix and value) at a distance along.</summary>
        internal void StationAt(double distance, out string prefix, out double value)
        {
            var regions = Regions();
            var r = regions.Where(x => x.D <= distance + 1e-9).DefaultIfEmpty(regions[0]).Last();
            prefix = r.P;
            value = r.S + distance - r.D;
        }

        /// <summary>Splits station text into prefix and value; throws FormatException when there is no number.</summary>
        internal static void ParseStation(string text, out string prefix, out double value)
        {
            text = (text ?? "").Trim();
            int i = 0;
            while (i < text.Length && !char.IsDigit(text[i]) && text[i] != '.' && text[i] != '-') i++;
            prefix = text.Substring(0, i).Trim();
            string num = text.Substring(i).Replace(" ", "");
            int plus = num.IndexOf('+');
            bool ok;
            if (plus >= 0)
            {
                ok = double.TryParse(num.Substring(0, plus), NumberStyles.Float, CultureInfo.InvariantCulture, out double km)
                   & double.TryParse(num.Substring(plus + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double m);
                value = km * 1000 + (km < 0 ? -m : m);
            }
            else ok = double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if (!ok) throw new FormatException("Not a station: '" + text + "'");
        }

        /// <summary>"DK12+345.6" form.</summary>
        internal static string FormatStation(string prefix, double value)
        {
            value = Math.Round(value, 3);
            string sign = value < 0 ? "-" : "";
            double a = Math.Abs(value), km = Math.Floor(a / 1000);
            return prefix + sign + km.ToString("0", CultureInfo.InvariantCulture) + "+" + (a - km * 1000).ToString("000.###", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The vertical space of an alignment; it holds the alignment's profile.</summary>
    public class LongSectionSpace
    {
        internal ProfileElement Profile;

        /// <summary>Makes the long-section space of the alignment (it becomes plan.LongSectionSpace).</summary>
        public static LongSectionSpace CreateInstance(IObjectSpace os, LinearEntity2dInPlan plan)
        {
            var space = new LongSectionSpace();
            plan.LongSectionSpace = space;
            return space;
        }
    }

    /// <summary>The named surfaces of a component.</summary>
    public class SurfaceEntityNameSet
    {
        internal readonly List<SurfaceEntity> Items = new List<SurfaceEntity>();
        public IEnumerable<SurfaceEntity> GetEntities() => Items.ToList();
    }

    public class GeometricComponent : GeometricEntity
    {
        public SurfaceEntityNameSet SurfaceEntityNameSet { get; } = new SurfaceEntityNameSet();
    }

    /// <summary>A surface; its geometry is a mesh element in the file's model.</summary>
    public class SurfaceEntity : GeometricEntity
    {
        internal DgnModel DgnModel;
        internal long ElementId;
        internal Element Mesh => DgnModel.FindElementById((ElementId)ElementId);
    }

    public class MeshSurfaceEntity : SurfaceEntity
    {
        /// <summary>Replaces the surface's mesh points by those of the given mesh.</summary>
        public void AssignGeometry(MeshElement mesh) => Mesh.Points = mesh.Header.Point.ToList();
    }

    /// <summary>A corridor along an alignment: template drops swept into named mesh surfaces.</summary>
    public class Corridor : GeometricComponent
    {
        internal CivilFileData Data;
        internal string AlignmentName;
        internal LinearEntity2dInPlan Alignment;   // set on a new corridor: only new corridors are swept
        internal readonly List<TemplateDrop> Drops = new List<TemplateDrop>();
        internal int Sweeps;   // drops and transitions swept so far: the surface name suffix

        /// <summary>
        /// Sweeps each component of template "from" between two distances along the alignment,
        /// changing its points linearly into those of template "to" (same point name, else the
        /// same vertex position; components missing from "to" are left out). Each component gives
        /// a mesh surface named "component_n".
        /// </summary>
        internal void Sweep(ITLTemplate from, ITLTemplate to, double start, double end, int interval)
        {
            var align = Alignment;
            if (end < start) { var t = start; start = end; end = t; }
            double step = interval;
            var stations = new List<double>();
            for (double d = start; d < end - 1e-6; d += step) stations.Add(d);
            stations.Add(end);
            int n = ++Sweeps;
            var model = Data.PlanModel;
            foreach (var comp in from.Components.Component)
            {
                var other = to == null ? comp : to.Components.Component.FirstOrDefault(c => c.name == comp.name);
                if (other == null) continue;
                var pts = new List<DPoint3d>();
                foreach (double d in stations)
                {
                    double f = end > start ? (d - start) / (end - start) : 0;
                    var plan = align.BaseGeometry;
                    for (int i = 0; i < comp.Vertex.Count; i++)
                    {
                        var a = from.FindPoint(comp.Vertex[i].name);
                        if (a == null) continue;
                        var b = to == null ? a : to.FindPoint(comp.Vertex[i].name)
                                ?? (i < other.Vertex.Count ? to.FindPoint(other.Vertex[i].name) : null) ?? a;
                        double x = a.x + (b.x - a.x) * f, y = a.y + (b.y - a.y) * f;
                        var p = plan.GetPointAtDistanceOffset(d, x).Coordinates;
                        pts.Add(new DPoint3d(p.X, p.Y, align.ElevationAt(d) + y));
                    }
                }
                var mesh = Element.CreateMesh(model, pts);
                mesh.AddToModel();
                SurfaceEntityNameSet.Items.Add(new MeshSurfaceEntity { Name = comp.name + "_" + n, DgnModel = model, ElementId = (long)mesh.ElementId });
            }
        }

        /// <summary>Removes the surfaces' mesh elements from the model.</summary>
        internal void DeleteSurfaces()
        {
            foreach (var s in SurfaceEntityNameSet.Items) s.Mesh?.DeleteFromModel();
            SurfaceEntityNameSet.Items.Clear();
        }
    }
}

namespace Bentley.CifNET.GeometryModel.RoadwayDesigner
{
    /// <summary>A template placed on a corridor between two distances along its alignment.</summary>
    public class TemplateDrop
    {
        internal Corridor Corridor;
        internal string LibraryPath, TemplateName;
        internal double Start, End;
        internal int Interval;
        ITLTemplate template;

        /// <summary>The template, read from the library when first needed.</summary>
        internal ITLTemplate Template => template ?? (template = ITLTemplate.Load(LibraryPath, TemplateName));
    }
}
