// Key-ins that build alignments and sleepers, run through the host program as a user would.
using System;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.PreStation;
using Xunit;
using static Harness;

/// <summary>
/// Each test seeds rows, asserting that each Add reports 1, makes a file with CreateFile, runs
/// key-ins and then inspects the active file.
/// </summary>
public class RouteKeyinTests
{
    [Fact]
    public void RouteToMeshBuildsTheAlignmentWithOutlinesAndLabels()
    {
        string site = Site("线路");
        var r = Route(site);
        // Only a start station and a length are given; the asserts below expect a cell named 一号桥
        // and a text DK0+050 for this bridge.
        Assert.Equal(1, new bridge { bridge_code = NewCode("Q"), rail_point_code = site, route_code = r.route_code, name = "一号桥",
            start_station = "DK0+050", length = 30 }.Add());
        // JD 1 stored after a JD 2 row: the start still heads for JD 1.
        var jd1 = route_jd.GetList(new route_jd().GetList($"route_code = '{r.route_code}'")).Single();
        // Re-adding the same row after the JD 2 row keeps its code and values, so only the stored
        // order changes.
        Assert.True(new route_jd().Delete(jd1.route_jd_code));
        Assert.Equal(1, new route_jd { route_jd_code = NewCode("J"), route_code = r.route_code, jd_no = 2, jd_x = 300, jd_y = 100 }.Add());
        Assert.Equal(1, jd1.Add());
        // A chainage break with a decimal back station.
        var dl = route_dl.GetList(new route_dl().GetList($"route_code = '{r.route_code}'")).Single();
        Assert.True(new route_dl().Delete(dl.route_dl_code));
        // Without a '+', this back station must read as 200.5; the ahead value 250 comes from the
        // row's unchanged post station.
        dl.pre_station = "DK200.5";
        Assert.Equal(1, dl.Add());
        // A site of the project beyond the route's end: neither outline nor label.
        Assert.Equal(1, new rail_point { rail_point_code = NewCode("S"), project_code = r.project_code, rail_point_name = "乙站",
            rail_point_type = "线路", start_station = "DK10+000", end_station = "DK10+100" }.Add());
        CreateFile("CreateRouteFile");
        Run("EBDPSCmd RouteToMesh");

        var a = Alignment(r.route_name);
        // Direction 0 means the start leaves along +X toward JD 1, not toward (300,100), which
        // from the origin would give about 0.32 rad.
        Assert.Equal(0, a.BaseGeometry.Direction, 6);
        Assert.DoesNotContain(Elements, e => e is TextElement t && t.Text == "乙站");
        Assert.Equal(340, a.BaseGeometry.Length, 6);
        var eq = Assert.Single(a.StationingEntity.Equations);
        Assert.Equal((200.5, 250.0), (eq.Back, eq.Ahead));
        // The profile starts at 100 and rises 2 %, so at 100 m the elevation is 100 + 0.02 × 100 =
        // 102.
        Assert.Equal(102, a.ElevationAt(100), 6);
        var end = a.BaseGeometry.EndPoint.Coordinates;
        Assert.True(end.Y < -20 && end.X > 280, $"the curve turns right: {end.X},{end.Y}");
        Assert.Contains(Elements, e => e is CellHeaderElement c && c.CellName == "一号桥");
        Assert.Contains(Elements, e => e is TextElement t && t.Text == "DK0+050");
    }

    [Fact]
    public void ChainageLabelsWithTheSameMidpointCompareEqualAndSort()
    {
        // The same StartDis 10 and EndDis 20 give every label the midpoint 15, so all comparisons
        // between them are ties.
        var labels = Enumerable.Range(0, 17).Select(i => new ImprtRouteModelCommand.PaiXuData { Text = "涵洞" + i, StartDis = 10, EndDis = 20 }).ToList();
        Assert.Equal(0, labels[0].CompareTo(labels[0]));
        // List.Sort handles up to 16 items by insertion sort alone; 17 sends it down its
        // partitioning path, where a comparer that breaks ties inconsistently can make it throw.
        labels.Sort();
        Assert.Equal(17, labels.Count);
    }

