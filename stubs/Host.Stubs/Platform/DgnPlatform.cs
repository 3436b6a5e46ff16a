// Stand-in for the host's design-file platform (Bentley.DgnPlatformNET): design files (the
// stand-in's own XML), their models, element ids and element types.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bentley.DgnPlatformNET.Elements;

namespace Bentley.DgnPlatformNET
{
    public enum DgnFileOpenMode { ReadWrite }

    public enum MSElementType { CellHeader, Line, LineString, Text, SharedCell, MeshHeader }

    public struct ElementId
    {
        internal long Value;
        internal ElementId(long value) { Value = value; }
        public static explicit operator ulong(ElementId id) => (ulong)id.Value;
        public static explicit operator long(ElementId id) => id.Value;
        public static explicit operator ElementId(long v) => new ElementId(v);
        public static explicit operator ElementId(ulong v) => new ElementId((long)v);
    }

    /// <summary>A text style; the stand-in's texts are 1 m high whatever the style.</summary>
    public class DgnTextStyle { }

    /// <summary>A model of a design file: an ordered list of graphic elements.</summary>
    public class DgnModel
    {
        public string ModelName { get; }
        public bool Is3d { get; }
        internal DgnFile File;
        internal readonly List<Element> Elements = new List<Element>();

        internal DgnModel(DgnFile file, string name, bool is3d) { File = file; ModelName = name; Is3d = is3d; }

        /// <summary>A snapshot of the model's elements (changes during enumeration are safe).</summary>
        public IEnumerable<Element> GetGraphicElements() => Elements.ToList();

        public Element FindElementById(ElementId id) => Elements.FirstOrDefault(e => e.Id == id.Value);

        /// <summary>Adds the element (once), giving it a new id of the file when it has none.</summary>
        internal void Add(Element e)
        {
            if (Elements.Contains(e)) return;
            if (e.Id == 0) e.Id = File.NextId++;
            e.SetModel(this);
            Elements.Add(e);
        }

        internal void Remove(Element e) => Elements.Remove(e);
    }

    /// <summary>
    /// A design file (.dgn) or cell library (.dgnlib), stored as the stand-in's XML:
    /// &lt;DgnFile&gt;&lt;Model Name= Is3d=&gt;&lt;Element .../&gt;...&lt;/Model&gt;...&lt;Civil&gt;...&lt;/Civil&gt;&lt;/DgnFile&gt;
    /// (see Element.FromXml for the element attributes).
    /// </summary>
    public class DgnFile
    {
        private readonly string path;
        internal List<DgnModel> Models = new List<DgnModel>();
        /// <summary>Opaque slot owned by the civil stand-in (Bentley.CifNET.Objects.CivilStore).</summary>
        internal object CivilData { get; set; }
        internal long NextId = 1;

        private DgnFile(string path) { this.path = path; }

        public string GetFileName() => path;

        /// <summary>Reads the file, or makes a new one with a single 3D model "Default" when it does not exist (not written yet).</summary>
        internal static DgnFile Open(string path)
        {
            var file = new DgnFile(Path.GetFullPath(path));
            XElement root = null;
            if (System.IO.File.Exists(file.path))
            {
                root = XDocument.Load(file.path).Root;
                foreach (var xm in root.Elements("Model"))
                {
                    var m = new DgnModel(file, (string)xm.Attribute("Name"), (bool)xm.Attribute("Is3d"));
                    foreach (var xe in xm.Elements("Element")) m.Elements.Add(Element.FromXml(xe, m));
                    file.Models.Add(m);
                }
            }
            if (file.Models.Count == 0) file.Models.Add(new DgnModel(file, "Default", true));
            // Elements read without an id get new ones.
            var all = file.Models.SelectMany(m => m.Elements).ToList();
            file.NextId = all.Count == 0 ? 1 : all.Max(e => e.Id) + 1;
            foreach (var e in all)
                if (e.Id == 0) e.Id = file.NextId++;
            Bentley.CifNET.Objects.CivilStore.Load(file, root?.Element("Civil"));
            return file;
        }

        /// <summary>Writes the file's XML (creating its folder).</summary>
        internal void Save()
        {
            var root = new XElement("DgnFile",
                Models.Select(m => new XElement("Model", new XAttribute("Name", m.ModelName), new XAttribute("Is3d", m.Is3d),
                    m.Elements.Select(e => e.ToXml()))));
            var civil = Bentley.CifNET.Objects.CivilStore.Save(this);
            if (civil != null) root.Add(civil);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(root).Save(path);
        }
    }
}
