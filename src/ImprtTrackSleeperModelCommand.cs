/*
 * Places sleeper models for the active rail point instead of building corridors. PersistForState
 * first calls ClearCells. For a station, it then groups the sleeper records by route and passes
 * each record, with the route's plan entity, to PlaceGuizheng. For other rail point types, it
 * passes the code from the active file's navigation object to PlaceQuJian and fits the view.
 * GetMatrix builds an orientation from the route's direction at a given distance.
 */
using System;
using System.Collections.Generic;
using Bentley.WMBU.uStn.Base;
using KSJ.SDK.MstnNet;
using Bentley.MstnPlatformNET;
using KSJ.SDK.MstnCommon.RoadwayDesigner;
using Bentley.CifNET.GeometryModel;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.DB;
using Bentley.Interop.MicroStationDGN;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 导入轨枕模型
    /// </summary>
    public partial class ImprtTrackSleeperModelCommand : ImprtBaseCommand
    {
        //轨枕
        private const string COMMAND_STRING = "EBDPSCmd ImportSleeperModel";

        /// <summary>
        /// Passes "ImportSleeperModel" to the base command; the key-in text is the same name with
        /// the "EBDPSCmd " prefix.
        /// </summary>
        public ImprtTrackSleeperModelCommand()
            : base("ImportSleeperModel")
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
        /// Returns null when no sleeper record has this code; otherwise the record is loaded into a
        /// fresh instance.
        /// </summary>
        private track_sleeper GetTrackSleeper(string track_sleeper_code)
        {
            track_sleeper trsleeper = new track_sleeper();
            if (!trsleeper.Exists(track_sleeper_code))
                return null;
            trsleeper.GetModel(track_sleeper_code);
            return trsleeper;
        }

        protected override void MoveToNextState()
        {
        }
        /// <summary>
        /// 安装轨枕
        /// </summary>
        /// <returns></returns>
        protected override bool OnInstall()
        {
            // The import runs inside install and Exit follows at once, so MoveToNextState never
            // has to advance any state.
            SetPrerequisites(true);
            PersistForState();

            Exit();

            return true;
        }

        /// <summary>
        /// Returns the zero matrix when the road or its geometry is absent. Otherwise it reads the
        /// normal vector at distance dis with zero offset, reverses it, and returns the rotation
        /// that carries the X axis onto the reversed vector. Example: a normal of (0, 1, 0) becomes
        /// (0, -1, 0), which gives a rotation of -90 degrees about Z.
        /// </summary>
        private Matrix3d GetMatrix(LinearEntity2dInPlan road, double dis)
        {

            Matrix3d tran_mat = GeneralUtil.ComApp.Matrix3dZero();
            if (road == null || road.BaseGeometry == null)
                return tran_mat;
            var normalize_vector = road.BaseGeometry.GetPointAtDistanceOffset(dis, 0).NormalVector;

            Point3d pointFrom = GeneralUtil.ComApp.Point3dFromXYZ(1, 0, 0);
            Point3d pointTo = GeneralUtil.ComApp.Point3dFromXYZ(normalize_vector.X, normalize_vector.Y, normalize_vector.Z);
            pointTo.X *= -1;
            pointTo.Y *= -1;
            pointTo.Z *= -1;
            return GeneralUtil.ComApp.Matrix3dFromRotationBetweenVectors(ref pointFrom, ref pointTo);
        }

        private void PersistForState()
        {
            try
            {
                NavRailPointObject railpoint = ProjectManager.Instance.ActiveRailPoint;
                if (railpoint == null)
                    return;
                // Runs before either branch, so both the station import and the single import
                // start from a model with no existing cells.
                ClearCells();//清除所有存在的cell
                //1.车站导入整个车站的轨枕
                if (railpoint.RailPointType == EBDEnum.RailPointTypes.Station)
                {
                    List<List<track_sleeper_station>> subs_all = GetSubs(ProjectManager.Instance.ActiveRailPointCode);
                    foreach (List<track_sleeper_station> subs in subs_all)
                    {
                        if (subs.Count == 0)
                            continue;
                        string roadname = GetRouteName2(ProjectManager.Instance.ActiveRailPointCode, subs[0].route_code);

                        // Routes with no matching plan entity are skipped with no message.
                        LinearEntity2dInPlan road = AlignmentUtil.GetPlanEntityOfRoad(roadname, Model, true) as LinearEntity2dInPlan;
                        if (road != null)
                        {
                           
                            foreach (track_sleeper_station sub in subs)
                            {
                                PlaceGuizheng(sub, road);
                                
                            }
                            
                        }
                    }


                }
                //2.区间导入单个轨枕
                else
                {
                    NavFileObject modelFile = railpoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.TrackSleeper);
                    if (modelFile == null || string.IsNullOrEmpty(modelFile.milavanCode))
                        return;
                    PlaceQuJian(modelFile.milavanCode);
                    KSJKeyIn.KeyIn("EBDCmd FitAllView");
                }
            }
            catch (Exception ex)
            {
                // This command shows no progress bar, so it only reports the message.
                MessageCenter.Instance.ShowErrorMessage("创建轨枕失败", ex.Message, true);
                return;
            }
        }

        /// <summary>
        /// Reads the sleeper station records of the rail point, ordered by route_code, and splits
        /// them into runs of equal route_code; single quotes in the code are doubled first, and an
        /// empty result gives an empty outer list.
        /// </summary>
        private List<List<track_sleeper_station>> GetSubs(string railpoint)
        {
            List<List<track_sleeper_station>> consubs = new List<List<track_sleeper_station>>();

            track_sleeper_station substation = new track_sleeper_station();
            string where = string.Format("rail_point_code = '{0}'order by route_code", (railpoint ?? string.Empty).Replace("'", "''"));
            List<track_sleeper_station> list = track_sleeper_station.GetList(substation.GetList(where));
            if (list.Count == 0)
                return consubs;
            string nowCode = list[0].route_code;
            List<track_sleeper_station> group = new List<track_sleeper_station>();
            int count = 0;
            foreach (track_sleeper_station model in list)
            {
                // On a change of route the finished group is stored and a new one starts; the last
                // record, found through count, stores the final group.
                if (model.route_code != nowCode)
                {
                    consubs.Add(group);
                    group = new List<track_sleeper_station>();
                    group.Add(model);
                    nowCode = model.route_code;
                }
                else
                {
                    group.Add(model);
                }
                if (count == list.Count - 1)
                {
                    consubs.Add(group);
                }
                count = count + 1;
            }
            return consubs;
        }
    }
}
