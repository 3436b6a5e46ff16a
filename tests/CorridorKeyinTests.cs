// Key-ins that build corridors (subgrade, track rail) on the alignments of a referenced route file.
using System;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.DB;
using Xunit;
using static Harness;

public class CorridorKeyinTests
{
    /// <summary>A template library: T1 a 6 m wide triangle, T2 an 8 m wide one (component C).</summary>
    static string Library() => DataFile("Templates/" + NewCode("tl") + ".itl", "<TemplateLibrary>" +
        "<Template Name=\"T1\"><Point Name=\"L\" X=\"-3\" Y=\"0\"/><Point Name=\"R\" X=\"3\" Y=\"0\"/><Point Name=\"B\" X=\"0\" Y=\"-1\"/><Component Name=\"C\" Vertices=\"L R B\"/></Template>" +
        "<Template Name=\"T2\"><Point Name=\"L\" X=\"-4\" Y=\"0\"/><Point Name=\"R\" X=\"4\" Y=\"0\"/><Point Name=\"B\" X=\"0\" Y=\"-1\"/><Component Name=\"C\" Vertices=\"L R B\"/></Template></TemplateLibrary>");

    /// <summary>A route of the site with its alignment built in its own route file; returns the route and that file.</summary>
    static (route, string) RouteFile(string site, double y = 0)
    {
        var r = Route(site, startY: y);
        CreateFile("CreateRouteFile");
        Run("EBDPSCmd RouteToMesh");
        return (r, ActiveFile);
    }

    static Corridor Cor(string name) => Assert.Single(CivilStore.Data(Session.Instance.GetActiveDgnFile()).Corridors, c => c.Name == name);

    static Element Mesh(Corridor c, string surface) => c.SurfaceEntityNameSet.Items.Single(s => s.Name == surface).Mesh;

    /// <summary>Creates the discipline file, references the route files and runs the import.</summary>
    static void Import(string createKeyin, string importKeyin, params string[] routeFiles)
    {
        CreateFile(createKeyin);
        Run(routeFiles.Select(f => "REFERENCE ATTACH " + f).Append("EBDPSCmd " + importKeyin).ToArray());
    }

    [Fact]
    public void SubgradeToMeshBuildsACorridorPerStationRouteWithTransitionsAndTheSectionSubgrade()
    {
        string lib = Library(), site = Site("Station");
        var (r1, f1) = RouteFile(site);
        var (r2, f2) = RouteFile(site, 5);
        Assert.Equal(1, new subgrade { subgrade_code = NewCode("SG"), rail_point_code = site, name = "站路基" }.Add());
        void Row(route r, string s, string e, int transition, string t) => Assert.Equal(1, new subgrade_station { subgrade_station_code = NewCode("SS"),
            rail_point_code = site, route_code = r.route_code, station_refer_track = r.route_code, start_station = s, end_station = e,
            is_transition = transition, itl_name = lib, section_drawing_number = t }.Add());
        // The routes' rows interleaved; each route's transition starts off the first drop's end: r1 by 0.005, r2 by 0.5.
        foreach (var r in new[] { r1, r2 }) Row(r, "DK0+010", "DK0+050", 0, "T1");
        Row(r1, "DK0+050.005", "DK0+060", 1, "T1");
        Row(r2, "DK0+050.5", "DK0+060", 1, "T1");
        foreach (var r in new[] { r1, r2 }) Row(r, "DK0+060", "DK0+100", 0, "T2");
        // A row of r1 read on a track that is not in the model: no drop, and the rest is built.
        Assert.Equal(1, new subgrade_station { subgrade_station_code = NewCode("SS"), rail_point_code = site, route_code = r1.route_code,
            station_refer_track = NewCode("none"), start_station = "DK0+200", end_station = "DK0+220", is_transition = 0, itl_name = lib, section_drawing_number = "T1" }.Add());
        Import("CreateSubgradeFile", "SubgradeToMesh", f1, f2);

        Corridor c1 = Cor(r1.route_name + "路基"), c2 = Cor(r2.route_name + "路基");
        Assert.Equal(new[] { (10.0, 50.0), (60.0, 100.0) }, c1.Drops.Select(d => (Math.Round(d.Start, 6), Math.Round(d.End, 6))).OrderBy(x => x));
        Assert.Equal(2, c2.Drops.Count);
        // r1: two drops and the transition between them (from x 50 to 60, widening 3 → 4 m); r2: no transition.
        Assert.Equal(3, c1.SurfaceEntityNameSet.Items.Count);
        Assert.Equal(2, c2.SurfaceEntityNameSet.Items.Count);
        var joint = Mesh(c1, "C_3").Points;
        Assert.All(joint, p => Assert.InRange(p.X, 49.99, 60.01));
        Assert.Equal(4, joint.Max(p => p.Y), 6);
        Assert.Equal(5, Elements.OfType<MeshHeaderElement>().Count());

        // A section: the subgrade of the active file, its stations read on its route (DK0+300 lies 250 m along, past the break DK200 = DK250).
        site = Site("线路");
        var (rs, fs) = RouteFile(site);
        Assert.Equal(1, new subgrade { subgrade_code = NewCode("SG"), rail_point_code = site, route_code = rs.route_code, name = "区间路基",
            start_station = "DK0+010", end_station = "DK0+300", itl_name = lib, section_drawing_number = "T1" }.Add());
        Import("CreateSubgradeFile", "SubgradeToMesh", fs);
        var c = Cor("区间路基");
        Assert.Equal((10.0, 250.0), c.Drops.Select(d => (d.Start, d.End)).Single());
        Assert.NotNull(Mesh(c, "C_1"));
    }

    [Fact]
    public void TrackRailToMeshBuildsACorridorPerStationRouteAndTheSectionRail()
    {
        string lib = Library(), site = Site("Station");
        var (r1, f1) = RouteFile(site);
        var (r2, f2) = RouteFile(site, 5);
        Assert.Equal(1, new track_rail { track_rail_code = NewCode("TR"), rail_point_code = site, name = "站钢轨" }.Add());
        foreach (var (r, s, e) in new[] { (r1, "DK0+010", "DK0+050"), (r2, "DK0+020", "DK0+040"), (r1, "DK0+060", "DK0+100") })
            Assert.Equal(1, new track_rail_station { track_rail_station_code = NewCode("RS"), rail_point_code = site, route_code = r.route_code,
                station_refer_track = r1.route_code, start_station = s, end_station = e, itl_name = lib, section_drawing_number = "T1" }.Add());
        Import("CreateTraclRailFile", "TrackRailToMesh", f1, f2);

        Assert.Equal(2, Cor(r1.route_name + "钢轨").Drops.Count);
        var c2 = Cor(r2.route_name + "钢轨");
        Assert.Equal(20, c2.Drops.Single().Start, 6);
        // r2's rail is measured on r1, 5 m beside it: its surface lies along r2.
        Assert.All(Mesh(c2, "C_1").Points, p => Assert.InRange(p.Y, 1.9, 8.1));

        site = Site("线路");
        var (rs, fs) = RouteFile(site);
        Assert.Equal(1, new track_rail { track_rail_code = NewCode("TR"), rail_point_code = site, route_code = rs.route_code, name = "区间钢轨",
            start_station = "DK0+100", end_station = "DK0+300", itl_name = lib, section_drawing_number = "T2" }.Add());
        Import("CreateTraclRailFile", "TrackRailToMesh", fs);
        var c = Cor("区间钢轨");
        Assert.Equal((100.0, 250.0), c.Drops.Select(d => (d.Start, d.End)).Single());
        Assert.NotNull(Mesh(c, "C_1"));
    }
}
