// Key-ins that create a site's discipline files, and the checks the key-ins make first.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using Xunit;
using static Harness;

public class FileKeyinTests
{
    /// <summary>
    /// Adds one row to the table for the given type and returns Add's count, which is 1 when
    /// written. railway_station uses route rows with track_no set to the code's length, and any
    /// unlisted type, TrackSleeper in the theory, falls to track_sleeper.
    /// </summary>
    static int AddRow(CivilTypes type, string code, string site, string name) => type switch
    {
        CivilTypes.Route => new route { route_code = code, rail_point_code = site, route_name = name }.Add(),
        CivilTypes.railway_station => new route { route_code = code, rail_point_code = site, route_name = name, track_no = code.Length }.Add(),
        CivilTypes.Subgrade => new subgrade { subgrade_code = code, rail_point_code = site, name = name }.Add(),
        CivilTypes.Bridge => new bridge { bridge_code = code, rail_point_code = site, name = name }.Add(),
        CivilTypes.Tunnel => new tunnel { tunnel_code = code, rail_point_code = site, name = name }.Add(),
        CivilTypes.TrackRail => new track_rail { track_rail_code = code, rail_point_code = site, name = name }.Add(),
        _ => new track_sleeper { track_sleeper_code = code, rail_point_code = site, name = name }.Add(),
    };

    /// <summary>
    /// Reads the dialog's mModelBases field by reflection: the models it offers, each with its
    /// Created flag.
    /// </summary>
    static List<milavanModelBase> Offered(Form f) => (List<milavanModelBase>)f.GetType().GetField("mModelBases").GetValue(f);

    /// <summary>
    /// Each case pairs a file-creating key-in with the civil type its files are recorded under;
    /// CreateTraclRailFile is the key-in's name as it stands.
    /// </summary>
    [Theory]
    [InlineData("CreateRouteFile", CivilTypes.Route)]
    [InlineData("CreateSubgradeFile", CivilTypes.Subgrade)]
    [InlineData("CreateBridgeFile", CivilTypes.Bridge)]
    [InlineData("CreateTunnelFile", CivilTypes.Tunnel)]
    [InlineData("CreateTraclRailFile", CivilTypes.TrackRail)]
    [InlineData("CreateSleeperFile", CivilTypes.TrackSleeper)]
    [InlineData("CreateDaoChaFile", CivilTypes.railway_station)]
    public void CreateFileRecordsAndCreatesTheCheckedModelsFilesAndOpensTheChosenOne(string keyin, CivilTypes type)
    {
        string site = Site("线路");
        var codes = new[] { NewCode("A"), NewCode("B") + "x" }; // a station track's number is its code's length: B is the later track
        foreach (var c in codes) Assert.Equal(1, AddRow(type, c, site, "模型" + c));
        // Both models are checked (no file yet); the second is selected.
        Answer(() => Run("EBDPSCmd " + keyin), f =>
        {
            // The accept button creates files for the checked models; the selected index picks
            // which created file is then opened.
            f.Controls.OfType<CheckedListBox>().Single().SelectedIndex = 1;
            ((IButtonControl)f.AcceptButton).PerformClick();
        });
        var files = NavRailPointObject.Get(site).GetNavFileObjectFromCivilType(type);
        // The second code is one character longer because of its extra x, so ordering by length
        // restores the order they were added in, whatever order the records come back in.
        Assert.Equal(codes, files.Select(n => n.milavanCode).OrderBy(c => c.Length));
        Assert.All(files, n => Assert.True(File.Exists(n.GetFullPath())));
        // The file left active is the one for the selected second model.
        Assert.Equal("模型" + codes[1] + ".dgn", Path.GetFileName(ActiveFile));

        // Run again: the models whose file is recorded show as created.
        List<milavanModelBase> offered = null;
        // Cancel closes the dialog without creating anything, and only the offered list is kept.
        Answer(() => Run("EBDPSCmd " + keyin), f => { offered = Offered(f); ((IButtonControl)f.CancelButton).PerformClick(); });
        Assert.Equal(2, offered.Count);
        Assert.All(offered, m => Assert.True(m.Created, m.Name));
    }

