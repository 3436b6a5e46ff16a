/*
 * Builds rail corridors in the active design model from database records for the active rail
 * point, following the same steps as the subgrade import. OnInstall runs PersistForState once and
 * then exits the command. For a station, rail records are grouped by route, and each route gets
 * one corridor named after the route plus "钢轨", with one template drop per record. Every record is
 * treated as a section, so the transition list stays empty. For any other rail point type, the
 * code from the active file's navigation object selects one rail record, which CreateQuJian turns
 * into a single corridor over its start and end stations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.WMBU.uStn.Base;
using KSJ.SDK.MstnNet;
using Bentley.MstnPlatformNET;
using KSJ.SDK.MstnCommon.RoadwayDesigner;
using Bentley.CifNET.GeometryModel;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.UI;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.GeometryModel.LinearGeometry;
using System.IO;
using KSJ.SDK.CivilSystem.Factory;
using milavan.BIMDesign.DB;
using Bentley.CifNET.Objects;
using KSJ.SDK.CivilCorridor;
using Bentley.Interop.MicroStationDGN;
using Bentley.GeometryNET;
using Bentley.CifNET.GeometryModel.Geometry;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 导入钢轨模型
    /// </summary>
    public class ImprtTrackRailModelCommand : ImprtBaseCommand
    {
        //钢轨
        private const string COMMAND_STRING = "EBDPSCmd ImportTraclRailModel";

        /// <summary>
        /// Passes "ImportTraclRailModel" to the base command; the key-in text is the same name with
        /// the "EBDPSCmd " prefix.
        /// </summary>
        public ImprtTrackRailModelCommand()
            : base("ImportTraclRailModel")
        { }

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get
            {
                return COMMAND_STRING;

            }
        }

        /// <summary>
        /// Static access to the same key-in text as KeyIn, readable without an instance.
        /// </summary>
        public static string KeyInCommand
        {
            get
            {
                return COMMAND_STRING;
            }
        }

        /// <summary>
        /// Executes before the command exits.  
        /// Use this hook for any cleanup regardless of how the command is exited.
        /// </summary>
        protected override void OnExit()
        {

        }


        /// <summary>
        /// 处理传递过来的参数
        /// </summary>
        /// <param name="unparsedParams">传递过来的参数字符串</param>
        protected override void ProcessInstallParams(string unparsedParams)
        {
        }

        /// <summary>
        /// Returns null when no rail record has this code; otherwise the record is loaded into a
        /// fresh instance.
        /// </summary>
        private track_rail GetTrackRail(string track_rail_code)
        {
            track_rail trrail = new track_rail();
            if (!trrail.Exists(track_rail_code))
                return null;
            trrail.GetModel(track_rail_code);
            return trrail;
        }
        /// <summary>
        /// Returns null when no route has this code; otherwise the route record is loaded and
        /// returned.
        /// </summary>
        private route GetRoute(string route_code)
        {
            route p = new route();
            if (!p.Exists(route_code))
                return null;
            p.GetModel(route_code);
            return p;
        }

        protected override void MoveToNextState()
        {
        }
        /// <summary>
        /// 安装钢轨
        /// </summary>
        /// <returns></returns>
        protected override bool OnInstall()
        {
            // The whole import runs inside install and Exit follows at once, so MoveToNextState
            // never has to advance any state.
            SetPrerequisites(true);
            PersistForState();

            Exit();

            return true;
        }

        private void PersistForState()
        {
            try
            {
                // Without an active rail point there is nothing to import.
                NavRailPointObject railpoint = ProjectManager.Instance.ActiveRailPoint;
                if (railpoint == null)
                    return;
                //1.车站导入整个车站的钢轨
                if (railpoint.RailPointType == EBDEnum.RailPointTypes.Station)
                {
                    // Each inner list holds the rail records of one route, in the order GetSubs
                    // read them.
                    List<List<track_rail_station>> subs_all = GetSubs(ProjectManager.Instance.ActiveRailPointCode);
                    foreach (List<track_rail_station> subs in subs_all)
                    {
                        if (subs.Count == 0)
                            continue;
                        List<track_rail_station> sections = new List<track_rail_station>();
                        List<track_rail_station> transitions = new List<track_rail_station>();
                        // Every rail record is treated as a drop, so transitions stays empty and
                        // the transition loop below never runs.
                        foreach (track_rail_station model in subs)
                        {
                            // Every rail record is treated as a section and becomes a drop, and
                            // none is treated as a transition.
                            sections.Add(model);
                        }
                        // The route name comes from the first record's route_code, which every
                        // record in this group shares.
                        string roadname = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, subs[0].route_code);
                        string name = roadname + "钢轨";

                        int num = 0;
                        // When no plan entity carries the route name, the group is skipped with no
                        // message.
                        LinearEntity2dInPlan road = AlignmentUtil.GetPlanEntityOfRoad(roadname, Model, true) as LinearEntity2dInPlan;

                        if (road != null)
                        {
                            // Runs with the same name and road before the new corridor is created
                            // under that name.
                            Delecor(name, road);

                            // The corridor is created in transient mode and persisted, then
                            // transient mode is started again so that the drops below accumulate
                            // until PersistTransients.
                            ActiveObjectSpace.StartTransientMode();
                            Corridor cor = CorridorTools.NewCorridor(road, name, ActiveObjectSpace, Model);
                            ActiveObjectSpace.PersistChanges(cor);
                            ActiveObjectSpace.StartTransientMode();
                            // The bar's range is the number of records in the group, which matches
                            // the final value of num because each record passes through the
                            // section loop once.
                            KSJProgressBar.StartProgressBar("正在创建", 0, subs.Count);
                            List<Drop> drops = new List<Drop>();
                            foreach (track_rail_station sub in sections)
                            {
                                num = num + 1;
                                Drop drop = CreateAddDrop(sub, road, cor);
                                ActiveObjectSpace.PersistChanges(cor);

                                // The list keeps each drop's distances for the transition matching
                                // below.
                                drops.Add(drop);
                                KSJProgressBar.UpdateProgressBar(num, "");
                            }
                            foreach (track_rail_station sub in transitions)
                            {
                                num = num + 1;
                                Drop before, after;
                                GetBeforeAfter(drops, road, sub, out before, out after);
                                CreateOneGDDSubGrade(sub, before, after);
                                ActiveObjectSpace.PersistChanges(cor);
                                KSJProgressBar.UpdateProgressBar(num, "");
                            }
                            ActiveObjectSpace.PersistChanges(cor);
                            // Commits everything created in transient mode for this route before
                            // the bar closes.
                            ActiveObjectSpace.PersistTransients();
                            KSJProgressBar.EndProgressBar();
                        }
                    }


                }
                //2.区间导入单个钢轨
                else
                {
                    // Outside a station, the rail code comes from the navigation object of the
                    // active DGN file; without one there is nothing to build.
                    NavFileObject modelFile = railpoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.TrackRail);
                    if (modelFile == null || string.IsNullOrEmpty(modelFile.milavanCode))
                        return;
                    CreateQuJian(modelFile.milavanCode);
                    //创建完成之后缩放到整体
                    KSJKeyIn.KeyIn("EBDCmd FitAllView");
                }
            }
            catch (Exception ex)
            {
                // As in the subgrade import, the progress bar is closed on failure too.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建钢轨失败", ex.Message, true);
                return;
            }
        }

        /// <summary>
        /// Reads the rail station records of the rail point, ordered by route_code, and splits them
        /// into runs of equal route_code. Example: route codes A, B, B give [[A], [B, B]]. An empty
        /// result gives an empty outer list.
        /// </summary>
        private List<List<track_rail_station>> GetSubs(string railpoint)
        {
            List<List<track_rail_station>> consubs = new List<List<track_rail_station>>();

            track_rail_station substation = new track_rail_station();
            // Single quotes in the code are doubled before it is placed inside the quoted SQL
            // literal.
            string where = string.Format("rail_point_code = '{0}'order by route_code", (railpoint ?? string.Empty).Replace("'", "''"));
            List<track_rail_station> list = track_rail_station.GetList(substation.GetList(where));
            if (list.Count == 0)
                return consubs;
            string nowCode = list[0].route_code;
            List<track_rail_station> group = new List<track_rail_station>();
            int count = 0;
            foreach (track_rail_station model in list)
            {
                // On a change of route the finished group is stored and a new group starts with
                // the current record.
                if (model.route_code != nowCode)
                {
                    consubs.Add(group);
                    group = new List<track_rail_station>();
                    group.Add(model);
                    nowCode = model.route_code;
                }
                else
                {
                    group.Add(model);
                }
                // count tracks the index that foreach lacks; at the last record the open group is
                // stored, so the final route is not lost.
                if (count == list.Count - 1)
                {
                    consubs.Add(group);
                }
                count = count + 1;
            }
            return consubs;
        }
        /// <summary>
        /// Joins the template drops of the two neighbouring drops with a transit segment, and only
        /// when both were found.
        /// </summary>
        public void CreateOneGDDSubGrade(track_rail_station sub, Drop before, Drop after)
        {
            if (before == null || after == null)
                return;
            CorridorTools.GenerateTransitSegment1(before.drop, after.drop, ActiveObjectSpace, Model);
        }

        /// <summary>
        /// Converts the record's station strings into distances on the route through its reference
        /// track, adds a template drop from the record's template file and drawing number with the
        /// fixed argument 10, and returns the drop together with both distances.
        /// </summary>
        public Drop CreateAddDrop(track_rail_station sub, LinearEntity2dInPlan linearEntity2DInPlan, Corridor cor)
        {
            CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(ActiveObjectSpace, "Alignment\\Geom_Baseline", typeof(LinearEntity2d));
            if (linearEntity2DInPlan == null)
                return null;

            // The reference track is found by name from station_refer_track; if it is absent, no
            // drop is made.
            string roadname = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, sub.station_refer_track);
            LinearEntity2dInPlan station_road = LinearEntityTools.GetLinearEntityFromName(roadname, Model) as LinearEntity2dInPlan;
            if (station_road == null)
                return null;
            double startdis, endDis;
            GetStartandEndDis(linearEntity2DInPlan, station_road, sub.start_station, sub.end_station, out startdis, out endDis);

            // itl_name is a file name relative to the application's templates folder.
            string modelFileName = Path.Combine(EBDSystem.Instance.AppDataTemplatesPath, sub.itl_name);
            TemplateDrop drop = CorridorUtil.AddCorridorDrop2(cor, modelFileName, sub.section_drawing_number, startdis, endDis, 10, ActiveObjectSpace, Model);
            return new Drop() { drop = drop, startDis = startdis, endDis = endDis };
        }
        /// <summary>
        /// before is the drop whose end lies within 0.01 of this record's start, and after is the
        /// drop whose start lies within 0.01 of its end; when several match, the last one in the
        /// list wins.
        /// </summary>
        public void GetBeforeAfter(List<Drop> drops, LinearEntity2dInPlan linearEntity2DInPlan, track_rail_station sub, out Drop before, out Drop after)
        {
            // Both outputs start as null, so a missing reference track or a missing match leaves
            // them null.
            before = null;
            after = null;
            string roadname = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, sub.station_refer_track);
            LinearEntity2dInPlan station_road = LinearEntityTools.GetLinearEntityFromName(roadname, Model) as LinearEntity2dInPlan;
            if (station_road == null)
                return;
            double startdis, endDis;
            // The same conversion as CreateAddDrop, so the distances are comparable with the ones
            // stored in each drop.
            GetStartandEndDis(linearEntity2DInPlan, station_road, sub.start_station, sub.end_station, out startdis, out endDis);


            foreach (Drop drop in drops)
            {
                if (Math.Abs(drop.startDis - endDis) < 0.01)
                    after = drop;
                if (Math.Abs(drop.endDis - startdis) < 0.01)
                    before = drop;
            }
        }
        /// <summary>
        /// 创建区间的钢轨
        /// </summary>
        /// <param name="milavanCode"></param>
        private void CreateQuJian(string milavanCode)
        {
            // Loads the rail record by its code and then the route it belongs to; the route name
            // selects the plan entity.
            track_rail trrail = GetTrackRail(milavanCode);

            route route = GetRoute(trrail.route_code);


            CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(ActiveObjectSpace, "Alignment\\Geom_Baseline", typeof(LinearEntity2d));
            LinearEntity2dInPlan road = LinearEntityTools.GetLinearEntityFromName(route.route_name, Model) as LinearEntity2dInPlan;
            if (road == null)
                return;
            // Runs with the record's name and road before the new corridor is created under that
            // name.
            Delecor(trrail.name, road);
            ActiveObjectSpace.StartTransientMode();
            Corridor cor = CorridorTools.NewCorridor(road, trrail.name, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistChanges(cor);


            // Here the station strings are read along the route itself, with no reference track
            // involved.
            double startdis = StationEquationTools.GetStationFromStationString(road, trrail.start_station);
            double endDis = StationEquationTools.GetStationFromStationString(road, trrail.end_station);
            string modelFileName = Path.Combine(EBDSystem.Instance.AppDataTemplatesPath, trrail.itl_name);

            // Adds one drop over the whole range with the fixed argument 10, then commits the
            // corridor and drop made in transient mode.
            CorridorTools.AddCorridorDrop(cor, modelFileName, trrail.section_drawing_number, startdis, endDis, 10, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistTransients();
        }
    }
}
