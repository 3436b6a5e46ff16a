// Stand-in for the host's graphic elements (Bentley.DgnPlatformNET.Elements): lines, line strings,
// texts, cells, shared cells and meshes, each a list of points in metres plus symbology.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>
    /// A graphic element. The factories leave it out of the model (AddToModel adds it); a null
    /// model means the working/active model.
    /// </summary>
    public class Element
    {
        internal long Id;
        internal MSElementType Type;
        /// <summary>The model the element was created for (or is in).</summary>
        internal DgnModel Model;
        internal string LevelName;
        internal int Color, Weight, Style;
        /// <summary>Geometry points in metres (a cell keeps its geometry in its children).</summary>
        internal List<DPoint3d> Points = new List<DPoint3d>();
        /// <summary>Cells and shared cells: the cell name, origin and child elements.</summary>
        internal string CellName;
        internal DPoint3d Origin;
        internal List<Element> Children = new List<Element>();

        internal Element(MSElementType type, DgnModel model) { Type = type; Model = model; }

        public MSElementType ElementType => Type;
        public virtual bool IsValid => true;
        public ElementId ElementId => new ElementId(Id);

        /// <summary>Adds the element to its model (the working/active model when it has none).</summary>
        public void AddToModel() => (Model ?? MstnPlatformNET.Session.Instance.TargetModel).Add(this);

        public void DeleteFromModel() => Model?.Remove(this);

        internal static Element CreateLine(DgnModel m, DPoint3d a, DPoint3d b)
            => new Element(MSElementType.Line, m) { Points = { a, b } };

        internal static Element CreateLineString(DgnModel m, IEnumerable<DPoint3d> pts)
            => new Element(MSElementType.LineString, m) { Points = pts.ToList() };

        internal static MeshHeaderElement CreateMesh(DgnModel m, IEnumerable<DPoint3d> pts)
            => new MeshHeaderElement(m) { Points = pts.ToList() };

        internal static TextElement CreateText(DgnModel m, string text, DPoint3d origin, double height)
        {
            // A text keeps the four corners of its box: one character is one height wide.
            double w = Math.Max(1, (text ?? "").Length) * height;
            return new TextElement(m)
            {
                Text = text,
                Points = { origin, new DPoint3d(origin.X + w, origin.Y, origin.Z),
                           new DPoint3d(origin.X + w, origin.Y + height, origin.Z), new DPoint3d(origin.X, origin.Y + height, origin.Z) }
            };
        }

        /// <summary>All geometry points, the children's included.</summary>
        internal IEnumerable<DPoint3d> AllPoints() => Points.Concat(Children.SelectMany(ch => ch.AllPoints()));

        /// <summary>Maps every point (origin and children included) through f.</summary>
        internal void Transform(Func<DPoint3d, DPoint3d> f)
        {
            for (int i = 0; i < Points.Count; i++) Points[i] = f(Points[i]);
            Origin = f(Origin);
            foreach (var ch in Children) ch.Transform(f);
        }

        internal void SetModel(DgnModel m)
        {
            Model = m;
            foreach (var ch in Children) ch.SetModel(m);
        }

        /// <summary>A deep copy for model m (no id, not added).</summary>
        internal Element CopyTo(DgnModel m)
        {
            var c = (Element)MemberwiseClone();
            c.Id = 0;
            c.Model = m;
            c.Points = new List<DPoint3d>(Points);
            c.Children = Children.Select(ch => ch.CopyTo(m)).ToList();
            return c;
        }

        // ---- XML: <Element Type="LineString" Id="1" Level="L" Color="0" Weight="0" Style="0"
        //                    Points="x,y,z x,y,z" [Text=".."] [CellName=".." Origin="x,y,z"]> children </Element>
        internal XElement ToXml()
        {
            var x = new XElement("Element", new XAttribute("Type", Type));
            if (Id != 0) x.Add(new XAttribute("Id", Id));
            if (LevelName != null) x.Add(new XAttribute("Level", LevelName));
            if (Color != 0) x.Add(new XAttribute("Color", Color));
            if (Weight != 0) x.Add(new XAttribute("Weight", Weight));
            if (Style != 0) x.Add(new XAttribute("Style", Style));
            if (Points.Count > 0) x.Add(new XAttribute("Points", string.Join(" ", Points.Select(FormatPoint))));
            if (this is TextElement t) x.Add(new XAttribute("Text", t.Text ?? ""));
            if (Type == MSElementType.CellHeader || Type == MSElementType.SharedCell)
            {
                x.Add(new XAttribute("CellName", CellName ?? ""), new XAttribute("Origin", FormatPoint(Origin)));
                x.Add(Children.Select(ch => ch.ToXml()));
            }
            return x;
        }

        internal static Element FromXml(XElement x, DgnModel m)
        {
            var type = (MSElementType)System.Enum.Parse(typeof(MSElementType), (string)x.Attribute("Type"));
            Element e;
            switch (type)
            {
                case MSElementType.Text: e = new TextElement(m) { Text = (string)x.Attribute("Text") }; break;
                case MSElementType.MeshHeader: e = new MeshHeaderElement(m); break;
                case MSElementType.CellHeader:
                case MSElementType.SharedCell:
                    Element c = type == MSElementType.CellHeader ? new CellHeaderElement(m) : (Element)new SharedCellElement(m);
                    c.CellName = (string)x.Attribute("CellName");
                    var o = (string)x.Attribute("Origin");
                    if (o != null) c.Origin = ParsePoint(o);
                    c.Children = x.Elements("Element").Select(ch => FromXml(ch, m)).ToList();
                    e = c;
                    break;
                default: e = new Element(type, m); break;
            }
            e.Id = (long?)x.Attribute("Id") ?? 0;
            e.LevelName = (string)x.Attribute("Level");
            e.Color = (int?)x.Attribute("Color") ?? 0;
            e.Weight = (int?)x.Attribute("Weight") ?? 0;
            e.Style = (int?)x.Attribute("Style") ?? 0;
            var pts = (string)x.Attribute("Points");
            if (pts != null)
                e.Points = pts.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint).ToList();
            return e;
        }

        private static string FormatPoint(DPoint3d p)
            => string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", p.X, p.Y, p.Z);

        /// <summary>"x,y" or "x,y,z".</summary>
        private static DPoint3d ParsePoint(string s)
        {
            var v = s.Split(',').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            return new DPoint3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }
    }

    /// <summary>A text; its points are the four corners of its box.</summary>
    public class TextElement : Element
    {
        internal string Text;
        internal TextElement(DgnModel m) : base(MSElementType.Text, m) { }

        /// <summary>Rotates about the Z axis through origin by radians (the callers' axis is always 2, Z).</summary>
        public void Rotate(int axis, DPoint3d origin, double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            Transform(p =>
            {
                double x = p.X - origin.X, y = p.Y - origin.Y;
                return new DPoint3d(origin.X + c * x - s * y, origin.Y + s * x + c * y, p.Z);
            });
        }

        public void Move(DPoint3d offset) => Transform(p => new DPoint3d(p.X + offset.X, p.Y + offset.Y, p.Z + offset.Z));
    }

    /// <summary>A cell: a named group of child elements with an origin.</summary>
    public class CellHeaderElement : Element
    {
        internal CellHeaderElement(DgnModel m) : base(MSElementType.CellHeader, m) { }

        /// <summary>The children become copies that belong to the cell (the originals stay as they are).</summary>
        internal static CellHeaderElement Create(DgnModel m, string name, IEnumerable<Element> children, DPoint3d origin)
            => new CellHeaderElement(m) { CellName = name, Origin = origin, Children = children.Select(ch => ch.CopyTo(m)).ToList() };

        public static CellHeaderElement CreateOrphanCellElement(DgnModel model, string cellName, IEnumerable<Element> children)
            => Create(model, cellName, children, DPoint3d.Zero);

        public IEnumerable<Element> GetChildren() => Children.ToList();
    }

    /// <summary>A shared cell; the stand-in keeps its children like a normal cell.</summary>
    public class SharedCellElement : Element
    {
        internal SharedCellElement(DgnModel m) : base(MSElementType.SharedCell, m) { }
    }

    /// <summary>A mesh: its vertices. Fewer than 3 make it invalid.</summary>
    public class MeshHeaderElement : Element
    {
        internal MeshHeaderElement(DgnModel m) : base(MSElementType.MeshHeader, m) { }
        public override bool IsValid => Points.Count >= 3;
        public PolyfaceHeader GetMeshData() => new PolyfaceHeader { Point = new List<DPoint3d>(Points) };
    }

    /// <summary>Classification of a normal cell (null for any other element).</summary>
    public class CellQuery
    {
        public static CellQuery GetAsCellQuery(Element e) => e != null && e.ElementType == MSElementType.CellHeader ? new CellQuery() : null;
    }

    /// <summary>Classification of a shared cell (null for any other element).</summary>
    public class SharedCellQuery
    {
        public static SharedCellQuery GetAsSharedCellQuery(Element e) => e != null && e.ElementType == MSElementType.SharedCell ? new SharedCellQuery() : null;
    }
}
