// Stand-in for the SDK's platform helpers (KSJ.SDK.MstnNet): element, cell, text, mesh, model,
// file, unit, view and progress helpers on top of the host stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;

namespace KSJ.SDK.MstnNet
{
    public static class KSJApplication
    {
        /// <summary>A mesh holding the source's points (a cell's: all its children's); null for null.</summary>
        public static Element CreateMeshFromElement(Element source, double tolerance) => KSJMesh.CreateMeshFromElement(source, tolerance);

        /// <summary>A text at origin, turned by rotation about origin, one style height high.</summary>
        public static TextElement CreateTextElement1(string text, DPoint3d origin, DMatrix3d rotation, DgnTextStyle textStyle, bool flag)
        {
            var t = Element.CreateText(null, text, origin, textStyle?.Height ?? 1.0);
            t.Transform(p => origin + (rotation.Multiply(new DPoint3d(p.X - origin.X, p.Y - origin.Y, p.Z - origin.Z)) - DPoint3d.Zero));
            return t;
        }

        /// <summary>A line (two points) or a line string (more); null below two points.</summary>
        public static Element CreateLineElement1(List<DPoint3d> points)
        {
            if (points == null || points.Count < 2) return null;
            return points.Count == 2 ? Element.CreateLine(null, points[0], points[1]) : Element.CreateLineString(null, points);
        }
    }

    /// <summary>Progress bar: nothing to show in the stand-in.</summary>
    public static class KSJProgressBar
    {
        public static void StartProgressBar(string title, int min, int max) { }
        public static void UpdateProgressBar(int value, string message) { }
        public static void EndProgressBar() { }
    }

    public static class KSJModel
    {
        /// <summary>Elements created without a model go to this model (null: the active model).</summary>
        public static void SetWorkingModel(DgnModel model) => Session.Instance.WorkingModel = model;
    }

    public static class KSJElement
    {
        /// <summary>Explodes a cell: copies of its children (not added); empty for other elements.</summary>
        public static List<Element> DropElement(Element cell)
            => cell == null ? new List<Element>() : cell.Children.Select(ch => ch.CopyTo(cell.Model)).ToList();

        /// <summary>Extends range by the element's points (units of resolution = metres here).</summary>
        public static void GetElementRange(Element element, ref DRange3d range)
        {
            if (element == null) return;
            foreach (var p in element.AllPoints())
            {
                var q = p;
                q.ScaleInPlace(KSJUnits.UorPerMeter);
                range.Extend(q);
            }
        }
    }

    public static class KSJCell
    {
        /// <summary>A cell of the given children (copied) with its origin; not added.</summary>
        public static Element CreateCellElement1(string cellName, List<Element> children, DPoint3d origin, bool flag)
            => CellHeaderElement.Create(null, cellName, children ?? new List<Element>(), origin);

        /// <summary>
        /// Copies the named cell from the cell library (stand-in XML) into the working/active model:
        /// each point p becomes origin + rotation * (scale * (p - cell origin)). Returns its id, 0 when
        /// the library or the cell is missing.
        /// </summary>
        public static long PlaceCellFromLib(string cellName, DPoint3d origin, DMatrix3d rotation, DPoint3d scale, bool flag, string libraryPath)
        {
            if (string.IsNullOrEmpty(libraryPath) || !File.Exists(libraryPath)) return 0;
            var lib = DgnFile.Open(libraryPath);
            var src = lib.Models.SelectMany(m => m.Elements)
                .FirstOrDefault(e => (e.ElementType == MSElementType.CellHeader || e.ElementType == MSElementType.SharedCell) && e.CellName == cellName);
            if (src == null) return 0;
            var target = Session.Instance.TargetModel;
            var cell = src.CopyTo(target);
            var o = src.Origin;
            cell.Transform(p => origin + (rotation.Multiply(new DPoint3d((p.X - o.X) * scale.X, (p.Y - o.Y) * scale.Y, (p.Z - o.Z) * scale.Z)) - DPoint3d.Zero));
            cell.AddToModel();
            return cell.Id;
        }

        /// <summary>Attaching a library changes nothing here: PlaceCellFromLib reads the library it is given.</summary>
        public static void AttachLibrary(string libraryPath) { }
    }

    public static class KSJText
    {
        /// <summary>The named text style; the stand-in's texts are 1 m high.</summary>
        public static DgnTextStyle GetDgnTextStyleFromName(string styleName) => new DgnTextStyle { Name = styleName, Height = 1.0 };
    }

    public static class KSJMesh
    {
        /// <summary>A mesh holding the source's points (a cell's: all its children's), with its level and symbology; not added.</summary>
        public static Element CreateMeshFromElement(Element source, double tolerance)
        {
            if (source == null) return null;
            var mesh = Element.CreateMesh(source.Model, source.AllPoints());
            CopySymbology(source, mesh);
            return mesh;
        }

