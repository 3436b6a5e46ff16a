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
        public static Element CreateMeshFromElement(Element source, double tolerance) => KSJMesh.CreateMeshFromElement(source, tolerance);

        /// <summary>A text at origin, 1 m high (the callers give no rotation).</summary>
        public static TextElement CreateTextElement1(string text, DPoint3d origin, DMatrix3d rotation, DgnTextStyle textStyle, bool flag)
        {
            var t = Element.CreateText(null, text, origin, 1.0);
            t.Transform(p => origin + (rotation.Multiply(new DPoint3d(p.X - origin.X, p.Y - origin.Y, p.Z - origin.Z)) - DPoint3d.Zero));
            return t;
        }

        /// <summary>A line through the two points.</summary>
        public static Element CreateLineElement1(List<DPoint3d> points) => Element.CreateLine(null, points[0], points[1]);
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
        /// <summary>Explodes a cell: copies of its children (not added).</summary>
        public static List<Element> DropElement(Element cell) => cell.Children.Select(ch => ch.CopyTo(cell.Model)).ToList();

        /// <summary>Extends range by the element's points (units of resolution = metres here).</summary>
        public static void GetElementRange(Element element, ref DRange3d range)
        {
            foreach (var p in element.AllPoints()) range.Extend(p);
        }
    }

    public static class KSJCell
    {
        /// <summary>A cell of the given children (copied) with its origin; not added.</summary>
        public static Element CreateCellElement1(string cellName, List<Element> children, DPoint3d origin, bool flag)
            => CellHeaderElement.Create(null, cellName, children, origin);

        /// <summary>
        /// Copies the named cell from the cell library (stand-in XML) into the working/active model:
        /// each point p becomes origin + rotation * (scale * (p - cell origin)). Returns its id, 0 when
        /// the library or the cell is missing.
        /// </summary>
        public static long PlaceCellFromLib(string cellName, DPoint3d origin, DMatrix3d rotation, DPoint3d scale, bool flag, string libraryPath)
        {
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
        public static DgnTextStyle GetDgnTextStyleFromName(string styleName) => new DgnTextStyle();
    }

    public static class KSJMesh
    {
        /// <summary>A mesh holding the source's points (a cell's: all its children's), with its level and symbology; not added.</summary>
        public static Element CreateMeshFromElement(Element source, double tolerance)
        {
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
            var cut = cutIds.Select(Find).ToList();
            var range = DRange3d.FromPoints(cutterIds.Select(Find).SelectMany(e => e.AllPoints()));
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
            foreach (var term in spanExpression.Split('+'))
            {
                var parts = term.Split('*');
                double length = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
                int count = parts.Length > 1 ? int.Parse(parts[0], CultureInfo.InvariantCulture) : 1;
                for (int i = 0; i < count; i++) spans.Add(length);
            }
        }
    }

    /// <summary>Element symbology helpers (the civil stand-in adds LinerElementToMS in its own part).</summary>
    public static partial class KSJElementUtil
    {
        /// <summary>Sets weight and colour; the callers leave the style unchanged (-1).</summary>
        public static void SetLineWeightColorStyle(Element e, int weight, int color, int style)
        {
            e.Weight = weight;
            e.Color = color;
        }
    }

    public static class KSJTwoDElementUtil
    {
        public static Element CreateLineElement2(DPoint3d start, DPoint3d end, DgnModel model) => Element.CreateLine(model, start, end);
    }

    public static class DgnFileUtil
    {
        public static List<DgnModel> GetFileAllModel(DgnFile file) => file.Models.ToList();

        /// <summary>Opens a design file (the active one when it is that path) read-write; it is saved on Dispose.</summary>
        public class KSJUOpenDgnFile : IDisposable
        {
            public DgnFile DgnFile { get; }

            public KSJUOpenDgnFile(string path, DgnFileOpenMode mode)
            {
                var active = Session.Instance.GetActiveDgnFile();
                DgnFile = string.Equals(active.GetFileName(), Path.GetFullPath(path), StringComparison.Ordinal)
                    ? active : DgnFile.Open(path);
            }

            public void Dispose() => DgnFile.Save();
        }
    }

    public static class MSUtil
    {
        /// <summary>A copy of the element for the target model (new id on AddToModel; not added).</summary>
        public static Element Clone(Element source, DgnModel targetModel) => source.CopyTo(targetModel);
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
            => e.LevelName == null ? null : new KSJLevel { Name = e.LevelName };
    }
}

namespace KSJ.SDK.PlatformNET.Enum
{
    public static class KSJEnumExtensions
    {
        /// <summary>The value's [Description].</summary>
        public static string GetDescrption(this System.Enum value)
            => ((System.ComponentModel.DescriptionAttribute)System.Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()),
                typeof(System.ComponentModel.DescriptionAttribute))).Description;
    }
}
