// Tests of the maker's library on the real MariaDB (started by BIMDesign/DB/setup-db.sh).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using Xunit;

/// <summary>
/// Tests add rows under fresh codes from NewCode, so rows left by earlier runs cannot collide with
/// them.
/// </summary>
public class DbNavTests
{
    /// <summary>
    /// Appends the first 12 hex digits of a new GUID to the prefix; for example "rp" gives a
    /// 14-character code.
    /// </summary>
    static string NewCode(string p) => p + Guid.NewGuid().ToString("N").Substring(0, 12);

    /// <summary>
    /// Adds a route row with start_x 1.5 and asserts that Add reports one row written, then returns
    /// the row for later checks.
    /// </summary>
    static route Route(string code, string rp, string name = "R")
    {
        var r = new route { route_code = code, rail_point_code = rp, route_name = name, start_x = 1.5 };
        Assert.Equal(1, r.Add());
        return r;
    }

    [Fact]
    public void WhereTextIsAppendedAsGiven()
    {
        string rp = NewCode("rp"), a = rp + "a", b = rp + "b";
        // b is added before a, so getting a before b back can only come from the order by clause
        // in the where text.
        Route(b, rp); Route(a, rp);
        try
        {
            // There is no space before order by; the test expects the text to reach the query as
            // given. The static GetList then maps the DataSet to route objects, start_x included.
            var rows = route.GetList(new route().GetList($"rail_point_code = '{rp}'order by route_code"));
            Assert.Equal(new[] { a, b }, rows.Select(r => r.route_code));
            Assert.Equal(1.5, rows[0].start_x);
            // An empty where text is expected to return every row, read here straight from the
            // DataSet's first table.
            var all = new route().GetList("").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["route_code"]);
            Assert.Contains(a, all);
            Assert.Contains(b, all);
        }
        finally { new route().Delete(a); new route().Delete(b); }
    }

    [Fact]
    public void EmptyDataSetGivesEmptyList()
    {
        // An empty DataSet and a null one must both yield an empty list rather than throw.
        Assert.Empty(route.GetList(new DataSet()));
        Assert.Empty(route.GetList((DataSet)null));
    }

    [Fact]
    public void RowWithQuoteIsAddedFoundReadAndDeleted()
    {
        // The apostrophe in the code and in the name checks that such values survive Add, Exists,
        // GetModel and Delete.
        string code = NewCode("q'");
        var r = Route(code, "x", "O'Brien");
        Assert.Equal(0, r.Add()); // the code is taken
        var read = new route();
        Assert.True(read.Exists(code));
        // GetModel fills this instance's fields from the row with that code.
        read.GetModel(code);
        Assert.Equal("O'Brien", read.route_name);
        Assert.True(read.Delete(code));
        Assert.False(read.Exists(code));
    }

    [Fact]
    public void BlocksComeBackInInsertionOrder()
    {
        string rc = NewCode("rc"), prefix = NewCode("b");
        // Codes are added in the order 3, 1, 2, so a result sorted by code would fail: the list
        // must keep insertion order.
        var codes = new[] { "3", "1", "2" }.Select(n => prefix + n).ToList();
        foreach (var c in codes) Assert.Equal(1, new route_block { route_block_code = c, route_code = rc, block_type = "l", block_length = 10 }.Add());
        try { Assert.Equal(codes, route_block.GetList(new route_block().GetList($"route_code = '{rc}' ")).Select(b => b.route_block_code)); }
        finally { codes.ForEach(c => new route_block().Delete(c)); }
    }

    [Fact]
    public void NavFileRules()
    {
        string rp = NewCode("rp"), sg = NewCode("sg");
        Assert.Equal(1, new rail_point { rail_point_code = rp, project_code = rp, rail_point_name = "Site", rail_point_type = "Railway" }.Add());
        try
        {
            var site = NavRailPointObject.Get(rp);
            Assert.Equal(RailPointTypes.Railway, site.RailPointType);
            var model = new SubgradeModel(sg);
            model.Subgrade.name = "SiteSubgrade";
            var models = new List<milavanModelBase> { model };
            // The test never adds the subgrade row itself, so this call is expected to store it
            // under code sg.
            site.AddCivilItemSubObject(CivilTypes.Subgrade, models, model);
            site.AddCivilItemSubObject(CivilTypes.Subgrade, models, model); // not recorded twice
            Assert.Single(site.GetNavFileObjectFromCivilType(CivilTypes.Subgrade));
            Assert.True(new subgrade().Exists(sg));

            // The call is also expected to open a design file named after the model's name, which
            // becomes the active file.
            string path = Session.Instance.GetActiveDgnFile().GetFileName();
            Assert.Equal("SiteSubgrade.dgn", Path.GetFileName(path));
            Assert.Equal(sg, site.GetNavFileObjectFromActiveDgnFile(CivilTypes.Subgrade).milavanCode);
            Assert.True(site.FileExist(CivilTypes.Subgrade, path));
            Assert.False(site.FileExist(CivilTypes.Bridge, path));
            Assert.Null(site.GetNavFileObjectFromActiveDgnFile(CivilTypes.Bridge));

            // The first package call returns a record and the second returns null, so a site gets
            // one pipe package.
            Assert.NotNull(site.AddCivilPackageObject(FileTypes.DGN文件, CivilTypes.pipe));
            Assert.Null(site.AddCivilPackageObject(FileTypes.DGN文件, CivilTypes.pipe));
        }
        finally
        {
            // Cleanup removes the site's nav_file rows, the subgrade and site rows, and the site's
            // folder under the projects path if one was made.
            var files = nav_file.GetList(new nav_file().GetList($"rail_point_code = '{rp}'"));
            files.ForEach(f => new nav_file().Delete(f.nav_file_code));
            new subgrade().Delete(sg);
            new rail_point().Delete(rp);
            string dir = Path.Combine(EBDSystem.Instance.ProjectsPath, rp);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
