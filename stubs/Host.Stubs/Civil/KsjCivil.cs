// Stand-in for the KSJ SDK's civil layer: corridor, alignment and station tools, template
// libraries, alignment building (KsjJM) and station equations (KsjDl), and the civil helpers of
// KSJ.SDK.MstnNet. Corridor drop ranges are distances along the alignment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using KSJ.SDK.CivilSystem.ITL;

namespace KSJ.SDK
{
    public static class KSJApplication
    {
        public static IObjectSpace ActiveObjectSpace => CivilStore.ActiveObjectSpace;
    }
}

namespace KSJ.SDK.CivilSystem.ITL
{
    /// <summary>
    /// A cross-section template read from a template library file (the stand-in's XML):
    /// &lt;TemplateLibrary&gt;&lt;Template Name="T"&gt;&lt;Point Name="P1" X="-3" Y="0"/&gt;...
    /// &lt;Component Name="C" Vertices="P1 P2 P3"/&gt;...&lt;/Template&gt;&lt;/TemplateLibrary&gt;
    /// X is the offset (negative to the left), Y the height above the profile.
    /// </summary>
    public class ITLTemplate
    {
        public string name;
        public List<ITLPoint> Points = new List<ITLPoint>();
        public ITLComponents Components = new ITLComponents();

        public ITLPoint FindPoint(string name) => Points.FirstOrDefault(p => p.name == name);

        /// <summary>The named template of a library file; throws when the file or template is missing.</summary>
        internal static ITLTemplate Load(string libraryPath, string templateName)
        {
            if (!File.Exists(libraryPath)) throw new FileNotFoundException("Template library not found: " + libraryPath, libraryPath);
            var x = XDocument.Load(libraryPath).Descendants("Template").FirstOrDefault(t => (string)t.Attribute("Name") == templateName)
                ?? throw new ArgumentException("Template '" + templateName + "' not found in " + libraryPath);
            var inv = CultureInfo.InvariantCulture;
            var t = new ITLTemplate { name = templateName };
            t.Points.AddRange(x.Elements("Point").Select(p => new ITLPoint
            {
                name = (string)p.Attribute("Name"),
                x = double.Parse((string)p.Attribute("X"), inv),
                y = double.Parse((string)p.Attribute("Y"), inv),
            }));
            t.Components.Component.AddRange(x.Elements("Component").Select(c => new ITLComponent
            {
                name = (string)c.Attribute("Name"),
                Vertex = ((string)c.Attribute("Vertices")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => new ITLVertex { name = v }).ToList(),
            }));
            return t;
        }
    }

    public class ITLComponents
    {
        public List<ITLComponent> Component = new List<ITLComponent>();
    }

    /// <summary>A closed shape of the template, given by the names of its points in order.</summary>
    public class ITLComponent
    {
        public string name;
        public List<ITLVertex> Vertex = new List<ITLVertex>();
    }

    public class ITLVertex
    {
        public string name;
    }

    public class ITLPoint
    {
        public string name;
        public double x, y;
    }
}

namespace KSJ.SDK.CivilSystem.Factory
{
    /// <summary>A named feature definition; nothing is read from it.</summary>
    public class CivilFeatureFactory : IFeatureFactory
    {
        public static CivilFeatureFactory GetFeatureFactoryByNameAndDomainClass(IObjectSpace os, string featureName, Type domainClass)
            => new CivilFeatureFactory();
    }
}

namespace KSJ.SDK.CivilCorridor
{
    public static class CorridorTools
    {
        /// <summary>A new, empty corridor of that name along the alignment, in the model's file.</summary>
        public static Corridor NewCorridor(LinearEntity2dInPlan alignment, string corridorName, IObjectSpace os, GeometricModel model)
        {
            var c = new Corridor { Name = corridorName, Data = model.Data, AlignmentName = alignment.Name, Alignment = alignment };
            model.Data.Corridors.Add(c);
            return c;
        }

