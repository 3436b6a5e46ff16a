// Key-ins that export and clear a route in the database, and turn folders of design files into meshes.
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using milavan.BIMDesign.DB;
using Xunit;
using static Harness;

/// <summary>
/// Each test runs key-ins through the harness, then reads the database or the written design files
/// back.
/// </summary>
public class ToolKeyinTests
{
    /// <summary>
    /// Fetches every row of T whose route_code equals code, with the code spliced into the filter
    /// text.
    /// </summary>
    static List<T> Rows<T>(string code) where T : TableBase<T>, new() => TableBase<T>.GetList(new T().GetList($"route_code = '{code}'"));

    [Fact]
    public void RouteExportMeshWritesTheAlignmentBackAndRouteClearMeshDeletesTheFilesRoute()
    {
        string site = Site("线路");
        var r = Route(site);
        CreateFile("CreateRouteFile");
        // The export key-in is answered with the point 50,1, one unit beside the alignment's
        // straight start.
        Run("EBDPSCmd RouteToMesh", "EBDPSCmd RouteExportMesh", "XY=50,1");

        // The export adds a route row with a new code at the same site, so the single row whose
        // code differs from r's is the exported one.
        var e = TableBase<route>.GetList(new route().GetList($"rail_point_code = '{site}' and route_code <> '{r.route_code}'")).Single();
        Assert.Equal((r.route_name, "DK0+000", 0.0, 0.0, 100.0, 100.0),
            (e.route_name, e.start_station, e.start_x, e.start_y, e.start_elevation, e.last_straight_len));
        var jd = Rows<route_jd>(e.route_code).Single();
        Assert.Equal((1, "r", 40.0, 60.0, 500.0, 40.0), (jd.jd_no, jd.curve_dir, jd.pre_trans_len, jd.circular_len, jd.circular_radius, jd.post_trans_len));
        Assert.InRange(jd.jd_x.Value, 170.17, 170.19); // the data's 170 rounds 100 + (R + p) tan(α/2) + q = 170.18
        Assert.Equal(0, jd.jd_y.Value, 6);
        var dl = Rows<route_dl>(e.route_code).Single();
        Assert.Equal((1, "DK200", "DK250"), (dl.no, dl.pre_station, dl.post_station));
        var g = Rows<route_slope>(e.route_code).Single();
        Assert.Equal((1, "DK0+100", 100.0, 0.0), (g.no, g.station, g.length, g.radius));
        // Compared to 9 decimals, so the rise must come back as 2 to within 1e-9.
        Assert.Equal(2, g.slope.Value, 9);

        // Clearing removes the active file's route r together with its JD, DL and slope rows,
        // while the exported route stays.
        Run("EBDPSCmd RouteClearMesh");
        Assert.False(new route().Exists(r.route_code));
        Assert.Empty(Rows<route_jd>(r.route_code));
        Assert.Empty(Rows<route_dl>(r.route_code));
        Assert.Empty(Rows<route_slope>(r.route_code));
        Assert.True(new route().Exists(e.route_code));
    }

    [Fact]
    public void BatchToMeshTurnsElementsIntoMeshCellsAndIsPlaceDeckTakesSubfolders()
    {
        // Called for its effect; the returned code is unused.
        Site("线路");
        string dir = Path.Combine(Path.GetTempPath(), NewCode("batch"));
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        const string model = "<DgnFile><Model Name=\"M\" Is3d=\"true\"><Element Type=\"LineString\" Points=\"0,0,0 1,0,0 1,1,0\"/>" +
            "<Element Type=\"Line\" Points=\"0,0,0 5,0,0\"/><Element Type=\"CellHeader\" CellName=\"C\"><Element Type=\"Text\" Text=\"T\" Points=\"0,0,0 1,0,0 1,1,0 0,1,0\"/>" +
            "</Element><Element Type=\"MeshHeader\" Points=\"0,0,0 2,0,0 2,2,0\"/></Model></DgnFile>";
        string top = Path.Combine(dir, "a.dgn"), sub = Path.Combine(dir, "sub", "b.dgnlib");
        File.WriteAllText(top, model);
        File.WriteAllText(sub, model);

        Run("EBDPSCmd BatchToMesh", "FilePath=" + dir, "IsPlaceDeck=false", "XY=0,0");
        var els = DgnFile.Open(top).Models.Single().Elements;
        // The top file now holds one mesh followed by three cells named after model M, each
        // wrapping a single child; one of those children stays a Line.
        Assert.Equal(new[] { "MeshHeader", "CellHeader", "CellHeader", "CellHeader" }, els.Select(x => x.ElementType.ToString()));
        Assert.All(els.Skip(1), c => Assert.Equal("M", c.CellName));
        Assert.Equal(new[] { "MeshHeader", "Line", "MeshHeader" }, els.Skip(1).Select(c => c.Children.Single().ElementType.ToString()));
        // With IsPlaceDeck=false the subfolder's file is left exactly as written.
        Assert.Equal(model, File.ReadAllText(sub));

        Run("EBDPSCmd BatchToMesh", "FilePath=" + dir, "IsPlaceDeck=true", "XY=0,0");
        // With IsPlaceDeck=true the subfolder is processed too, leaving three cells named M in its
        // file.
        Assert.Equal(3, DgnFile.Open(sub).Models.Single().Elements.Count(x => x.CellName == "M"));
    }
}
