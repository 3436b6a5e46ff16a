/*
 * Builds the model list and title for a dialog that creates one civil-discipline file for the
 * active rail point. The title comes from the civil type. InitalizeModels has two paths. For
 * Subgrade, TrackSleeper, Bridge, TrackRail and Tunnel on a Railway-type rail point, it queries
 * that discipline's table by the active rail point code and keeps a single model named after the
 * rail point. Otherwise it loads models through mModelBase.GetModelBases and flags each as Created
 * when the rail point already holds a navigation file with the same milavanCode. Both paths fill
 * the inherited mModelBases list.
 */
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using System;
using System.Linq;
using System.Windows.Forms;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 预处理工具
    /// </summary>
    public class CreatePreStationFileForm<TModel> : CreateModelFileForm<TModel> where TModel : milavanModelBase, new()
    {
        /// <summary>
        /// 预处理界面
        /// </summary>
        /// <param name="civilType"></param>
        public CreatePreStationFileForm(EBDEnum.CivilTypes civilType) : base(civilType)
        {
        }

        /// <summary>
        /// Hands the base form this assembly's AddIn.Addin instance through the
        /// IMatchLifetime-typed CommandAddIn property.
        /// </summary>
        public override Bentley.ResourceManagement.IMatchLifetime CommandAddIn => AddIn.Addin;
        /// <summary>
        /// Sets the window caption from CivilType; it is called through the base class, not from
        /// this file.
        /// </summary>
        public override void InitalizeTitle()
        {
            // Only the seven listed civil types get a caption; any other value, such as pipe,
            // leaves Text as it already was.
            switch (CivilType)
            {
                case EBDEnum.CivilTypes.Route:
                    Text = "创建线路文件";
                    break;
                case EBDEnum.CivilTypes.Subgrade:
                    Text = "创建路基文件";
                    break;
                case EBDEnum.CivilTypes.Bridge:
                    Text = "创建桥梁文件";
                    break;
                case EBDEnum.CivilTypes.Tunnel:
                    Text = "创建隧道文件";
                    break;
                case EBDEnum.CivilTypes.TrackRail:
                    Text = "创建轨道文件";
                    break;
                case EBDEnum.CivilTypes.TrackSleeper:
                    Text = "创建轨枕文件";
                    break;
                // The railway_station civil type is the one the DaoChaModel form uses, hence the
                // track-siding caption.
                case EBDEnum.CivilTypes.railway_station:
                    Text = "创建股道文件";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            // Doubles each single quote so the value stays one string literal inside the quoted
            // where clause; for example, a code A'B becomes A''B and the clause reads
            // rail_point_code = 'A''B'.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Fills mModelBases before the dialog shows it. The discipline-specific branch returns on
        /// every exit, so the navigation-file marking at the end runs only for the generic path.
        /// </summary>
        public override void InitalizeModels()
        {
            //如果是路基,桥梁，隧道，轨道,则按照当前行别生成
            if (CivilType == EBDEnum.CivilTypes.Subgrade ||
                CivilType == EBDEnum.CivilTypes.TrackSleeper ||
                CivilType == EBDEnum.CivilTypes.Bridge ||
                CivilType == EBDEnum.CivilTypes.TrackRail ||
                CivilType == EBDEnum.CivilTypes.Tunnel)
            {

                // Only Railway-type rail points use the per-discipline table lookup; any other
                // rail point type falls through to the generic GetModelBases load, even for the
                // five listed civil types.
                if (ProjectManager.Instance.ActiveRailPoint.RailPointType == EBDEnum.RailPointTypes.Railway)
                {
                    // The default suffix serves the Subgrade branch; every other branch overwrites
                    // it before it is appended to the rail point name.
                    string civilNa = "路基";// 当前专业名称
                    // Holds the one model kept at the end; stays null when the query yields no
                    // rows or when CivilType matches none of the branches.
                    milavanModelBase mModelBase = null;

                    if (CivilType == EBDEnum.CivilTypes.Subgrade)
                    {
                        DB.subgrade_station subgrade_station = new DB.subgrade_station();
                        // Filters the table by the active rail point code, escaped so a quote in
                        // the code cannot end the literal early.
                        var whereClause = $"rail_point_code = '{EscapeSqlValue(ProjectManager.Instance.ActiveRailPointCode)}' ";
                        var dataSet = subgrade_station.GetList(whereClause);
                        // With no DataSet or no tables it returns with mModelBases unchanged. A
                        // table with zero rows passes this check, adds nothing, and ends with an
                        // empty list after the Clear below.
                        if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
                        {
                            return;
                        }
                        // Builds one model per row, constructed from the row's subgrade_code value
                        // as text.
                        foreach (System.Data.DataRow r in dataSet.Tables[0].Rows)
                        {
                            SubgradeModel subgradeModel = new SubgradeModel(r["subgrade_code"].ToString());
                            mModelBases.Add(subgradeModel);
                        }
                        // Only the first model is prepared for display. For example, three rows
                        // produce three models; the first is renamed and kept, and the other two
                        // are dropped by the Clear below.
                        if (mModelBases.Count > 0)
                        {
                            var subgradeModel = mModelBases.First() as SubgradeModel;
                            // The name is the rail point name plus the discipline suffix, and the
                            // span is copied from the rail point's start and end stations.
                            subgradeModel.Subgrade.name = ProjectManager.Instance.ActiveRailPoint.RailPointName + civilNa;
                            subgradeModel.Subgrade.start_station = ProjectManager.Instance.ActiveRailPoint.StartStation;
                            subgradeModel.Subgrade.end_station = ProjectManager.Instance.ActiveRailPoint.EndStation;
                            // Subgrade also resets is_transition to 0 and blanks the itl_name and
                            // section drawing number, so these start empty in the dialog.
                            subgradeModel.Subgrade.is_transition = 0;
                            subgradeModel.Subgrade.itl_name = string.Empty;
                            subgradeModel.Subgrade.section_drawing_number = string.Empty;
                            mModelBase = subgradeModel;
                        }
                    }
                    else if (CivilType == EBDEnum.CivilTypes.TrackSleeper)
                    {
                        // From here the branches repeat the Subgrade pattern for their own table
                        // and code column, changing only the suffix and which fields are filled.
                        civilNa = "轨枕";
                        DB.track_sleeper_station track_sleeper_station = new DB.track_sleeper_station();
                        var whereClause = $"rail_point_code = '{EscapeSqlValue(ProjectManager.Instance.ActiveRailPointCode)}' ";
                        var dataSet = track_sleeper_station.GetList(whereClause);
                        if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
                        {
                            return;
                        }
                        foreach (System.Data.DataRow r in dataSet.Tables[0].Rows)
                        {
                            TrackSleeperModel trackSleeperModel = new TrackSleeperModel(r["track_sleeper_code"].ToString());
                            mModelBases.Add(trackSleeperModel);
                        }
                        if (mModelBases.Count > 0)
                        {
                            // The sleeper model gets name and both stations but, unlike subgrade,
                            // no itl_name or drawing-number reset.
                            var trackSleeperModel = mModelBases.First() as TrackSleeperModel;
                            trackSleeperModel.TrackSleeper.name = ProjectManager.Instance.ActiveRailPoint.RailPointName + civilNa;
                            trackSleeperModel.TrackSleeper.start_station = ProjectManager.Instance.ActiveRailPoint.StartStation;
                            trackSleeperModel.TrackSleeper.end_station = ProjectManager.Instance.ActiveRailPoint.EndStation;
                            mModelBase = trackSleeperModel;
                        }
                    }
                    else if (CivilType == EBDEnum.CivilTypes.Bridge)
                    {
                        civilNa = "桥梁";
                        DB.bridge_station bridge_station = new DB.bridge_station();
                        var whereClause = $"rail_point_code = '{EscapeSqlValue(ProjectManager.Instance.ActiveRailPointCode)}' ";
                        var dataSet = bridge_station.GetList(whereClause);
                        if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
                        {
                            return;
                        }
                        foreach (System.Data.DataRow r in dataSet.Tables[0].Rows)
                        {
                            BridgeModel bridgeModel = new BridgeModel(r["bridge_code"].ToString());
                            mModelBases.Add(bridgeModel);
                        }
                        if (mModelBases.Count > 0)
                        {
                            // The bridge model receives only the name and start station; its end
                            // station is left as loaded.
                            var bridgeModel = mModelBases.First() as BridgeModel;
                            bridgeModel.Bridge.name = ProjectManager.Instance.ActiveRailPoint.RailPointName + civilNa;
                            bridgeModel.Bridge.start_station = ProjectManager.Instance.ActiveRailPoint.StartStation;
                            mModelBase = bridgeModel;
                        }
                    }
                    else if (CivilType == EBDEnum.CivilTypes.TrackRail)
                    {
                        civilNa = "钢轨";
                        DB.track_rail_station track_rail_station = new DB.track_rail_station();
                        var whereClause = $"rail_point_code = '{EscapeSqlValue(ProjectManager.Instance.ActiveRailPointCode)}' ";
                        var dataSet = track_rail_station.GetList(whereClause);
                        if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
                        {
                            return;
                        }
                        foreach (System.Data.DataRow r in dataSet.Tables[0].Rows)
                        {
                            TrackRailModel trackRailModel = new TrackRailModel(r["track_rail_code"].ToString());
                            mModelBases.Add(trackRailModel);
                        }
                        if (mModelBases.Count > 0)
                        {
                            // The track rail model gets name, both stations and blank itl_name and
                            // drawing number, like the subgrade case minus is_transition.
                            var trackRailModel = mModelBases.First() as TrackRailModel;
                            trackRailModel.TrackRail.name = ProjectManager.Instance.ActiveRailPoint.RailPointName + civilNa;
                            trackRailModel.TrackRail.start_station = ProjectManager.Instance.ActiveRailPoint.StartStation;
                            trackRailModel.TrackRail.end_station = ProjectManager.Instance.ActiveRailPoint.EndStation;
                            trackRailModel.TrackRail.itl_name = string.Empty;
                            trackRailModel.TrackRail.section_drawing_number = string.Empty;
                            mModelBase = trackRailModel;
                        }
                    }
                    else if (CivilType == EBDEnum.CivilTypes.Tunnel)
                    {
                        civilNa = "隧道";
                        // Tunnels are read from DB.tunnel, filtered by the same rail_point_code
                        // column as the station tables.
                        DB.tunnel tunnel = new DB.tunnel();
                        var whereClause = $"rail_point_code = '{EscapeSqlValue(ProjectManager.Instance.ActiveRailPointCode)}' ";
                        var dataSet = tunnel.GetList(whereClause);
                        if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
                        {
                            return;
                        }
                        foreach (System.Data.DataRow r in dataSet.Tables[0].Rows)
                        {
                            TunnelModel tunnelModel = new TunnelModel(r["tunnel_code"].ToString());
                            mModelBases.Add(tunnelModel);
                        }
                        if (mModelBases.Count > 0)
                        {
                            var tunnelModel = mModelBases.First() as TunnelModel;
                            tunnelModel.Tunnel.name = ProjectManager.Instance.ActiveRailPoint.RailPointName + civilNa;
                            tunnelModel.Tunnel.start_station = ProjectManager.Instance.ActiveRailPoint.StartStation;
                            tunnelModel.Tunnel.end_station = ProjectManager.Instance.ActiveRailPoint.EndStation;
                            tunnelModel.Tunnel.itl_name = string.Empty;
                            tunnelModel.Tunnel.section_drawing_number = string.Empty;
                            mModelBase = tunnelModel;
                        }
                    }
                    // Leaves exactly zero or one model in the list, so the dialog offers just the
                    // single new file for this rail point.
                    mModelBases.Clear();
                    if (mModelBase != null)
                    {
                        mModelBases.Add(mModelBase);
                    }
                    // Returning here skips the Created marking below, so the kept model keeps
                    // whatever Created value its constructor gave it.
                    return;
                }
            }

            //获取数据
            mModelBases = mModelBase.GetModelBases(ProjectManager.Instance.ActiveRailPointCode);

            // Fetches the navigation file entries already registered on the rail point for this
            // civil type.
            var navFiles = ProjectManager.Instance.ActiveRailPoint.GetNavFileObjectFromCivilType(CivilType);
            // A null or empty result skips marking entirely rather than setting every model to not
            // created.
            if (navFiles != null && navFiles.Count > 0)
            {
                // Each model becomes Created exactly when a matching entry exists, which is true
                // or false for every model once the list is non-empty.
                foreach (var item in mModelBases)
                {
                    // The lookup matches on milavanCode only; when no entries exist, Created
                    // stays as each model set it.
                    var navFile = navFiles.Find(arg => arg.milavanCode == item.milavanCode);
                    //设置文件是否已创建
                    item.Created = navFile != null;
                }
            }
        }
    }

}
