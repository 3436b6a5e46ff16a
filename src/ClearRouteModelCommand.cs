/*
 * Deletes the stored route record of the current design file together with its DL, slope and JD
 * rows. OnInstall does all the work at once: it calls PersistForState and then Exit, so no input
 * is asked for and MoveToNextState stays empty. PersistForState finds the route code and passes it
 * to the four ClearDBRoute methods, each of which deletes rows by route_code. Exceptions are
 * caught and shown in the message center.
 */
using System;
using Bentley.MstnPlatformNET;
using KSJ.SDK.Command.KSJCommand;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.PreStation
{       
    /// <summary>
    /// 删除基准线线路模型命令类
    /// </summary>
    public class ClearRouteModelCommand : KSJGeometryCommand
    {
        #region 属性

        const string COMMAND_STRING = "EBDPSCmd ClearRouteModel";

        #endregion 属性

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ClearRouteModelCommand() : base("ClearRouteModel")
        { }

        #endregion 构造函数

        #region 重载函数

        protected override void OnBeforeRestartCommand()
		{ }

		protected override string KeyIn => COMMAND_STRING;

        public static string KeyInCommand => COMMAND_STRING;

        protected override void OnExit()
		{ }

		/// <summary>
		/// Accepts any install parameters and ignores them.
		/// </summary>
		protected override void ProcessInstallParams(String unparsedParams)
		{
			if(string.IsNullOrEmpty(unparsedParams))
				return;
		}

        /// <summary>
        /// The whole clear runs inside install, before Exit, so the command ends in the same call
        /// that started it.
        /// </summary>
        protected override bool OnInstall()
        {
            // set command prerequisites
            base.SetPrerequisites(true);

            PersistForState();
            base.Exit();
            
            return true;
        }
        #endregion 重载函数

        #region 私有方法
        /// <summary>
        /// The route row goes first and is skipped when absent. The DL, slope and JD clears still
        /// run in that case, so child rows carrying the same route code are removed as well.
        /// </summary>
        private void ClearDBRoute(string route_code, string railPointCode)
        {
            DB.route route = new DB.route();
            if (!route.Exists(route_code)) 
            {
                return;
            }

            route.Delete(route_code);
        }

        private void ClearDBRouteDL(string route_code)
        {
            DB.route_dl routeDL = new DB.route_dl();
            // Single quotes are doubled before the code is placed between quotes, so a'b gives
            // route_code = 'a''b'. A null code formats as an empty string, giving route_code = ''.
            string strWhere = string.Format("route_code = '{0}' ", route_code?.Replace("'", "''"));
            System.Data.DataSet ds = routeDL.GetList(strWhere);
            // No data set or no tables means there is nothing to delete; otherwise rows are
            // deleted one at a time by their route_dl_code key.
            if (null == ds || null == ds.Tables || ds.Tables.Count == 0)
            {
                return;
            }

            foreach (System.Data.DataRow item in ds.Tables[0].Rows)
            {
                routeDL.Delete(item["route_dl_code"].ToString());
            }
        }

        private void ClearDBRouteSlope(string route_code)
        {
            DB.route_slope slope = new DB.route_slope();
            string strWhere = string.Format("route_code = '{0}' ", route_code?.Replace("'", "''"));
            System.Data.DataSet ds = slope.GetList(strWhere);
            if (null == ds || null == ds.Tables || ds.Tables.Count == 0)
            {
                return;
            }

            // Follows the same pattern as the DL rows, keyed by route_slope_code.
            foreach (System.Data.DataRow item in ds.Tables[0].Rows)
            {
                slope.Delete(item["route_slope_code"].ToString());
            }
        }

        /// <summary>
        /// Clears the intersection-point (curve) rows.
        /// </summary>
        private void ClearDBRouteJD(string route_code)
        {
            DB.route_jd routeJD = new DB.route_jd();
            string strWhere = string.Format("route_code = '{0}' ", route_code?.Replace("'", "''"));
            System.Data.DataSet ds = routeJD.GetList(strWhere);
            if (null == ds || null == ds.Tables || ds.Tables.Count == 0)
            {
                return;
            }
        
            // Each matched row is deleted by its route_jd_code.
            foreach (System.Data.DataRow item in ds.Tables[0].Rows)
            {
                routeJD.Delete(item["route_jd_code"].ToString());
            }
        }
        #endregion 私有方法

        #region 公共方法

        protected override void MoveToNextState()
        {
            // 一次性完成命令，不存在多步状态
        }

        /// <summary>
        /// The route code is the milavanCode of the route node for the active design file. With no
        /// active rail point, or no such node or code, nothing is deleted.
        /// </summary>
        private void PersistForState()
        {
            try
            {
                // 获取当前选中车站对象
                NavRailPointObject NavigateRP = ProjectManager.Instance.ActiveRailPoint;
                if (null == NavigateRP)
                {
                    return;
                }

                // 获取基准线（站前或站后）设计文件导航节点
                NavFileObject NavigateFile = NavigateRP.GetNavFileObjectFromActiveDgnFile(Core.EBDEnum.CivilTypes.Route);
                // A missing file node or an empty code stops here, before any delete, so nothing
                // is partly cleared.
                if (null == NavigateFile || string.IsNullOrEmpty(NavigateFile.milavanCode))
                {
                    return;
                }

                // 开始清除线路数据项
                ClearDBRoute(NavigateFile.milavanCode, NavigateRP.milavanCode);
                ClearDBRouteDL(NavigateFile.milavanCode);
                ClearDBRouteSlope(NavigateFile.milavanCode);
                ClearDBRouteJD(NavigateFile.milavanCode);
            }
            catch (Exception ex)
            {
                MessageCenter.Instance.ShowErrorMessage("创建线路失败", ex.Message, true);
            }

            return;
        }

        #endregion 公共方法
    }
}
