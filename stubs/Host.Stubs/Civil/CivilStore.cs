// Stand-in for the host's civil object store: the civil objects (alignments, corridors) of each
// design file, saved in and read from that file's XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;

namespace Bentley.CifNET.Objects
{
    /// <summary>The store of civil objects. The stand-in's is always live: what is created is in it at once.</summary>
    public interface IObjectSpace
    {
        void StartTransientMode();
        void PersistTransients();
        void PersistChanges(object obj);
        object GetObject(ObjectKey key);
        ObjectKey GetObjectKey(object obj);
    }

    /// <summary>A handle on a civil object (it may belong to a referenced file).</summary>
    public class ObjectKey
    {
        internal readonly object Target;
        internal ObjectKey(object target) { Target = target; }
    }

    /// <summary>The civil state of one design file (kept in DgnFile.CivilData); it is the file's object space.</summary>
    internal class CivilFileData : IObjectSpace
    {
        internal readonly DgnFile File;
        internal readonly GeometricModel Model;
        internal readonly List<LinearEntity2dInPlan> Alignments = new List<LinearEntity2dInPlan>();
        internal readonly List<Corridor> Corridors = new List<Corridor>();
        internal readonly List<string> ReferencePaths = new List<string>();
        List<CivilFileData> references;   // loaded on first use

        internal CivilFileData(DgnFile file) { File = file; Model = new GeometricModel(this); }

        /// <summary>Where corridor surfaces go: the file's first (plan) model.</summary>
        internal DgnModel PlanModel => File.Models[0];

        public void StartTransientMode() { }
        public void PersistTransients() { }
        public void PersistChanges(object obj) { }
        public object GetObject(ObjectKey key) => key.Target;
        public ObjectKey GetObjectKey(object obj) => new ObjectKey(obj);

        internal List<CivilFileData> References
        {
            get
            {
                if (references == null)
                    references = ReferencePaths.Select(LoadReference).Where(r => r != null).ToList();
                return references;
            }
        }

        static CivilFileData LoadReference(string path)
            => System.IO.File.Exists(path) ? CivilStore.Data(DgnFile.Open(path)) : null;

        /// <summary>This file's alignments, then those of its references.</summary>
        internal IEnumerable<LinearEntity2dInPlan> AllAlignments() => Alignments.Concat(References.SelectMany(r => r.Alignments));

        internal LinearEntity2dInPlan FindAlignment(string name)
            => name == null ? null : AllAlignments().FirstOrDefault(a => a.Name == name);

        internal void AddReference(string path)
        {
            if (string.Equals(path, File.GetFileName(), StringComparison.Ordinal) || ReferencePaths.Contains(path)) return;
            ReferencePaths.Add(path);
            var r = LoadReference(path);
            if (r != null) References.Add(r);
        }
    }

    internal static class CivilStore
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The civil state of a file (set when the file is read).</summary>
        internal static CivilFileData Data(DgnFile file) => (CivilFileData)file.CivilData;

        /// <summary>Called by DgnFile after it read its models; civil is the file's &lt;Civil&gt; element or null.</summary>
        internal static void Load(DgnFile file, XElement civil)
        {
            var data = new CivilFileData(file);
            file.CivilData = data;
            if (civil == null) return;
            foreach (var x in civil.Elements("Reference")) data.ReferencePaths.Add((string)x.Attribute("Path"));
            foreach (var x in civil.Elements("Alignment")) data.Alignments.Add(ReadAlignment(x));
            foreach (var x in civil.Elements("Corridor")) data.Corridors.Add(ReadCorridor(x, data));
        }

        /// <summary>Called by DgnFile when it saves; the result (or nothing when null) is written under the root.</summary>
        internal static XElement Save(DgnFile file)
        {
            var d = Data(file);
            if (d.Alignments.Count + d.Corridors.Count + d.ReferencePaths.Count == 0) return null;
            return new XElement("Civil",
                d.ReferencePaths.Select(p => new XElement("Reference", new XAttribute("Path", p))),
                d.Alignments.Select(WriteAlignment),
                d.Corridors.Select(WriteCorridor));
        }

        /// <summary>The object space of the host's active design file.</summary>
        internal static IObjectSpace ActiveObjectSpace => Data(MstnPlatformNET.Session.Instance.GetActiveDgnFile());

        /// <summary>The geometric model of the host's active design file (the commands' Model).</summary>
        internal static GeometricModel ActiveGeometricModel => Data(MstnPlatformNET.Session.Instance.GetActiveDgnFile()).Model;

        /// <summary>REFERENCE ATTACH: the alignments of that file become visible by name in the active file.</summary>
        internal static void AttachReference(string path) => Data(MstnPlatformNET.Session.Instance.GetActiveDgnFile()).AddReference(path);

        /// <summary>The key of the alignment nearest to a data point in the active file (with its references), or null.</summary>
        internal static ObjectKey LocateAlignment(DPoint3d point)
        {
            var data = Data(MstnPlatformNET.Session.Instance.GetActiveDgnFile());
            var nearest = data.AllAlignments()
                .OrderBy(a => a.BaseGeometry.ProjectPointOnPerpendicular(point).Coordinates.DistanceXY(point)).FirstOrDefault();
            return nearest == null ? null : new ObjectKey(nearest);
        }

        // ---- XML ----
        // <Alignment Name= StartStation= StartPrefix=>
        //   <Parts StartX= StartY= Direction=(radians)> <Line Length=/> <Arc Radius= Length= Hand=/>
        //     <Spiral StartRadius= EndRadius= Length= Hand=/> </Parts>
        //   <Equation BackPrefix= Back= AheadPrefix= Ahead=/>...
        //   <Profile><ChangePoint Distance= Elevation= Radius=/>...</Profile> (when it has a profile)
        // </Alignment>
        // <Corridor Name= Alignment=> <Drop Library= Template= Start= End= Interval=/>...
        //   <Surface Name= ElementId= Class=/>... </Corridor>

