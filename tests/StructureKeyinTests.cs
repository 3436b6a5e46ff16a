// Key-ins that build bridges and tunnels on a referenced route file, run through the host program as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.DB;
using Xunit;
using static Harness;

/// <summary>
/// Structure files attach a route file built first; the X values asserted below read as stations
/// because the route starts at the origin heading along +X.
/// </summary>
public class StructureKeyinTests
{
    /// <summary>
    /// Returns the path while the route file is still active; callers keep it because the next
    /// CreateFile makes another file active.
    /// </summary>
    static string RouteFile(string site, out route r)
    {
        r = Route(site);
        CreateFile("CreateRouteFile");
        Run("EBDPSCmd RouteToMesh");
        return ActiveFile;
    }

    /// <summary>
    /// Single throws unless exactly one corridor of the active file has the name, so a missing or
    /// duplicated structure fails the test here.
    /// </summary>
    static Corridor Corridor(string name) => CivilStore.Data(Session.Instance.GetActiveDgnFile()).Corridors.Single(c => c.Name == name);
    /// <summary>
    /// Like Corridor, this fails unless exactly one surface of that corridor has the name; callers
    /// pass names such as 梁体_1.
    /// </summary>
    static List<DPoint3d> Surface(string corridor, string name) => Corridor(corridor).SurfaceEntityNameSet.Items.Single(s => s.Name == name).Mesh.Points;
    /// <summary>
    /// Rounding to 3 decimals and sorting lets the asserts compare exact lists regardless of
    /// placement order and tiny float error.
    /// </summary>
    static IEnumerable<double> PierXs() => Elements.Where(e => e is CellHeaderElement c && c.CellName == "PIER").Select(e => Math.Round(e.Origin.X, 3)).OrderBy(x => x);

    [Fact]
    public void BridgeToMeshBuildsDecksAndPiersWithTheHalfMetreEndRule()
    {
        // A box section 12 wide at the top, 6 at the bottom and 3 deep, built as the single
        // component 梁体.
        string deck = DataFile("Templates/bridge.xml", "<TemplateLibrary><Template Name=\"箱梁\"><Point Name=\"A\" X=\"-6\" Y=\"0\"/><Point Name=\"B\" X=\"6\" Y=\"0\"/>" +
            "<Point Name=\"C\" X=\"3\" Y=\"-3\"/><Point Name=\"D\" X=\"-3\" Y=\"-3\"/><Component Name=\"梁体\" Vertices=\"A B C D\"/></Template></TemplateLibrary>");
        string piers = DataFile("Dgnlib/pier.dgnlib", "<DgnFile><Model Name=\"Cells\" Is3d=\"true\"><Element Type=\"CellHeader\" CellName=\"PIER\">" +
            "<Element Type=\"LineString\" Points=\"0,-1,-10 0,1,-10 0,1,0 0,-1,0\"/></Element></Model></DgnFile>");
        // A line site: every bridge_station row of the site, on its route; an end 0.3 past the last span gets no pier, one 1 m past does.
        string site = Site("线路");
        string routeFile = RouteFile(site, out var r);
        // This bridge row has no spans or templates; the pier list asserted below holds only piers
        // from the two bridge_station rows.
        Assert.Equal(1, new bridge { bridge_code = NewCode("Q"), rail_point_code = site, route_code = r.route_code, name = "线路桥" }.Add());
        foreach (var (name, start, spans, length) in new[] { ("甲桥", "DK0+000", "2*20", 40.3), ("乙桥", "DK0+050", "20+20", 41.0) })
            Assert.Equal(1, new bridge_station { bridge_station_code = NewCode("QS"), rail_point_code = site, route_code = r.route_code,
                station_refer_track = r.route_code, name = name, start_station = start, span_expression = spans, length = length,
                super_itl_name = deck, super_section_drawing_number = "箱梁", sub_model_name = piers, sub_drawing_number = "PIER" }.Add());
        CreateFile("CreateBridgeFile");
        Run("REFERENCE ATTACH " + routeFile, "EBDPSCmd BridgeToMesh");
        // 甲桥: 2*20 from 0 gives piers at 0, 20 and 40, and its end at 40.3 is only 0.3 past, under
        // half a metre, so none there. 乙桥: 20+20 from 50 gives 50, 70 and 90, and its end at 91 is
        // 1 m past, so it gets one.
        Assert.Equal(new[] { 0, 20, 40, 50, 70, 90, 91.0 }, PierXs());
        // Decks still run the full length: 甲桥 reaches 40.3 and 乙桥 starts at 50.
        Assert.Equal(40.3, Surface("甲桥", "梁体_1").Max(p => p.X), 6);
        Assert.Equal(50, Surface("乙桥", "梁体_1").Min(p => p.X), 6);

        // Another site: the one bridge of the active file.
        site = Site("Station");
        routeFile = RouteFile(site, out r);
        // One span of 32 from DK0+020 gives piers at 20 and 52; the end at 52.4 is 0.4 past, so
        // there is no third pier, yet the deck still reaches 52.4.
        Assert.Equal(1, new bridge { bridge_code = NewCode("Q"), rail_point_code = site, route_code = r.route_code, name = "站桥",
            start_station = "DK0+020", span_expression = "32", length = 32.4, super_itl_name = deck, super_section_drawing_number = "箱梁",
            sub_model_name = piers, sub_drawing_number = "PIER" }.Add());
        CreateFile("CreateBridgeFile");
        Run("REFERENCE ATTACH " + routeFile, "EBDPSCmd BridgeToMesh");
        Assert.Equal(new[] { 20, 52.0 }, PierXs());
        Assert.Equal(52.4, Surface("站桥", "梁体_1").Max(p => p.X), 6);
    }

