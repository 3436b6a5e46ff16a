/*
 * Writes the geometry of a chosen alignment into the route database tables. OnInstall asks the
 * user to pick one alignment accepted by AlignmentWithProfileCriteria. MoveToNextState then moves
 * to EndOfCommand, runs PersistForState and exits. PersistForState has ExportBMRoute_Data extract
 * the route header plus JD, DL and slope lists. It inserts the header under the active project and
 * rail point, then inserts each list entry as a child row pointing at the new route code.
 */
using System;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.UI;
using Bentley.CifNET.Objects;
using Bentley.CifNET.UI.Tools;
using Bentley.CifNET.Geometry;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.Tool;
using KSJ.PublicFunc.BMData;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.Command.SelectionCriteria;
using KSJ.SDK.MstnNet;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 导出基准线线路模型命令类
    /// </summary>
    public class ExportRouteModelCommand : KSJGeometryCommand
    {
        #region 成员变量

        /// <summary>
        /// Only SelectAlignment and EndOfCommand are used.
        /// </summary>
        internal enum CommandState
        {
            StartOfCommand = 0,

            SelectAlignment = 1,

            EndOfCommand = 2
        }

        /// <summary>
        /// Holds the located alignment; AlignmentElementInPlan turns its object key into the plan
        /// entity.
        /// </summary>
        private ObjectEntryDescriptor mAlignmentEntry;

        private CommandState mCurrentCommandState;

        #endregion 成员变量

        #region 属性

        const string COMMAND_STRING = "EBDPSCmd ExportRouteModel";

        /// <summary>
        /// 当前选定平面线
        /// </summary>
        public LinearEntity2dInPlan AlignmentElementInPlan
        {
            get
            {
                ObjectKey alignmentObjKey = mAlignmentEntry.ObjectKey;

                // Yields null when nothing has been located, or when the object behind the key is
                // not a LinearEntity2dInPlan, because the as cast gives null in that case.
                if (alignmentObjKey != null)
                    return base.ActiveObjectSpace.GetObject(alignmentObjKey) as LinearEntity2dInPlan;

                return null;
            }
        }

        #endregion 属性

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExportRouteModelCommand() : base("ExportRouteModelCommand")
        {
            Initalize();
        }

        #endregion 构造函数

        #region 公共方法

        /// <summary>
        /// 初始化函数
        /// </summary>
        private void Initalize()
        {            
            // The key LocateAlignment names the entry, and AlignmentWithProfileCriteria filters
            // which objects can be picked.
            mAlignmentEntry = base.AddObjectEntry("LocateAlignment", new AlignmentWithProfileCriteria());
        }

        #endregion 公共方法

        #region 重载函数

        protected override void OnBeforeRestartCommand()
        { }

        protected override string KeyIn => COMMAND_STRING;

        public static string KeyInCommand => COMMAND_STRING;

        protected override void OnExit()
        { }

        protected override void ProcessInstallParams(String unparsedParams)
        {
            if (string.IsNullOrEmpty(unparsedParams))
                return;
        }

        /// <summary>
        /// Starts in SelectAlignment, so the first prompt asks for an alignment.
        /// </summary>
        protected override bool OnInstall()
        {
            // set command prerequisites
            base.SetPrerequisites(true);

            mCurrentCommandState = CommandState.SelectAlignment;
            PromptForCurrentState(mCurrentCommandState);
            return true;
        }

        /// <summary>
        /// Any call ends the command. The state is set before prompting, and prompting for
        /// EndOfCommand does nothing, so the export in PersistForState is the last step before
        /// Exit.
        /// </summary>
        protected override void MoveToNextState()
        {
            CommandState currentState = mCurrentCommandState;
            CommandState nextState = CommandState.EndOfCommand;

            if (currentState == CommandState.SelectAlignment)
            {
                nextState = CommandState.EndOfCommand;
            }

            mCurrentCommandState = nextState;

            PromptForCurrentState(mCurrentCommandState);

            if (nextState == CommandState.EndOfCommand)
            {
                PersistForState(nextState);
                base.Exit();
            }

            return;
        }
        #endregion 重载函数

        #region 私有方法

        /// <summary>
        /// 根据当前状态执行下一步操作
        /// </summary>
        /// <param name="currentState">当前命令状态</param> 
        private void PromptForCurrentState(CommandState currentState)
        {
            List<ParameterEntryDescriptor> parameterEntries = new List<ParameterEntryDescriptor>();

            if (currentState == CommandState.SelectAlignment)
            {
                // prompt for alignment
                base.SelectSingleObject(mAlignmentEntry,
                                   GetCurrentPromptMessage(currentState),
                                   GetCurrentStatusPromptMessage(currentState), false);
            }

            return;
        }

        /// <summary>
        /// The same text serves as both the prompt and the status prompt for the selection.
        /// </summary>
        private string GetCurrentPromptMessage(CommandState currentState)
        {
            if (currentState == CommandState.SelectAlignment)
                return "选择线路";

            return "";
        }

        private string GetCurrentStatusPromptMessage(CommandState currentState)
        {
            if (currentState == CommandState.SelectAlignment)
                return "选择线路";

            return "";
        }

        private void PersistForState(CommandState state)
        {            
            BMRoute_Data bmRoute = null;
            List<BMRoute_JDData> bmRouteJD = null;//交点参数数据
            List<BMRoute_DlData> bmRouteDL = null;
            List<BMRoute_SlopeData> bmRouteSlope = null;
            // All four out values come from the selected alignment in the active object space. The
            // header is stored first because every child row needs its route code.
            ExportBMRoute_Data.GetExportBMRoute_Data(this.AlignmentElementInPlan, KSJ.SDK.KSJApplication.ActiveObjectSpace, out bmRoute, out bmRouteJD, out bmRouteDL, out bmRouteSlope);
            // When the route insert fails this returns an empty string, and no child rows are
            // written.
            string route_code = ConverToDBRoute(milavan.BIMDesign.UI.ProjectManager.Instance.ActiveProjectCode, milavan.BIMDesign.UI.ProjectManager.Instance.ActiveRailPointCode, bmRoute);
            if (string.IsNullOrEmpty(route_code))
                return;
            // Children are written in the order JD, DL, slope. A failed insert stops only its own
            // list, and the next list is still written.
            ConverToDBRouteJD(route_code, bmRouteJD);           
            ConverToDBRouteDL(route_code, bmRouteDL);
            ConverToDBRouteSlope(route_code, bmRouteSlope);
        }

        /// <summary>
        /// 根据车站dgn模型相关数据建立数据库接口，作为路基模块与道床模块的设计依据
        /// </summary>
        /// <param name="projectCode"></param>
        /// <param name="railPointCode"></param>
        /// <param name="bmRoute"></param>
        private string ConverToDBRoute(string projectCode, string railPointCode, BMRoute_Data bmRoute)
        {
            milavan.BIMDesign.DB.route route = new DB.route();
            // The project and rail point codes are the active ones in ProjectManager at the time
            // the export runs.
            route.project_code = projectCode;
            route.rail_point_code = railPointCode;
            // The route code is a new GUID made here, so each export creates a new route row
            // instead of updating an existing one.
            route.route_code = Guid.NewGuid().ToString();
            route.start_elevation = bmRoute.StartElevation;

            route.start_x = bmRoute.StartX;
            route.start_y = bmRoute.StartY;
            route.start_station = bmRoute.StartStation;
            route.last_straight_len = bmRoute.LastLength;
            route.route_name = bmRoute.RoadName;
            // A return value of 0 from Add is treated as failure.
            if (route.Add() == 0)
            {
                System.Windows.Forms.MessageBox.Show("线路表添加失败");
                return string.Empty;
            }
            // The returned code is the GUID assigned above, and all child rows share it.
            return route.route_code;
        }

        private void ConverToDBRouteDL(string route_code, List<BMRoute_DlData> bmRouteDL)
        {
            // Each entry gets its own GUID key plus the shared route code. The first failed insert
            // shows a notice and ends the loop, leaving earlier rows stored.
            foreach (BMRoute_DlData dlData in bmRouteDL)
            {
                DB.route_dl routeDL = new DB.route_dl();
                routeDL.route_dl_code = Guid.NewGuid().ToString();
                routeDL.route_code = route_code;
                routeDL.pre_station = dlData._pre_station;
                routeDL.post_station = dlData._post_station;
                routeDL.no = dlData._no;

                if (routeDL.Add() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("断链表添加失败");
                    return;
                }
            }          
        }

        private void ConverToDBRouteSlope(string route_code, List<BMRoute_SlopeData> bmRouteSlope)
        {
            foreach (BMRoute_SlopeData slopeData in bmRouteSlope)
            {
                DB.route_slope routeSlope = new DB.route_slope();
                routeSlope.route_slope_code = Guid.NewGuid().ToString();
                routeSlope.route_code = route_code;
                routeSlope.station = slopeData._station;
                // The slope is multiplied by 100 before it is stored, so 0.012 from the source
                // becomes 1.2.
                routeSlope.slope = slopeData._slope * 100;

                routeSlope.length = slopeData._length;
                routeSlope.no = slopeData._no;
                routeSlope.radius = slopeData._radius;

                if (routeSlope.Add() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("线路坡度表添加失败");
                    return;
                }
            }
        }

        /// <summary>
        /// Copies each JD entry's position, transition lengths, curve direction and circular
        /// values. The first failed insert shows a notice and stops the loop.
        /// </summary>
        private void ConverToDBRouteJD(string route_code, List<BMRoute_JDData> bmRouteJD)
        {
            foreach (BMRoute_JDData jdData in bmRouteJD)
            {
                DB.route_jd routeJD = new DB.route_jd();
                routeJD.route_jd_code = Guid.NewGuid().ToString();
                routeJD.route_code = route_code;
                routeJD.jd_no = jdData._jd_no;
                routeJD.jd_x = jdData._jd_x;
                routeJD.jd_y = jdData._jd_y;
                routeJD.post_trans_len = jdData._post_trans_len;
                routeJD.pre_trans_len = jdData._pre_trans_len;
                routeJD.curve_dir = jdData._curve_dir;
                routeJD.circular_len = jdData._circular_len;
                routeJD.circular_radius = jdData._circular_radius;

                if (routeJD.Add() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("交点参数表添加失败");
                    return;
                }
            }
        }

        #endregion 私有方法
    }
}