        /// <summary>
        /// Drops the named template of the library between two distances along the corridor's
        /// alignment: each component becomes a mesh surface "component_n", one section every interval.
        /// </summary>
        public static TemplateDrop AddCorridorDrop(Corridor corridor, string templateLibraryPath, string templateName,
            double start, double end, int interval, IObjectSpace os, GeometricModel model)
        {
            var drop = new TemplateDrop { Corridor = corridor, LibraryPath = templateLibraryPath, TemplateName = templateName, Start = start, End = end, Interval = interval };
            corridor.Sweep(drop.Template, null, start, end, interval);
            corridor.Drops.Add(drop);
            return drop;
        }

        public static List<TemplateDrop> GetCorridorAllDrop(Corridor corridor) => corridor.Drops.ToList();

        public static ITLTemplate GetTemplateFormDrop(TemplateDrop drop) => drop.Template;

        /// <summary>Joins two drops: the first one's template turns into the second's between the end of one and the start of the other.</summary>
        public static void GenerateTransitSegment1(TemplateDrop before, TemplateDrop after, IObjectSpace os, GeometricModel model)
            => before.Corridor.Sweep(before.Template, after.Template, before.End, after.Start, Math.Min(before.Interval, after.Interval));
    }

    public static class LinearEntityTools
    {
        /// <summary>The alignment of that name in the model's file or its references; null when none.</summary>
        public static LinearEntity2d GetLinearEntityFromName(string name, GeometricModel model) => model.Data.FindAlignment(name);

        /// <summary>Creates an alignment of that name with the given plan geometry in the model's file (start station 0 until set).</summary>
        public static LinearEntity2dInPlan CreateLinearEntity(LinearElement geometry, string name, IFeatureFactory featureFactory, IObjectSpace os, GeometricModel model)
        {
            var a = new LinearEntity2dInPlan { Name = name, BaseGeometry = geometry };
            model.Data.Alignments.Add(a);
            return a;
        }

        /// <summary>Removes the alignments of that name from the model's file (not from its references).</summary>
        public static void DeleteLinearEntity(string name, IObjectSpace os, GeometricModel model)
            => model.Data.Alignments.RemoveAll(a => a.Name == name);
    }

    public static class StationEquationTools
    {
        /// <summary>The corridor station of the station text: in the stand-in, its distance along the alignment (station equations applied).</summary>
        public static double GetStationFromStationString(LinearEntity2dInPlan alignment, string stationText)
            => alignment.StationingEntity.DistanceOf(stationText);

        /// <summary>The distance along the alignment of the station text (station equations applied).</summary>
        public static double GetDistanceFromStationString(LinearEntity2dInPlan alignment, string stationText)
            => alignment.StationingEntity.DistanceOf(stationText);

        /// <summary>Sets the start station (prefix and value) from text such as "DK12+345.6".</summary>
        public static void SetStartStation(LinearEntity2dInPlan alignment, string stationText)
        {
            StationingEntity.ParseStation(stationText, out string prefix, out double value);
            alignment.StationingEntity.StartPrefix = prefix;
            alignment.StationingEntity.StartStation = value;
        }
    }
}

namespace KSJ.SDK.CivilNet
{
    /// <summary>Builds a plan alignment from a start point and heading (radians, counter-clockwise from X) and its parts in order.</summary>
    public class KsjJM
    {
        readonly DPoint3d start;
        readonly double direction;
        readonly List<AlignmentPart> parts = new List<AlignmentPart>();

        public KsjJM(DPoint3d startPoint, double startDirection) { start = startPoint; direction = startDirection; }

        public void AddLine(double length, double unused, bool flag) => parts.Add(new AlignmentPart { Kind = 'l', Length = length });

        public void AddArc(double radius, double length, Hand direction, double unused, bool flag)
            => parts.Add(new AlignmentPart { Kind = 'a', R1 = radius, Length = length, Hand = direction });

        /// <summary>A clothoid from startRadius to endRadius (0 = straight).</summary>
        public void AddSprial(double startRadius, double endRadius, double length, Hand direction, double unused, bool flag)
            => parts.Add(new AlignmentPart { Kind = 's', R1 = startRadius, R2 = endRadius, Length = length, Hand = direction });

        public LinearElement GetLinearElement() => LinearElement.FromParts(start, direction, parts);
    }