    [Fact]
    public void TunnelToMeshCutsTheLiningOnlyAtTrimmingCaverns()
    {
        // Walls and inner contours at ±5, ±4.5 and ±4, plus a small left cable trench.
        string itl = DataFile("Templates/tunnel.xml", "<TemplateLibrary><Template Name=\"单线\">" + string.Concat(new[] {
                ("A", -5, 0), ("B", -5, 6), ("C", 5, 6), ("D", 5, 0), ("E", -4.5, 0), ("F", -4.5, 5.5), ("G", 4.5, 5.5), ("H", 4.5, 0),
                ("I", -4, 0), ("J", -4, 5), ("K", 4, 5), ("L", 4, 0), ("M", -3.5, 0), ("N", -3.5, 0.6), ("O", -3, 0.6), ("P", -3, 0) }
            .Select(p => $"<Point Name=\"{p.Item1}\" X=\"{p.Item2}\" Y=\"{p.Item3}\"/>")) +
            "<Component Name=\"初支拱墙\" Vertices=\"A B C D\"/><Component Name=\"初支内轮廓\" Vertices=\"E F G H\"/><Component Name=\"二衬拱墙\" Vertices=\"E F G H\"/>" +
            "<Component Name=\"二衬内轮廓\" Vertices=\"I J K L\"/><Component Name=\"电缆沟_左\" Vertices=\"M N O P\"/></Template></TemplateLibrary>");
        // The cavern cell: its outer boundary reaches 1 m into the wall; its linings are cut by the inner contours.
        string lib = DataFile("Dgnlib/cavern.dgnlib", "<DgnFile><Model Name=\"Cells\" Is3d=\"true\"><Element Type=\"CellHeader\" CellName=\"HD\">" +
            "<Element Type=\"LineString\" Level=\"辅助洞室初支外边界\" Points=\"-8,-2,-0.5 1,2,4.5\"/>" +
            "<Element Type=\"LineString\" Level=\"辅助洞室初支支护\" Points=\"-8,-1.8,0 1,1.8,4.3\"/>" +
            "<Element Type=\"LineString\" Level=\"辅助洞室二次衬砌\" Points=\"-8,-1.5,0 1.2,1.5,4\"/></Element></Model></DgnFile>");
        string site = Site("线路");
        string routeFile = RouteFile(site, out var r);
        var t = new tunnel { tunnel_code = NewCode("T"), rail_point_code = site, route_code = r.route_code, name = "一号隧道",
            start_station = "DK0+010", end_station = "DK0+090", itl_name = itl, section_drawing_number = "单线" };
        Assert.Equal(1, t.Add());
        // Both caverns sit on the left, at stations 30 and 70; only the first has is_trim_tunnel
        // set.
        foreach (var (name, station, trim) in new[] { ("横洞1", "DK0+030", 1), ("横洞2", "DK0+070", 0) })
            Assert.Equal(1, new tunnel_cavern { tunnel_cavern_code = NewCode("C"), tunnel_code = t.tunnel_code, name = name, position = "L",
                station = station, Horizontal_dis = -5, vertical_dis = 0, is_trim_tunnel = trim, cavern_model_name = lib, cavern_drawing_number = "HD" }.Add());
        CreateFile("CreateTunnelFile");
        Run("REFERENCE ATTACH " + routeFile, "EBDPSCmd TunnelToMesh");

        // The wall's foot at that station (the profile rises 2 % from 100).
        bool At(DPoint3d p, double x, double y) => Math.Abs(p.X - x) < 1e-6 && Math.Abs(p.Y - y) < 1e-6 && Math.Abs(p.Z - 100 - 0.02 * x) < 1e-6;
        // Offsets 5 and 4.5 are the cavern-side faces of the outer wall and the second lining
        // wall; at 30 the trimming cavern must have removed the foot point, while at 70 the
        // non-trimming cavern must not.
        foreach (var (surface, y) in new[] { ("初支拱墙_1", 5.0), ("二衬拱墙_1", 4.5) })
        {
            Assert.DoesNotContain(Surface("一号隧道", surface), p => At(p, 30, y));
            Assert.Contains(Surface("一号隧道", surface), p => At(p, 70, y));
        }
        Assert.Equal(36, Surface("一号隧道", "二衬内轮廓_1").Count);
        // Each cavern keeps its lining parts, cut free of the tunnel's inner contours.
        var caverns = Elements.OfType<CellHeaderElement>().Where(c => c.CellName.StartsWith("横洞")).ToList();
        Assert.Equal(2, caverns.Count);
        Assert.All(caverns, c => Assert.Equal(2, c.Children.Count));
        // The non-trimming cavern is cut as well: every kept point lies beyond Y 5, outside the
        // tunnel's outer wall.
        Assert.All(caverns.SelectMany(c => c.Children).SelectMany(c => c.Points), p => Assert.True(p.Y > 5, $"{p.X},{p.Y}"));
    }
}