    [Fact]
    public void TrackSleeperToMeshPlacesSleepersAlongStationAndSectionSites()
    {
        string lib = DataFile("Dgnlib/sleeper.dgnlib", "<DgnFile><Model Name=\"Cells\" Is3d=\"true\"><Element Type=\"CellHeader\" CellName=\"SLP\">" +
            "<Element Type=\"LineString\" Points=\"-1.3,0,0 1.3,0,0\"/></Element></Model></DgnFile>");
        // A station: records on its routes, read on their reference track; the route file is referenced.
        string site = Site("Station");
        var r = Route(site);
        CreateFile("CreateRouteFile");
        Run("EBDPSCmd RouteToMesh");
        // Read before the next CreateFile changes the active file, so the route file can later be
        // attached by path.
        string routeFile = ActiveFile;
        Assert.Equal(1, new track_sleeper { track_sleeper_code = NewCode("T"), rail_point_code = site, route_code = r.route_code, name = "站轨枕" }.Add());
        Assert.Equal(1, new track_sleeper_station { track_sleeper_station_code = NewCode("TS"), rail_point_code = site, route_code = r.route_code,
            station_refer_track = r.route_code, start_station = "DK0+010", end_station = "DK0+020", sleeper_model_name = lib,
            sleeper_drawing_number = "SLP", sleeper_spacing = 0.6 }.Add());
        CreateFile("CreateSleeperFile");
        Run("REFERENCE ATTACH " + routeFile, "EBDPSCmd TrackSleeperToMesh");
        // DK0+010 to DK0+020 is 10 m; at 0.6 spacing that holds 16 whole gaps (9.6 m), so 16 + 1 =
        // 17 sleepers.
        Assert.Equal(17, Elements.Count(e => e is CellHeaderElement c && c.CellName == "SLP"));

        // A section: the one sleeper record of the active file, by the distances of its stations.
        site = Site("线路");
        r = Route(site);
        CreateFile("CreateRouteFile");
        Run("EBDPSCmd RouteToMesh");
        routeFile = ActiveFile;
        // Here the track_sleeper row itself carries the range, spacing and cell; 3 m at 0.6
        // spacing is 5 gaps, so 6 sleepers.
        Assert.Equal(1, new track_sleeper { track_sleeper_code = NewCode("T"), rail_point_code = site, route_code = r.route_code, name = "区间轨枕",
            start_station = "DK0+100", end_station = "DK0+103", sleeper_model_name = lib, sleeper_drawing_number = "SLP", sleeper_spacing = 0.6 }.Add());
        CreateFile("CreateSleeperFile");
        Run("REFERENCE ATTACH " + routeFile, "EBDPSCmd TrackSleeperToMesh");
        var sleepers = Elements.Where(e => e is CellHeaderElement c && c.CellName == "SLP").ToList();
        Assert.Equal(6, sleepers.Count);
        // The profile gives 102 at station 100 and 102.06 at station 103; the asserted range
        // widens that by 0.01 on each side.
        Assert.All(sleepers, s => Assert.InRange(s.Points.Concat(s.Children.SelectMany(c => c.Points)).Average(p => p.Z), 101.99, 102.07));
    }

    [Fact]
    public void StationTrackKeyinBuildsOneAlignmentPerTrack()
    {
        string site = Site("Station");
        // Two tracks of one station site, the second given startY 5; each must get its own
        // alignment, named after its route.
        var tracks = new[] { Route(site, "1道", 1), Route(site, "2道", 2, startY: 5) };
        CreateFile("CreateDaoChaFile");
        Run("EBDPSCmd building_story_surfaceToMesh");
        Assert.All(tracks, t => Assert.Equal(340, Alignment(t.route_name).BaseGeometry.Length, 6));
    }
}