    /// <summary>Station equations of an alignment: added one by one, then set on it.</summary>
    public class KsjDl
    {
        readonly LinearEntity2dInPlan plan;
        readonly List<KsjDlData> data = new List<KsjDlData>();

        public KsjDl(LinearEntity2dInPlan plan, IObjectSpace os) { this.plan = plan; }

        public void AddEquation(KsjDlData equation) => data.Add(equation);

        /// <summary>Replaces the alignment's station equations by the added ones.</summary>
        public void SetEquation(bool flag1, bool flag2)
            => plan.StationingEntity.Equations = data.Select(d => new StationEquation
            { Back = d.BackStation, Ahead = d.AheadStation, BackPrefix = d.BackPrefix, AheadPrefix = d.AheadPrefix }).ToList();

        public class KsjDlData
        {
            internal double BackStation, AheadStation;
            internal string BackPrefix, AheadPrefix;

            public KsjDlData(double backStationNumber, double aheadStationNumber, string backPrefix, string aheadPrefix)
            {
                BackStation = backStationNumber; AheadStation = aheadStationNumber; BackPrefix = backPrefix; AheadPrefix = aheadPrefix;
            }
        }
    }

    public static class KSJPresentationEnabler
    {
        public static DgnModel GetActivePlanModelReference() => Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel();

        /// <summary>The mesh element of a surface's key.</summary>
        public static Element GetElementByObjectKey(ObjectKey key) => ((SurfaceEntity)key.Target).Mesh;
    }
}

namespace KSJ.SDK.MstnNet
{
    public static class AlignmentUtil
    {
        public static LinearEntity2d GetPlanEntityOfRoad(string roadName, GeometricModel model, bool flag) => model.Data.FindAlignment(roadName);

        /// <summary>The plan point at distance and offset (positive to the right), at the profile's elevation there.</summary>
        public static DPoint3d GetPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distanceAlong, double offset)
        {
            var p = alignment.BaseGeometry.GetPointAtDistanceOffset(distanceAlong, offset).Coordinates;
            return new DPoint3d(p.X, p.Y, alignment.ElevationAt(distanceAlong));
        }
    }

    public static class CorridorUtil
    {
        /// <summary>Removes the corridors of that name from the model's file, with their surfaces.</summary>
        public static void DeleteCorridor(LinearEntity2dInPlan alignment, string corridorName, IObjectSpace os, GeometricModel model)
        {
            foreach (var c in model.Data.Corridors.Where(c => c.Name == corridorName).ToList())
            {
                c.DeleteSurfaces();
                model.Data.Corridors.Remove(c);
            }
        }

        public static Corridor NewCorridor(LinearEntity2dInPlan alignment, string name, IObjectSpace os, GeometricModel model)
            => KSJ.SDK.CivilCorridor.CorridorTools.NewCorridor(alignment, name, os, model);

        public static TemplateDrop AddCorridorDrop2(Corridor c, string templateLibraryPath, string templateName,
            double startDistance, double endDistance, int interval, IObjectSpace os, GeometricModel model)
            => KSJ.SDK.CivilCorridor.CorridorTools.AddCorridorDrop(c, templateLibraryPath, templateName, startDistance, endDistance, interval, os, model);
    }

    public static class AlignmentDLUtil
    {
        /// <summary>Distance along for station text, station equations applied.</summary>
        public static double GetDisFromBreakS(LinearEntity2dInPlan alignment, string stationText) => alignment.StationingEntity.DistanceOf(stationText);
    }

    public static partial class KSJElementUtil
    {
        /// <summary>A line string (not added) through the linear element's polyline, for the model.</summary>
        public static Element LinerElementToMS(LinearElement geometry, DgnModel model) => Element.CreateLineString(model, geometry.Points);
    }
}

namespace KSJ.SDK.MstnCommon.RoadwayDesigner
{
    public static class EntityLookupHelpers
    {
        /// <summary>All alignments visible in the model's file (its own, then its references').</summary>
        public static List<LinearEntity2dInPlan> GetLinearEntity2dInPlans(GeometricModel model, IObjectSpace os, bool flag)
            => model.Data.AllAlignments().ToList();
    }
}
