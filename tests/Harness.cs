// Shared test set-up: a site in the database, data files, the host program, and answers to dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Host;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Harness
{
    public static string NewCode(string p) => p + Guid.NewGuid().ToString("N").Substring(0, 10);

    static KeyinHost host;
    /// <summary>Runs key-in lines through the host program's dispatch (opened once per run).</summary>
    public static void Run(params string[] lines)
    {
        host ??= new KeyinHost(Path.Combine(Path.GetTempPath(), NewCode("start") + ".dgn"));
        foreach (var line in lines) host.Execute(line);
    }

    /// <summary>Makes a project and a site of that type active; returns the site code.</summary>
    public static string Site(string type, string start = "DK0+000", string end = "DK0+340")
    {
        string project = NewCode("P"), site = NewCode("S");
        Assert.Equal(1, new project { project_code = project, project_name = "项目" }.Add());
        Assert.Equal(1, new rail_point { rail_point_code = site, project_code = project, rail_point_name = "站" + site,
            rail_point_type = type, start_station = start, end_station = end }.Add());
        ProjectManager.Instance.ActiveProjectCode = project;
        ProjectManager.Instance.ActiveRailPointCode = site;
        return site;
    }

    /// <summary>
    /// A route of the site, 340 m: line 100, spiral 40, arc 60 (R 500), spiral 40, line 100, all
    /// to the right, from (0,0) heading for its first intersection point on the X axis, start
    /// station DK0+000, one chainage break DK200 = DK250, and a 2 % grade up to DK0+100.
    /// </summary>
    public static route Route(string site, string name = null, int? trackNo = null, double startY = 0)
    {
        var r = new route { route_code = NewCode("R"), project_code = ProjectManager.Instance.ActiveProjectCode, rail_point_code = site,
            track_no = trackNo, route_name = name ?? NewCode("线"), start_station = "DK0+000", start_x = 0, start_y = startY,
            start_elevation = 100, last_straight_len = 100 };
        Assert.Equal(1, r.Add());
        foreach (var (type, length, radius) in new[] { ("l", 100.0, 0.0), ("s", 40, 0), ("a", 60, 500), ("s", 40, 0), ("l", 100, 0) })
            Assert.Equal(1, new route_block { route_block_code = NewCode("B"), route_code = r.route_code, block_type = type,
                block_length = length, block_radius = radius, block_direction = "r" }.Add());
        Assert.Equal(1, new route_jd { route_jd_code = NewCode("J"), route_code = r.route_code, jd_no = 1, jd_x = 170, jd_y = startY,
            circular_radius = 500, circular_len = 60, pre_trans_len = 40, post_trans_len = 40, curve_dir = "r" }.Add());
        Assert.Equal(1, new route_dl { route_dl_code = NewCode("D"), route_code = r.route_code, no = 1, pre_station = "DK200", post_station = "DK250" }.Add());
        Assert.Equal(1, new route_slope { route_slope_code = NewCode("G"), route_code = r.route_code, no = 1, station = "DK0+100",
            length = 100, radius = 0, slope = 2 }.Add());
        return r;
    }

    /// <summary>Runs a file-creating key-in and accepts its dialog with the models it checks.</summary>
    public static void CreateFile(string keyin) => Answer(() => Run("EBDPSCmd " + keyin), f => ((IButtonControl)f.AcceptButton).PerformClick());

    /// <summary>Runs the action, answering each dialog it opens: a message box is closed and its text collected.</summary>
    public static List<string> Answer(Action run, Action<Form> answerForm = null)
    {
        var messages = new List<string>();
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList().Where(f => f.Modal))
            {
                if (answerForm != null && f.AcceptButton != null && !f.GetType().Name.Contains("MessageBox")) answerForm(f);
                else { messages.Add(MessageText(f)); f.DialogResult = DialogResult.OK; }
            }
        };
        timer.Start();
        try { run(); } finally { timer.Dispose(); }
        return messages;
    }

    /// <summary>The message of Mono's message box form (its msgbox_text field), else the form's title.</summary>
    static string MessageText(Form f) =>
        f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(f) as string ?? f.Text;

    /// <summary>Writes a file under the data folder (Templates/ or Dgnlib/).</summary>
    public static string DataFile(string relative, string text)
    {
        string path = Path.Combine(EBDSystem.Instance.DataPath, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return Path.GetFileName(path);
    }

    public static string ActiveFile => Session.Instance.GetActiveDgnFile().GetFileName();
    public static List<Element> Elements => Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList();
    public static LinearEntity2dInPlan Alignment(string name) => CivilStore.Data(Session.Instance.GetActiveDgnFile()).FindAlignment(name);
}
