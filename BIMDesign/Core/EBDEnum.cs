// The maker's enums. EBDEnum is a namespace (the add-in also reaches it through a project alias).
using System.ComponentModel;

namespace milavan.BIMDesign.Core.EBDEnum
{
    /// <summary>Disciplines of a work site's files.</summary>
    public enum CivilTypes
    {
        [Description("线路")] Route,
        [Description("路基")] Subgrade,
        [Description("桥梁")] Bridge,
        [Description("隧道")] Tunnel,
        [Description("钢轨")] TrackRail,
        [Description("轨枕")] TrackSleeper,
        [Description("股道")] railway_station,
        [Description("综合管线")] pipe,
    }

    /// <summary>Kinds of work site (工点); stored by name in rail_point.rail_point_type.</summary>
    public enum RailPointTypes { Station, 线路, Railway }

    public enum FileTypes { DGN文件 }
}