        static string F(double v) => v.ToString("R", Inv);
        static double D(XElement x, string name) => double.Parse((string)x.Attribute(name) ?? "0", Inv);

        static XElement WriteAlignment(LinearEntity2dInPlan a)
        {
            var g = a.BaseGeometry;
            var st = a.StationingEntity;
            var x = new XElement("Alignment", new XAttribute("Name", a.Name ?? ""),
                new XAttribute("StartStation", F(st.StartStation)), new XAttribute("StartPrefix", st.StartPrefix));
            x.Add(new XElement("Parts", new XAttribute("StartX", F(g.Start.X)), new XAttribute("StartY", F(g.Start.Y)),
                new XAttribute("Direction", F(g.Direction)), g.Parts.Select(WritePart)));
            x.Add(st.Equations.Select(e => new XElement("Equation", new XAttribute("BackPrefix", e.BackPrefix),
                new XAttribute("Back", F(e.Back)), new XAttribute("AheadPrefix", e.AheadPrefix), new XAttribute("Ahead", F(e.Ahead)))));
            if (a.LongSectionSpace?.Profile != null)
                x.Add(new XElement("Profile", a.LongSectionSpace.Profile.ChangePoints.Select(p =>
                    new XElement("ChangePoint", new XAttribute("Distance", F(p.X)), new XAttribute("Elevation", F(p.Y)), new XAttribute("Radius", F(p.Z))))));
            return x;
        }

        static XElement WritePart(AlignmentPart p)
        {
            switch (p.Kind)
            {
                case 'a': return new XElement("Arc", new XAttribute("Radius", F(p.R1)), new XAttribute("Length", F(p.Length)), new XAttribute("Hand", p.Hand));
                case 's': return new XElement("Spiral", new XAttribute("StartRadius", F(p.R1)), new XAttribute("EndRadius", F(p.R2)),
                    new XAttribute("Length", F(p.Length)), new XAttribute("Hand", p.Hand));
                default: return new XElement("Line", new XAttribute("Length", F(p.Length)));
            }
        }

        static LinearEntity2dInPlan ReadAlignment(XElement x)
        {
            var a = new LinearEntity2dInPlan { Name = (string)x.Attribute("Name") };
            a.StationingEntity.StartStation = D(x, "StartStation");
            a.StationingEntity.StartPrefix = (string)x.Attribute("StartPrefix");
            var parts = x.Element("Parts");
            a.BaseGeometry = LinearElement.FromParts(new DPoint3d(D(parts, "StartX"), D(parts, "StartY")), D(parts, "Direction"),
                    parts.Elements().Select(p => new AlignmentPart
                    {
                        Kind = p.Name.LocalName == "Arc" ? 'a' : p.Name.LocalName == "Spiral" ? 's' : 'l',
                        Length = D(p, "Length"),
                        R1 = p.Name.LocalName == "Arc" ? D(p, "Radius") : D(p, "StartRadius"),
                        R2 = D(p, "EndRadius"),
                        Hand = (string)p.Attribute("Hand") == "Left" ? Hand.Left : Hand.Right,
                    }).ToList());
            a.StationingEntity.Equations = x.Elements("Equation").Select(e => new StationEquation
            {
                BackPrefix = (string)e.Attribute("BackPrefix"), Back = D(e, "Back"),
                AheadPrefix = (string)e.Attribute("AheadPrefix"), Ahead = D(e, "Ahead"),
            }).ToList();
            if (x.Element("Profile") != null)
                LongSectionSpace.CreateInstance(null, a).Profile = new ProfileElement(x.Element("Profile").Elements("ChangePoint")
                    .Select(p => new DPoint3d(D(p, "Distance"), D(p, "Elevation"), D(p, "Radius"))));
            return a;
        }

        static XElement WriteCorridor(Corridor c) => new XElement("Corridor",
            new XAttribute("Name", c.Name ?? ""), new XAttribute("Alignment", c.AlignmentName ?? ""),
            c.Drops.Select(d => new XElement("Drop", new XAttribute("Library", d.LibraryPath), new XAttribute("Template", d.TemplateName ?? ""),
                new XAttribute("Start", F(d.Start)), new XAttribute("End", F(d.End)), new XAttribute("Interval", d.Interval))),
            c.SurfaceEntityNameSet.Items.Select(s => new XElement("Surface", new XAttribute("Name", s.Name ?? ""),
                new XAttribute("ElementId", s.ElementId), new XAttribute("Class", s.GeometryClass))));

        static Corridor ReadCorridor(XElement x, CivilFileData data)
        {
            var c = new Corridor { Name = (string)x.Attribute("Name"), AlignmentName = (string)x.Attribute("Alignment"), Data = data };
            c.Drops.AddRange(x.Elements("Drop").Select(d => new TemplateDrop
            {
                LibraryPath = (string)d.Attribute("Library"), TemplateName = (string)d.Attribute("Template"),
                Start = D(d, "Start"), End = D(d, "End"), Interval = (int)d.Attribute("Interval"),
            }));
            c.SurfaceEntityNameSet.Items.AddRange(x.Elements("Surface").Select(s => new MeshSurfaceEntity
            {
                Name = (string)s.Attribute("Name"), DgnModel = data.PlanModel, ElementId = (long)s.Attribute("ElementId"),
                GeometryClass = (string)s.Attribute("Class") == "Construction" ? GeometryClass.Construction : GeometryClass.Primary,
            }));
            return c;
        }
    }
}
