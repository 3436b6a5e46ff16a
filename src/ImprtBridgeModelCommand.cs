/*
 * Builds bridge models in the active model from database records: each bridge becomes a corridor
 * along an alignment that carries a superstructure template drop, plus substructure cells placed
 * at each span boundary. All the work runs in OnInstall, and the command exits straight away.
 * PersistForState picks the path. For a rail point of the 线路 type, GetSubs loads that rail point's
 * bridge_station rows grouped by route, and PlaceQiao builds each one. Otherwise CreateOneBridge
 * builds the single bridge whose code sits on the active file's navigation object. Both builders
 * follow the same order: Delecor, corridor, drop, then cells at the start station plus cumulative
 * spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.UI;
using Bentley.MstnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Structs;
using System.IO;
using Bentley.CifNET.GeometryModel;
using KSJ.SDK.CivilCorridor;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using milavan.BIMDesign.DB;
using KSJ.SDK.CivilSystem.Factory;
using KSJ.SDK.MstnNet;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// Key-in command with no interactive states; the empty overrides are intentional, since
    /// everything happens during install.
    /// </summary>
    public class ImprtBridgeModelCommand : ImprtBaseCommand
    {
        private const string COMMAND_STRING = "EBDPSCmd ImportBridgeModel";
        public ImprtBridgeModelCommand()
            : base("ImprtBridgeModelCommand")
        {
        }

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        /// <summary>
        /// Returns the same key-in string as KeyIn, but statically, so callers can reference the
        /// command without creating an instance.
        /// </summary>
        public static string KeyInCommand
        {
            get
            {
                return COMMAND_STRING;
            }
        }

        protected override void OnExit()
        {
        }

        protected override void ProcessInstallParams(string unparsedParams)
        {
        }

        /// <summary>
        /// Returns null when no bridge row has this code; otherwise returns a bridge loaded with
        /// that row's fields.
        /// </summary>
        private bridge GetBridge(string bridge_code)
        {
            bridge bridge = new bridge();
            if (!bridge.Exists(bridge_code))
            {
                return null;
            }
            bridge.GetModel(bridge_code);
            return bridge;
        }

        /// <summary>
        /// Same pattern as GetBridge: returns null for an unknown route code, otherwise returns the
        /// loaded route.
        /// </summary>
        private route GetRoute(string route_code)
        {
            route route = new route();
            if (!route.Exists(route_code))
            {
                return null;
            }
            route.GetModel(route_code);
            return route;
        }

        protected override void MoveToNextState()
        {

        }

        /// <summary>
        /// Runs the whole build and then exits immediately, which is why MoveToNextState and the
        /// other hooks stay empty.
        /// </summary>
        protected override bool OnInstall()
        {
            SetPrerequisites(true);
            PersistForState();
            Exit();
            return true;
        }

        private void PersistForState()
        {
            try
            {
                // Without an active rail point there is nothing to build, and existing cells are
                // left untouched.
                NavRailPointObject railpoint = ProjectManager.Instance.ActiveRailPoint;
                if (railpoint == null)
                {
                    return;
                }
                // Clears cells before either branch runs.
                ClearCells();
                if (railpoint.RailPointType == EBDEnum.RailPointTypes.线路)
                {
                    // Each inner list holds one route's bridge_station rows, so the first row's
                    // route_code names the alignment for the whole group.
                    List<List<bridge_station>> qiaos = GetSubs(ProjectManager.Instance.ActiveRailPointCode);
                    foreach (List<bridge_station> qiao in qiaos)
                    {
                        if (qiao.Count == 0)
                        {
                            continue;
                        }
                        string roadwayName = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, qiao[0].route_code);
                        LinearEntity2dInPlan linearEntity2DInPlan = AlignmentUtil.GetPlanEntityOfRoad(roadwayName, Model, true) as LinearEntity2dInPlan;
                        // A group whose route has no plan alignment in the model is skipped
                        // entirely, with no progress bar shown.
                        if (linearEntity2DInPlan == null)
                        {
                            continue;
                        }
                        // The progress bar runs once per route group, and its maximum is the
                        // number of bridges in that group.
                        KSJProgressBar.StartProgressBar("正在创建桥", 0, qiao.Count);
                        int ibridge = 0;
                        foreach (bridge_station sub in qiao)
                        {
                            PlaceQiao(sub, linearEntity2DInPlan);
                            ++ibridge;
                            KSJProgressBar.UpdateProgressBar(ibridge, "");
                        }
                        KSJProgressBar.EndProgressBar();
                    }
                    return;
                }
                // Any other rail point type builds only the bridge tied to the active DGN file,
                // and the view is fitted afterwards.
                NavFileObject fileObject = railpoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.Bridge);
                if (fileObject == null||string.IsNullOrEmpty(fileObject.milavanCode))
                {
                    return;
                }
                CreateOneBridge(fileObject.milavanCode);
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception ex)
            {
                // Ends the progress bar here so that a failure partway through a group does not
                // leave it open.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建桥梁失败", ex.Message, true);
            }
        }

        /// <summary>
        /// Builds one bridge on the route alignment. Stations are measured against the track named
        /// by station_refer_track, which GetStartandEndDis uses to fill start on the route
        /// alignment.
        /// </summary>
        private void PlaceQiao(bridge_station sub, LinearEntity2dInPlan linearEntity2DInPlan)
        {
            if (linearEntity2DInPlan == null)
            {
                return;
            }
            string roadwayName = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, sub.station_refer_track);
            LinearEntity2dInPlan referenceEntity = LinearEntityTools.GetLinearEntityFromName(roadwayName, Model) as LinearEntity2dInPlan;
            if (referenceEntity == null)
            {
                return;
            }
            double start, end;
            GetStartandEndDis(linearEntity2DInPlan, referenceEntity, sub.start_station, sub.start_station, out end, out start);
            // Delecor receives the bridge name before a corridor with that name is created.
            Delecor(sub.name, linearEntity2DInPlan);
            // The corridor is persisted on its own first. The drop is then added, and
            // PersistTransients runs last, after both.
            ActiveObjectSpace.StartTransientMode();
            Corridor corridor = CorridorTools.NewCorridor(linearEntity2DInPlan, sub.name, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistChanges(corridor);
            double currentsta = start;
            double endsta = currentsta + (double)sub.length;
            // The drop template comes from the application templates folder, while the cell
            // library comes from the dgnlib template folder.
            string dropFile = Path.Combine(EBDSystem.Instance.AppDataTemplatesPath, sub.super_itl_name);
            CorridorTools.AddCorridorDrop(corridor, dropFile, sub.super_section_drawing_number, currentsta, endsta, 10, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistTransients();

            string cellLibrary =Path.Combine(EBDSystem.Instance.DgnlibTempaltePath, sub.sub_model_name);
            KSJCell.AttachLibrary(cellLibrary);
            List<double> spans = new List<double>();
            // spans receives the parsed span lengths from span_expression.
            KSJString.SplitToSpan(sub.span_expression, ref spans);
            currentsta = start;
            // The pier layout ends at start plus the bridge length.
            end = currentsta + (double)sub.length;
            List<double> slocations = new List<double>();
            slocations.Add(currentsta);
            // Math.Abs makes every span advance the station forward, even if the expression yields
            // negative values.
            for (int i = 0; i < spans.Count; ++i)
            {
                currentsta += Math.Abs(spans[i]);
                slocations.Add(currentsta);
            }
            // Adds a closing location only if the spans fall short of the bridge end by more than
            // 0.5. For example, start 100, spans 30 and 30, and length 65 give 100, 130, 160, then
            // 165. With length 60 the last span already reaches 160, so nothing is added.
            if (end - slocations.Last()>0.5)
            {
                slocations.Add(end);
            }
            

            for (int i = 0; i < slocations.Count; ++i)
            {
                currentsta = slocations[i];

                // Offset 0 places each cell's origin on the alignment itself at that distance.
                DPoint3d origin = AlignmentUtil.GetPointAtThreeDSpace(linearEntity2DInPlan, currentsta, 0);
                Matrix3d matrix3 = GetMatrix(linearEntity2DInPlan, currentsta, true);
                // Copies the Matrix3d row by row into the DMatrix3d form that cell placement
                // takes.
                DMatrix3d
                   vRot = new DMatrix3d(matrix3.RowX.X, matrix3.RowX.Y, matrix3.RowX.Z, matrix3.RowY.X, matrix3.RowY.Y, matrix3.RowY.Z, matrix3.RowZ.X, matrix3.RowZ.Y, matrix3.RowZ.Z);
                DPoint3d vScale = new DPoint3d(1, 1, 1);
                // Every location gets the same substructure cell, at unit scale.
                KSJCell.PlaceCellFromLib(sub.sub_drawing_number, origin, vRot, vScale, true, cellLibrary);
            }
        }

        /// <summary>
        /// Splits one rail point's bridge_station rows into runs of equal route_code. The query
        /// sorts by route_code, so each route forms exactly one run. For example, rows A, A, B give
        /// [[A, A], [B]]. No rows gives an empty list.
        /// </summary>
        private List<List<bridge_station>> GetSubs(string railpoint)
        {
            List<List<bridge_station>> qiaos = new List<List<bridge_station>>();
            bridge_station b = new bridge_station();
            // Doubles any single quote in the code so it stays inside the SQL string literal. A
            // null code becomes an empty string.
            string wherestr = string.Format("rail_point_code = '{0}'order by route_code", (railpoint ?? string.Empty).Replace("'", "''"));
            List<bridge_station> bridge_stations = bridge_station.GetList(b.GetList(wherestr));
            if (bridge_stations.Count == 0)
            {
                return qiaos;
            }
            string currentroutecode = bridge_stations[0].route_code;
            List<bridge_station> group = new List<bridge_station>();
            int index = 0;
            foreach (bridge_station item in bridge_stations)
            {
                // A route change closes the current group and starts a new one with this row.
                if (item.route_code != currentroutecode)
                {
                    qiaos.Add(group);
                    group = new List<bridge_station>();
                    group.Add(item);
                    currentroutecode = item.route_code;
                }
                else
                {
                    group.Add(item);
                }
                // The last row closes the final group, because no later route change will do it.
                if (index == bridge_stations.Count - 1)
                {
                    qiaos.Add(group);
                }
                ++index;
            }
            return qiaos;
        }

        /// <summary>
        /// Builds the single bridge found by code. The bridge's own route alignment serves as both
        /// the corridor path and the station reference, and its length comes straight from the
        /// bridge row.
        /// </summary>
        private void CreateOneBridge(string milavanCode)
        {
            bridge bridge = GetBridge(milavanCode);
            route route = GetRoute( bridge.route_code);
            CivilFeatureFactory lineFactory = CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(
               ActiveObjectSpace, @"Alignment\Geom_Baseline", typeof(LinearEntity2d));
            // If the route's alignment is not in the model, the method returns before anything is
            // deleted or created.
            LinearEntity2dInPlan referenceEntity = LinearEntityTools.GetLinearEntityFromName(route.route_name, Model) as LinearEntity2dInPlan;
            if (referenceEntity == null)
            {
                return;
            }
            Delecor(bridge.name, referenceEntity);
            ActiveObjectSpace.StartTransientMode();
            Corridor corridor = CorridorTools.NewCorridor(referenceEntity, bridge.name, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistChanges(corridor);
            // The superstructure drop uses the distance along the alignment of the station string,
            // with station equations applied, as the piers below do.
            double currentsta = StationEquationTools.GetDistanceFromStationString(referenceEntity, bridge.start_station);
            double endsta = currentsta + (double)bridge.length;
            string dropFile = Path.Combine( EBDSystem.Instance.AppDataTemplatesPath, bridge.super_itl_name);
            CorridorTools.AddCorridorDrop(corridor, dropFile, bridge.super_section_drawing_number, currentsta, endsta, 10, ActiveObjectSpace, Model);
            ActiveObjectSpace.PersistTransients();

            string cellLibrary =Path.Combine(EBDSystem.Instance.DgnlibTempaltePath, bridge.sub_model_name);
            KSJCell.AttachLibrary(cellLibrary);
            List<double> spans = new List<double>();
            KSJString.SplitToSpan(bridge.span_expression, ref spans);
            // Pier positions use the distance along the alignment for the same station string, as
            // the drop above does.
            currentsta = StationEquationTools.GetDistanceFromStationString(referenceEntity, bridge.start_station);
            endsta = currentsta + (double)bridge.length;
            List<double> slocations = new List<double>();
            slocations.Add(currentsta);
            for (int i = 0; i < spans.Count; ++i)
            {
                currentsta += Math.Abs(spans[i]);
                slocations.Add(currentsta);
            }
            // Same rule as in PlaceQiao: the end location is added only when the last span stops
            // more than 0.5 short of start plus length.
            if (endsta- slocations.Last() > 0.5)
            {
                slocations.Add(endsta);
            }
            

            for (int i = 0; i < slocations.Count; ++i)
            {
                currentsta = slocations[i];

                // Each location's point and orientation are taken from the same route alignment at
                // that distance, so the cells follow its curvature.
                DPoint3d origin = AlignmentUtil.GetPointAtThreeDSpace(referenceEntity, currentsta, 0);
                Matrix3d matrix3 = GetMatrix(referenceEntity, currentsta, true);
                DMatrix3d
                   vRot = new DMatrix3d(matrix3.RowX.X, matrix3.RowX.Y, matrix3.RowX.Z, matrix3.RowY.X, matrix3.RowY.Y, matrix3.RowY.Z, matrix3.RowZ.X, matrix3.RowZ.Y, matrix3.RowZ.Z);
                DPoint3d vScale = new DPoint3d(1, 1, 1);
                KSJCell.PlaceCellFromLib(bridge.sub_drawing_number, origin, vRot, vScale, true, cellLibrary);
            }
        }
    }
}