    [Fact]
    public void RailwaySiteOffersTheOneModelNamedAfterTheSite()
    {
        string site = Site("Railway"), code = NewCode("L");
        // The station row's subgrade_code names a subgrade that has no row yet.
        Assert.Equal(1, new subgrade_station { subgrade_station_code = NewCode("LS"), subgrade_code = code, rail_point_code = site,
            start_station = "DK0+100", end_station = "DK0+200" }.Add());
        CreateFile("CreateSubgradeFile");
        var row = new subgrade();
        row.GetModel(code);
        // The key-in is expected to create that row itself. It is named from the site name set by
        // Site, and it spans Site's default stations DK0+000 to DK0+340, not the station row's
        // DK0+100 to DK0+200.
        Assert.Equal(("站" + site + "路基", "DK0+000", "DK0+340", site), (row.name, row.start_station, row.end_station, row.rail_point_code));
        var file = Assert.Single(NavRailPointObject.Get(site).GetNavFileObjectFromCivilType(CivilTypes.Subgrade));
        Assert.Equal(code, file.milavanCode);
        Assert.Equal(file.GetFullPath(), ActiveFile);
        Assert.Equal(row.name + ".dgn", Path.GetFileName(ActiveFile));
    }

    [Fact]
    public void PackageFileIsCreatedRecordedAndOpenedOnce()
    {
        string site = Site("线路");
        Run("EBDPSCmd CreatePackageFile");
        var file = Assert.Single(NavRailPointObject.Get(site).GetNavFileObjectFromCivilType(CivilTypes.pipe));
        Assert.Equal(file.GetFullPath(), ActiveFile);
        // The name is the site name from Site, which is 站 followed by the code, plus 综合管线.
        Assert.Equal("站" + site + "综合管线.dgn", Path.GetFileName(ActiveFile));
        Assert.True(File.Exists(ActiveFile));

        string other = Path.Combine(Path.GetTempPath(), NewCode("other") + ".dgn");
        // After RD= opens an unrelated file, a second run must not record another package, and the
        // other file stays active.
        Run("RD=" + other, "EBDPSCmd CreatePackageFile");
        Assert.Single(NavRailPointObject.Get(site).GetNavFileObjectFromCivilType(CivilTypes.pipe));
        Assert.Equal(other, ActiveFile);
    }

    [Fact]
    public void KeyinChecksShowTheirMessages()
    {
        string site = Site("线路"), project = ProjectManager.Instance.ActiveProjectCode;
        // The site's bridge file, recorded, whose model is 2D.
        string relative = Path.Combine(project, site, "二维.dgn"), path = Path.Combine(EBDSystem.Instance.ProjectsPath, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The file's only model has Is3d false. Recording it as the site's bridge file makes the
        // file-type check pass for BridgeToMesh, so the 3D check is the one that answers.
        File.WriteAllText(path, "<DgnFile><Model Name=\"Default\" Is3d=\"false\"/></DgnFile>");
        Assert.Equal(1, new nav_file { nav_file_code = NewCode("N"), rail_point_code = site, civil_type = nameof(CivilTypes.Bridge),
            file_path = relative, milavan_code = NewCode("Q") }.Add());
        Run("RD=" + path);

        // Answer collects each message box's text; each key-in here must stop after exactly one
        // message.
        Assert.Equal(new[] { "请先激活三维模型在进行操作" }, Answer(() => Run("EBDPSCmd BridgeToMesh")));
        Assert.Equal(new[] { "当前文件不是【隧道】文件，请先打开【隧道】文件再继续操作！！！" }, Answer(() => Run("EBDPSCmd TunnelToMesh")));
        // XY=0,0 gives the running command a data point; the message expected then is the
        // empty-folder one.
        Assert.Equal(new[] { "文件夹路径不能为空" }, Answer(() => Run("EBDPSCmd BatchToMesh", "XY=0,0")));
        // An unknown site code makes the file key-in stop at its site check.
        ProjectManager.Instance.ActiveRailPointCode = NewCode("none");
        Assert.Equal(new[] { "当前工点为空" }, Answer(() => Run("EBDPSCmd CreateBridgeFile")));
        ProjectManager.Instance.ActiveProjectCode = NewCode("none");
        // With an unknown project code, the package key-in's message begins with that code in
        // brackets.
        Assert.StartsWith($"当前项目【{ProjectManager.Instance.ActiveProjectCode}】不存在", Assert.Single(Answer(() => Run("EBDPSCmd CreatePackageFile"))));
    }
}
