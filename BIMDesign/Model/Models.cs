// Discipline models of a work site; each wraps one row of its main table.
using System;
using System.Collections.Generic;
using System.Linq;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public abstract class milavanModelBase
    {
        /// <summary>Code of the wrapped row (its &lt;table&gt;_code).</summary>
        public string milavanCode { get; protected set; }
        /// <summary>Display name, also the name of the model's design file.</summary>
        public abstract string Name { get; }
        /// <summary>Whether the model's design file exists (set by the form).</summary>
        public bool Created { get; set; }
        /// <summary>The models of this kind that belong to the work site.</summary>
        public abstract List<milavanModelBase> GetModelBases(string railPointCode);
        /// <summary>Saves the row, belonging to the site, when it is not in its table yet.</summary>
        public abstract void AddIfNew(string railPointCode);
        public override string ToString() => Created ? Name + " (已创建)" : Name;
    }

    /// <summary>A model over a row of table TRow: new(code) loads the row, or starts a new one with that code.</summary>
    public abstract class RowModel<TRow> : milavanModelBase where TRow : TableBase<TRow>, new()
    {
        protected TRow Row = new TRow();
        /// <summary>Where-text (with @p0 = site code) listing the site's rows.</summary>
        protected virtual string SiteFilter => "rail_point_code = @p0";

        protected RowModel() { }
        protected RowModel(string code)
        {
            milavanCode = code;
            if (Row.Exists(code)) Row.GetModel(code);
            else Row.Code = code;
        }

        public override string Name => (string)Row["name"];

        public override List<milavanModelBase> GetModelBases(string railPointCode) =>
            TableBase<TRow>.Where(SiteFilter, railPointCode).Select(r =>
            {
                var m = (RowModel<TRow>)Activator.CreateInstance(GetType());
                m.Row = r;
                m.milavanCode = r.Code;
                return (milavanModelBase)m;
            }).ToList();

        public override void AddIfNew(string railPointCode)
        {
            if (Row.Exists(milavanCode)) return;
            Row["rail_point_code"] ??= railPointCode;
            Row.Add();
        }
    }

    /// <summary>The site's routes (route rows without a track number).</summary>
    public class RouteModel : RowModel<route>
    {
        public RouteModel() { }
        protected override string SiteFilter => "rail_point_code = @p0 and track_no is null";
        public override string Name => Row.route_name;
    }

    /// <summary>The site's station tracks (股道): route rows with a track number.</summary>
    public class DaoChaModel : RowModel<route>
    {
        public DaoChaModel() { }
        protected override string SiteFilter => "rail_point_code = @p0 and track_no is not null order by track_no";
        public override string Name => Row.route_name;
    }

    public class SubgradeModel : RowModel<subgrade>
    {
        public SubgradeModel() { }
        public SubgradeModel(string code) : base(code) { }
        public subgrade Subgrade => Row;
    }

    public class BridgeModel : RowModel<bridge>
    {
        public BridgeModel() { }
        public BridgeModel(string code) : base(code) { }
        public bridge Bridge => Row;
    }

    public class TunnelModel : RowModel<tunnel>
    {
        public TunnelModel() { }
        public TunnelModel(string code) : base(code) { }
        public tunnel Tunnel => Row;
    }

    public class TrackRailModel : RowModel<track_rail>
    {
        public TrackRailModel() { }
        public TrackRailModel(string code) : base(code) { }
        public track_rail TrackRail => Row;
    }

    public class TrackSleeperModel : RowModel<track_sleeper>
    {
        public TrackSleeperModel() { }
        public TrackSleeperModel(string code) : base(code) { }
        public track_sleeper TrackSleeper => Row;
    }
}