        /// <summary>
        /// Subtracts the cutters from the cut elements (both by id in the working/active model): the
        /// cut elements' points that lie outside the cutters' range make a new mesh, added to the
        /// model. Returns its id, or 0 when no point is left.
        /// </summary>
        public static long MeshSubtractOp(List<ulong> cutIds, List<ulong> cutterIds, bool flag)
        {
            var model = Session.Instance.TargetModel;
            Element Find(ulong id) => model.FindElementById((ElementId)id);
            var cut = cutIds.Select(Find).Where(e => e != null).ToList();
            var range = DRange3d.FromPoints(cutterIds.Select(Find).Where(e => e != null).SelectMany(e => e.AllPoints()));
            var kept = cut.SelectMany(e => e.AllPoints()).Where(p => !range.Contains(p)).ToList();
            if (kept.Count == 0) return 0;
            var mesh = Element.CreateMesh(model, kept);
            CopySymbology(cut[0], mesh);
            mesh.AddToModel();
            return mesh.Id;
        }

        private static void CopySymbology(Element from, Element to)
        {
            to.LevelName = from.LevelName;
            to.Color = from.Color;
            to.Weight = from.Weight;
            to.Style = from.Style;
        }
    }

    public static class KSJUnits
    {
        /// <summary>Units of resolution per metre: 1 in the stand-in.</summary>
        public static double UorPerMeter => 1.0;
    }

    /// <summary>Views: the stand-in has none to change.</summary>
    public static class KSJView
    {
        public static void MakeThreeDViewActive() { }
        public static object GetActiveView() => null;
        public static void SetIsometricView(object view) { }
        public static void FitActiveView() { }
    }

    public static class KSJString
    {
        /// <summary>Span expression to span lengths: "3*32+24" gives 32, 32, 32, 24; "32+2*24" gives 32, 24, 24.</summary>
        public static void SplitToSpan(string spanExpression, ref List<double> spans)
        {
            spans = spans ?? new List<double>();
            if (string.IsNullOrWhiteSpace(spanExpression)) return;
            foreach (var term in spanExpression.Replace('＋', '+').Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = term.Split('*', '×', 'x', 'X');
                double length = double.Parse(parts[parts.Length - 1].Trim(), CultureInfo.InvariantCulture);
                int count = parts.Length > 1 ? (int)double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture) : 1;
                for (int i = 0; i < count; i++) spans.Add(length);
            }
        }
    }

    /// <summary>Element symbology helpers (the civil stand-in adds LinerElementToMS in its own part).</summary>
    public static partial class KSJElementUtil
    {
        /// <summary>Sets weight, colour and style; a negative value leaves that one unchanged.</summary>
        public static void SetLineWeightColorStyle(Element e, int weight, int color, int style)
        {
            if (e == null) return;
            if (weight >= 0) e.Weight = weight;
            if (color >= 0) e.Color = color;
            if (style >= 0) e.Style = style;
        }
    }

    public static class KSJTwoDElementUtil
    {
        public static Element CreateLineElement2(DPoint3d start, DPoint3d end, DgnModel model) => Element.CreateLine(model, start, end);
    }

    public static class DgnFileUtil
    {
        public static List<DgnModel> GetFileAllModel(DgnFile file) => file.Models.ToList();

        /// <summary>Opens a design file (the active one when it is that path); read-write files are saved on Dispose.</summary>
        public class KSJUOpenDgnFile : IDisposable
        {
            private readonly DgnFileOpenMode mode;
            public DgnFile DgnFile { get; }

            public KSJUOpenDgnFile(string path, DgnFileOpenMode mode)
            {
                this.mode = mode;
                var active = Session.Instance.GetActiveDgnFile();
                DgnFile = active != null && string.Equals(active.GetFileName(), Path.GetFullPath(path), StringComparison.Ordinal)
                    ? active : DgnFile.Open(path);
            }

            public void Dispose()
            {
                if (mode == DgnFileOpenMode.ReadWrite) DgnFile.Save();
            }
        }
    }

    public static class MSUtil
    {
        /// <summary>A copy of the element for the target model (new id on AddToModel; not added).</summary>
        public static Element Clone(Element source, DgnModel targetModel) => source?.CopyTo(targetModel);
    }
}

namespace KSJ.SDK.PlatformNET.Helper
{
    /// <summary>A level, known by its name.</summary>
    public class KSJLevel
    {
        public string Name { get; internal set; }
    }

    public static class KSJLevelHelper
    {
        /// <summary>The element's level; null when it has none.</summary>
        public static KSJLevel GetLevelFromElement(Bentley.DgnPlatformNET.Elements.Element e)
            => string.IsNullOrEmpty(e?.LevelName) ? null : new KSJLevel { Name = e.LevelName };
    }
}

namespace KSJ.SDK.PlatformNET.Enum
{
    public static class KSJEnumExtensions
    {
        /// <summary>The value's [Description], else its name.</summary>
        public static string GetDescrption(this System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attr = field == null ? null
                : (System.ComponentModel.DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
            return attr?.Description ?? value.ToString();
        }
    }
}
