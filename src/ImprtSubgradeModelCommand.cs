/*
 * Builds subgrade corridors in the active design model from database records for the active rail
 * point. OnInstall runs PersistForState once and then exits the command. For a station, records
 * are grouped by route, and each route gets one corridor named after the route plus "路基". Section
 * records become template drops first, and each transition record is then joined between the drop
 * ending where it starts and the drop starting where it ends. For any other rail point type, the
 * code from the active file's navigation object selects one subgrade record, which gets a single
 * corridor over its start and end stations.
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
using System.IO;
using KSJ.SDK.CivilSystem.Factory;
using milavan.BIMDesign.DB;
using KSJ.SDK.CivilCorridor;
using Bentley.Interop.MicroStationDGN;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 导入路基主模型
    /// </summary>
    public class ImprtSubgradeModelCommand : ImprtBaseCommand
    {
        //路基
        private const string COMMAND_STRING = "EBDPSCmd ImportSubgradeModel";

        /// <summary>
        /// Passes "ImportSubgradeModel" to the base command; the key-in text is the same name with
        /// the "EBDPSCmd " prefix.
        /// </summary>
        public ImprtSubgradeModelCommand()
            : base("ImportSubgradeModel")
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

        protected override void MoveToNextState()
        {
        }
        /// <summary>
        /// 安装路基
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

        /// <summary>
        /// Returns null when no record has this code; otherwise the record is loaded into a fresh
        /// instance and returned.
        /// </summary>
        private subgrade GetSubgrade(string sub_code)
        {
            subgrade sub = new subgrade();
            if (!sub.Exists(sub_code))
                return null;
            sub.GetModel(sub_code);
            return sub;
        }

        private void PersistForState()
        {
            try
            {
                // Without an active rail point there is nothing to import, so the command ends
                // quietly.
                NavRailPointObject railpoint = ProjectManager.Instance.ActiveRailPoint;
                if (railpoint == null)
                    return;
                //1.车站导入整个车站的路基
                if (railpoint.RailPointType == EBDEnum.RailPointTypes.Station)
                {
                    // Each inner list holds the records of one route, in the order GetSubs read
                    // them.
                    List<List<subgrade_station>> subs_all = GetSubs(ProjectManager.Instance.ActiveRailPointCode);
                    foreach (List<subgrade_station> subs in subs_all)
                    {
                        if (subs.Count == 0)
                            continue;
                        List<subgrade_station> sections = new List<subgrade_station>();
                        List<subgrade_station> transitions = new List<subgrade_station>();
                        foreach (subgrade_station model in subs)
                        {
                            // An is_transition value of 0 marks a plain section; every other value
                            // is treated as a transition.
                            if (model.is_transition == 0)
                                sections.Add(model);
                            else
                                transitions.Add(model);
                        }
                        // The route name comes from the first record's route_code, which every
                        // record in this group shares because GetSubs grouped them by it.
                        string roadname = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, subs[0].route_code);
                        string name = roadname + "路基";

                        int num = 0;
                        LinearEntity2dInPlan road = null;
                        EntityLookupHelpers.GetLinearEntity2dInPlans(Model, ActiveObjectSpace, true);
                        // When no plan entity carries the route name, the whole group is skipped
                        // with no message.
                        road = AlignmentUtil.GetPlanEntityOfRoad(roadname, Model, true) as LinearEntity2dInPlan;

                        if (road != null)
                        {
                            // Runs with the same name and road before the new corridor is created
                            // under that name.
                            Delecor(name, road);

                            // The corridor is created in transient mode and persisted, then
                            // transient mode is started again so that the drops and transit
                            // segments below accumulate until PersistTransients.
                            ActiveObjectSpace.StartTransientMode();
                            Corridor cor = CorridorUtil.NewCorridor(road, name, ActiveObjectSpace, Model);
                            ActiveObjectSpace.PersistChanges(cor);
                            ActiveObjectSpace.StartTransientMode();
                            // The bar's range counts every record in the group, and num rises once
                            // per section and once per transition. Example: 3 sections and 2
                            // transitions give a range of 0 to 5, and num ends at 5.
                            KSJProgressBar.StartProgressBar("正在创建", 0, subs.Count);
                            List<Drop> drops = new List<Drop>();
                            foreach (subgrade_station sub in sections)
                            {
                                num = num + 1;
                                // The returned Drop keeps its start and end distances so that
                                // transitions can later find their neighbours by distance.
                                Drop drop = CreateAddDrop(sub, road, cor);
                                ActiveObjectSpace.PersistChanges(cor);

                                // No drop comes back when the reference track cannot be found;
                                // GetBeforeAfter reads startDis from every entry, so only drops are kept.
                                if (drop != null)
                                    drops.Add(drop);
                                KSJProgressBar.UpdateProgressBar(num, "");
                            }
                            // Transitions are handled only after all sections, because
                            // GetBeforeAfter searches the finished list of drops.
                            foreach (subgrade_station sub in transitions)
                            {
                                num = num + 1;
                                Drop before, after;
                                GetBeforeAfter(drops, road, sub, out before, out after);
                                // Builds nothing when either neighbour was not found.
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
                //2.区间导入单个路基
                else
                {
                    // Outside a station, the subgrade code comes from the navigation object of the
                    // active DGN file; without one there is nothing to build.
                    NavFileObject modelFile = railpoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.Subgrade);
                    if (modelFile == null || string.IsNullOrEmpty(modelFile.milavanCode))
                        return;
                    subgrade sub = GetSubgrade(modelFile.milavanCode);
                    CreateOneSubGrade(sub);
                    //创建完成之后缩放到整体
                    KSJKeyIn.KeyIn("EBDCmd FitAllView");
                }
            }
            catch (Exception ex)
            {
                // Closing the bar here also covers an exception thrown partway through a station
                // loop.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建路基失败", ex.Message, true);
                return;
            }
        }

        /// <summary>
        /// Reads the subgrade station records of the rail point, ordered by route_code, and splits
        /// them into runs of equal route_code. Example: route codes A, A, B give [[A, A], [B]]. An
        /// empty result gives an empty outer list.
        /// </summary>
        private List<List<subgrade_station>> GetSubs(string railpoint)
        {
            List<List<subgrade_station>> consubs = new List<List<subgrade_station>>();

            subgrade_station substation = new subgrade_station();
            // Single quotes in the code are doubled before it is placed inside the quoted SQL
            // literal.
            string where = string.Format("rail_point_code = '{0}'order by route_code", (railpoint ?? string.Empty).Replace("'", "''"));
            List<subgrade_station> list = subgrade_station.GetList(substation.GetList(where));
            if (list.Count == 0)
                return consubs;
            string nowCode = list[0].route_code;
            List<subgrade_station> group = new List<subgrade_station>();
            int count = 0;
            foreach (subgrade_station model in list)
            {
                // On a change of route the finished group is stored and a new group starts with
                // the current record.
                if (model.route_code != nowCode)
                {
                    consubs.Add(group);
                    group = new List<subgrade_station>();
                    group.Add(model);
                    nowCode = model.route_code;
                }
                else
                {
                    group.Add(model);
                }
                // foreach has no index, so count tracks it; at the last record the open group is
                // stored. Example: with 3 records this happens when count is 2.
                if (count == list.Count - 1)
                {
                    consubs.Add(group);
                }
                count = count + 1;
            }
            return consubs;
        }
        /// <summary>
        /// Joins the template drops of the two neighbouring sections with a transit segment; the
        /// record itself is not read.
        /// </summary>
        public  void CreateOneGDDSubGrade(subgrade_station sub, Drop before, Drop after)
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
        public Drop CreateAddDrop(subgrade_station sub, LinearEntity2dInPlan linearEntity2DInPlan, Corridor cor)
        {
            CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(ActiveObjectSpace, "Alignment\\Geom_Baseline", typeof(LinearEntity2d));
            if (linearEntity2DInPlan == null)
                return null;

            // The reference track's name comes from station_refer_track; if no linear entity has
            // that name, no drop is made.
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
        /// before is the drop ending where this record starts and after the drop starting where it ends.
        /// Both are matched within 0.01 of distance, and the last match in the list wins.
        /// </summary>
        public void GetBeforeAfter(List< Drop> drops, LinearEntity2dInPlan linearEntity2DInPlan, subgrade_station sub, out Drop before, out Drop after)
        {
            // Both outputs start as null, so a missing reference track or a missing match leaves
            // them null.
            before = null;
            after = null;
            string roadname = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, sub.station_refer_track);
            LinearEntity2dInPlan station_road = LinearEntityTools.GetLinearEntityFromName(roadname, Model) as LinearEntity2dInPlan;
            if (station_road == null)
                return ;
            double startdis, endDis;
            // The same conversion as CreateAddDrop, so these distances can be compared with the
            // ones stored in each drop.
            GetStartandEndDis(linearEntity2DInPlan, station_road, sub.start_station, sub.end_station, out startdis, out endDis);


            foreach (Drop drop in drops)
            {
                // Example: a transition over 120.00 to 150.00 takes the drop over 100.00 to
                // 120.005 as before and the drop over 150.004 to 200.00 as after.
                if (Math.Abs( drop.startDis- endDis)<0.01)
                    after = drop;
                if (Math.Abs(drop.endDis- startdis)<0.01)
                    before = drop;
            }
        }
        /// <summary>
        /// 创建路基
        /// </summary>
        /// <param name="sub"></param>
        public void CreateOneSubGrade(subgrade sub)
        {
            // The route record gives the name used to look up the plan entity that the corridor
            // follows.
            route route = GetRoute(sub.route_code);


            CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(ActiveObjectSpace, "Alignment\\Geom_Baseline", typeof(LinearEntity2d));
            LinearEntity2dInPlan road = LinearEntityTools.GetLinearEntityFromName(route.route_name, Model) as LinearEntity2dInPlan;
            if (road == null)
                return;
            Delecor(sub.name, road);
            ActiveObjectSpace.StartTransientMode();
            Corridor cor = CorridorTools.NewCorridor(road, sub.name, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistChanges(cor);


            // Here the station strings are read along the route itself, with no reference track
            // involved.
            double startdis = StationEquationTools.GetStationFromStationString(road, sub.start_station);
            double endDis = StationEquationTools.GetStationFromStationString(road, sub.end_station);
            string modelFileName = Path.Combine(EBDSystem.Instance.AppDataTemplatesPath, sub.itl_name);

            // The drop is not kept, since no transitions follow in this path.
            CorridorTools.AddCorridorDrop(cor, modelFileName, sub.section_drawing_number, startdis, endDis, 10, ActiveObjectSpace, Model);
            // Commits the corridor and drop made in transient mode.
            ActiveObjectSpace.PersistTransients();
        }
    }
}
