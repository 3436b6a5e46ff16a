/*
 * Builds a tunnel corridor for the active tunnel drawing from its database records, then places
 * and trims an auxiliary cavern cell for each cavern record of that tunnel. OnInstall runs the
 * whole build through PersistForState and then exits, so the command has no interactive states.
 * PersistForState stores the new corridor and its alignment in mcor and mWorkAlignment, and the
 * cavern methods read both fields, so they must be set before CreateSingleTunnelAuxiliary runs.
 * Each placed cavern cell is split into child elements by level, combined with corridor surfaces
 * through MeshSubtractOp, and regrouped into one cell named after the cavern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.Core.GeneralUtil;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.PreStation.SlopeSlendering;
using milavan.BIMDesign.UI;
using KSJ.SDK.CivilCorridor;
using KSJ.SDK.CivilNet;
using KSJ.SDK.CivilSystem.Factory;
using KSJ.SDK.CivilSystem.ITL;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.Helper;
using Bentley.CifNET.Objects.Data;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using System.Windows.Forms;
using Element = Bentley.DgnPlatformNET.Elements.Element;
using SharedCellElement = Bentley.DgnPlatformNET.Elements.SharedCellElement;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 布站-隧道模型
    /// </summary>   
    public class ImprtTunnelModelCommand : ImprtBaseCommand
    {
        /// <summary>
        /// Key-in string returned by both the KeyIn override and the static KeyInCommand property.
        /// </summary>
        private const string COMMAND_STRING = "EBDPSCmd ImportTunnelModel";

        /// <summary>
        /// Alignment of the corridor built in PersistForState. CreateAuxiliaryElement returns null
        /// without placing anything while this is still null.
        /// </summary>
        private LinearEntity2dInPlan mWorkAlignment;

        /// <summary>
        /// Corridor built in PersistForState. The cavern methods read its drops and surface
        /// entities and persist it after each cavern.
        /// </summary>
        private Corridor mcor;

        /// <summary>
        /// 
        /// </summary>
        public ImprtTunnelModelCommand() : base("ImportTunnelModel")
        {
        }


        /// <summary>
        /// Left empty: the command finishes inside OnInstall, so there is nothing to reset on
        /// restart.
        /// </summary>
        protected override void OnBeforeRestartCommand()
        {
          
        }

        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        public static string KeyInCommand
        {
            get { return COMMAND_STRING; }
        }
        protected override void OnExit()
        {
        }

        /// <summary>
        /// Install parameters are ignored; all input comes from the active drawing and the
        /// database.
        /// </summary>
        protected override void ProcessInstallParams(string unparsedParams)
        {
        }
        /// <summary>
        /// 获取数据库中的地下通道信息
        /// </summary>
        /// <param name="tunnel_code"></param>
        /// <returns></returns>
        tunnel GetTunnel(string tunnel_code)
        {
            #region 获取数据库中的地通信息
            // Returns null for an unknown code; otherwise GetModel loads the matching record into
            // this instance.
            tunnel t = new tunnel();
            if (!t.Exists(tunnel_code))
                return null;
            t.GetModel(tunnel_code);
            #endregion
            return t;
        }
        /// <summary>
        /// 获取数据库中的路线信息
        /// </summary>
        /// <param name="route_code"></param>
        /// <returns></returns>
        route GetRoute(string route_code)
        {
            #region 获取数据库中的路线信息
            // Same lookup pattern as GetTunnel: null when the code does not exist, otherwise the
            // loaded record.
            route t = new route();
            if (!t.Exists(route_code))
                return null;
            t.GetModel(route_code);
            #endregion
            return t;
        }
        /// <summary>
        /// 获取地下通道洞室信息
        /// </summary>
        /// <param name="tunnel_code"></param>
        /// <returns></returns>
        List<tunnel_cavern> GetTunnelCavern(string tunnel_code)
        {
            // Loads every cavern record and keeps those whose tunnel_code equals the argument
            // exactly, in the order the list returns them. The result is an empty list when none
            // match.
            var cs = tunnel_cavern.GetList(new tunnel_cavern().GetList(""));
            List<tunnel_cavern> list = new List<tunnel_cavern>();
            foreach (var item in cs)
            {
                if (item.tunnel_code == tunnel_code)
                {
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// Left empty because OnInstall exits before any state change could happen.
        /// </summary>
        protected override void MoveToNextState()
        {

        }


        /// <summary>
        /// The whole build runs synchronously at install time, and Exit follows right after, so no
        /// data point is ever requested.
        /// </summary>
        protected override bool OnInstall()
        {
            SetPrerequisites(true);
            PersistForState();
            Exit();
            return true;
        }

        /// <summary>
        /// Each step depends on the one before it. If a lookup returns null, the method returns
        /// silently, or the resulting exception is reported by the catch below.
        /// </summary>
        private void PersistForState()
        {

            try
            {
                #region 1、获取断链
                // Three preconditions end the command silently: no active rail point, no tunnel
                // navigation object for the active DGN, or an empty milavanCode, which is the
                // tunnel key used below.
                var stationRoot = ProjectManager.Instance.ActiveRailPoint;
                if (stationRoot == null) return;
                var rootdgn = stationRoot.GetNavFileObjectFromActiveDgnFile(CivilTypes.Tunnel);
                if (rootdgn == null) return;
                if (string.IsNullOrEmpty(rootdgn.milavanCode)) return;

                #endregion
                #region 获取路线纵断面

                #region 1.1获取数据库中的地下通道信息
                // The tunnel record is looked up by the drawing's milavanCode, and its route_code
                // then selects the route record.
                tunnel t1 = GetTunnel(rootdgn.milavanCode);
                #endregion
                #region 1.2获取数据库中的路线信息
                route r = GetRoute(t1.route_code);
                #endregion

                #region  1.3. 打开内存线形文件
                var alignmentFeatureDefinition = CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(ActiveObjectSpace, @"Alignment\Geom_Baseline", typeof(LinearEntity2d));
                // The alignment is found in Model by the route's name. Anything that is not a
                // LinearEntity2dInPlan ends the command before old models are cleared.
                LinearEntity2dInPlan alignment2d = KSJ.SDK.CivilCorridor.LinearEntityTools.GetLinearEntityFromName(r.route_name, Model) as LinearEntity2dInPlan;
                if (alignment2d == null)
                    return;
                #endregion
                #endregion
                #region 2清除原有hkmstation模型，以及数据库中存储的Mesh信息
                // 1、 查找并删除原有工程中的dgn文件以及Mesh信息
                ClearCells();
                // Previous output is cleared first so that rerunning the command does not leave a
                // second corridor or earlier cavern cells.
                Delecor(t1.name, alignment2d);
                #endregion
                #region 3.搭建地下通道模型
                // Transient changes opened here are committed by PersistTransients after the drop
                // is added. The corridor itself is persisted at once so the drop can be attached
                // to it.
                ActiveObjectSpace.StartTransientMode();

                Corridor cor = KSJ.SDK.CivilCorridor.CorridorTools.NewCorridor(alignment2d, t1.name, ActiveObjectSpace, Model);
                ActiveObjectSpace.PersistChanges(cor);
                // The start and end station strings are turned into distances along this alignment,
                // as the caverns' stations are, and bound the template drop.
                double sta = KSJ.SDK.CivilCorridor.StationEquationTools.GetDistanceFromStationString(alignment2d, t1.start_station);
                double staend = KSJ.SDK.CivilCorridor.StationEquationTools.GetDistanceFromStationString(alignment2d, t1.end_station);
                // The template library file is resolved under the application's template folder by
                // the tunnel's itl_name, and section_drawing_number selects the template inside
                // it.
                string strTemplateFile = Path.Combine(EBDSystem.Instance.AppDataTemplatesPath, t1.itl_name);
                KSJ.SDK.CivilCorridor.CorridorTools.AddCorridorDrop(cor, strTemplateFile, t1.section_drawing_number, sta, staend, 10, ActiveObjectSpace, Model);
                ActiveObjectSpace.PersistTransients();
                // Both fields are set only after the corridor and its drop exist, because the
                // cavern methods below read them.
                this.mcor = cor;
                this.mWorkAlignment = alignment2d;
                #region 创建辅助洞室
                // Caverns are processed one at a time. Each call opens and commits its own
                // transient session, and each trims against the corridor as left by the previous
                // cavern.
                var cavitys = GetTunnelCavern(t1.tunnel_code);
                foreach (var cavity in cavitys)
                {
                    CreateSingleTunnelAuxiliary(ActiveObjectSpace, Model, t1, cavity);
                }
                #endregion
                // Zooms to fit so the new corridor and caverns are visible.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including a failed mesh cut rethrown by
                // MeshSubtractOp, ends the build and is shown to the user with its message.
                MessageCenter.Instance.ShowErrorMessage("创建隧道失败", ex.Message, true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectSpace"></param>
        /// <param name="model"></param>
        /// <param name="tunnel"></param>
        /// <param name="auxiliaryCavity"></param>
        public void CreateSingleTunnelAuxiliary(IObjectSpace objectSpace, GeometricModel model, tunnel tunnel, tunnel_cavern auxiliaryCavity)
        {
            #region 设置定位半径
            // Transient mode is paired with PersistTransients at the end of this method.
            objectSpace.StartTransientMode();

            // Scans the corridor's drops and stops at the first template that has components whose
            // name contains the searched prefix. The side passed on is Right only for position "R"
            // in any letter case, and Left otherwise.
            List<TemplateDrop> Drops = CorridorTools.GetCorridorAllDrop(mcor);
            for (int i = 0; i < Drops.Count; i++)
            {
                var temp = CorridorTools.GetTemplateFormDrop(Drops[i]);
                var cd = temp.Components.Component.FindAll(t => t.name.Contains("电缆沟_"));
                if (cd.Count > 0)
                {
                    CavityLeftSide cs = CavityLeftSide.Left;
                    if (auxiliaryCavity.position.ToUpper() == "R")
                    {
                        cs = CavityLeftSide.Right;
                    }
                    double offsetx = 0;
                    double offsetZ = 0;
                    GetPlacePointOffset(temp, cd.ToArray(), cs, ref offsetx, ref offsetZ);
                    break;
                }
            }
            #endregion

            // Places the cavern cell at its station. The result is null if no alignment is set or
            // the placed id is not found.
            Element HekouWireFrameElement = CreateAuxiliaryElement(mWorkAlignment, auxiliaryCavity);

            // Children are taken from the placed cell, so trimming works on its parts by level.
            List<Element> allSub = GetAllSub(HekouWireFrameElement);

            // Trimming must run while the placed cell still exists, because its children are the
            // inputs.
            TailorAuxiliaryCavity( objectSpace, model, tunnel, auxiliaryCavity, allSub);

            //删除线框模型
            if (HekouWireFrameElement != null)
            {
                // The placed cell is deleted only after TailorAuxiliaryCavity has built the
                // combined cell from the trimmed parts.
                HekouWireFrameElement.DeleteFromModel();
            }
            objectSpace.PersistChanges(mcor);
            objectSpace.PersistTransients();
        }

        /// <summary>
        /// 获取组件的相对偏移量（左上角或右上角的坐标）
        /// </summary>
        /// <param name="itlTemp"></param>
        /// <param name="components"></param>
        /// <param name="eLocation"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetZ"></param>
        public void GetPlacePointOffset(ITLTemplate itlTemp, ITLComponent[] components, CavityLeftSide eLocation, ref double offsetX, ref double offsetZ)
        {
            // Side selection and vertex lookup are chained: the first component with enough
            // vertices on the requested side supplies the corner point.
            ITLComponent component = GetSingleSideITLComponent(itlTemp, components, eLocation);
            GetComponentVertexLocation(itlTemp, component, ref offsetX, ref offsetZ);
        }


        /// <summary>
        /// 获取组件左上角或右上角的坐标
        /// </summary>
        /// <param name="itlTemp"></param>
        /// <param name="component"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetZ"></param>
        private void GetComponentVertexLocation(ITLTemplate itlTemp, ITLComponent component, ref double offsetX, ref double offsetZ)
        {
            // Both outputs are reset, so a component with too few points on either side yields (0,
            // 0).
            offsetX = 0;
            offsetZ = 0;

            // Points come back sorted by ascending X, so index 0 is the leftmost and the last
            // index is the rightmost.
            List<DPoint2d> lstPoints = this.GetITLComponentAllPointsSorted(itlTemp, component);

            //取X坐标最小的点
            DPoint2d minPoint = DPoint2d.Zero;
            // More than three points left of the centre line (X < 0) selects the leftmost point.
            // For X values -3, -2.5, -2, -1.5 the offset is (-3, its Y). This check runs first, so
            // a component with more than three points on each side always yields its leftmost
            // point.
            var lst1 = lstPoints.FindAll(p => p.X < 0);
            if (lst1.Count > 3)
            {
                minPoint = lstPoints[0];
                offsetX = minPoint.X;//左上角偏移量
                offsetZ = minPoint.Y;
                return;
            }

            //取X坐标最大的点
            DPoint2d maxPoint = DPoint2d.Zero;
            // Reached only when at most three points lie left of the centre. More than three
            // points right of it select the rightmost point.
            var lst2 = lstPoints.FindAll(p => p.X > 0);
            if (lst2.Count > 3)
            {
                maxPoint = lstPoints[lstPoints.Count - 1];
                offsetX = maxPoint.X;  //右上角偏移量
                offsetZ = maxPoint.Y;
                return;
            }
        }

        /// <summary>
        /// 获取单侧的ITL构件
        /// </summary>
        /// <param name="itlTemp"></param>
        /// <param name="components"></param>
        /// <param name="eLocation"></param>
        /// <returns></returns>
        private ITLComponent GetSingleSideITLComponent(ITLTemplate itlTemp, ITLComponent[] components, CavityLeftSide eLocation)
        {
            // Returns the first component in array order with more than three vertices on the
            // requested side of X = 0. Points exactly at X = 0 count for neither side, and null is
            // returned when no component qualifies.
            for (int i = 0; i < components.Length; i++)
            {
                //查找并细化出中间线型左、右侧的部件的点信息
                ITLComponent component = components[i];
                List<DPoint2d> lstPoints = this.GetITLComponentAllPointsSorted(itlTemp, component);

                var lst1 = lstPoints.FindAll(p => p.X < 0);
                if (lst1.Count > 3 && eLocation == CavityLeftSide.Left)
                {
                    return component;//左侧组件
                }

                var lst2 = lstPoints.FindAll(p => p.X > 0);
                if (lst2.Count > 3 && eLocation == CavityLeftSide.Right)
                {
                    return component;//右侧组件
                }
            }
            return null;
        }


        /// <summary>
        /// 获取ITL组件指定的所有的自己点并排序
        /// </summary>
        /// <param name="itlTemp"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        private List<DPoint2d> GetITLComponentAllPointsSorted(ITLTemplate itlTemp, ITLComponent component)
        {
            // Each vertex name of the component is resolved to a template point, and its x and y
            // become a 2D point in section coordinates.
            List<string> strs = component.Vertex.Select(ver => ver.name).ToList();
            List<DPoint2d> lstPoints = new List<DPoint2d>();
            foreach (string vertex in strs)
            {
                ITLPoint itlPoint = itlTemp.FindPoint(vertex);
                DPoint2d txtPoint = new DPoint2d(itlPoint.x, itlPoint.y);
                lstPoints.Add(txtPoint);
            }
            // Sorted by X only. List.Sort is not stable, so points with equal X may come back in
            // any order.
            lstPoints.Sort((p1, p2) => p1.X.CompareTo(p2.X));
            return lstPoints;
        }

        /// <summary>
        /// 获取放置坐标
        /// </summary>
        /// <param name="road"></param>
        /// <param name="dis"></param>
        /// <param name="left"></param>
        /// <returns></returns>
        Matrix3d GetMatrix(LinearEntity2dInPlan road, double dis, bool left)
        {
            // A zero matrix is returned when there is no alignment geometry.
            Matrix3d matrix3d = ComApp.Matrix3dZero();
          
            if (road == null || road.BaseGeometry == null)
            {
                return matrix3d;
            }
            // Takes the normal vector at distance dis with zero offset, so the direction depends
            // only on the alignment at that station.
            DVector3d VecDir = road.BaseGeometry.GetPointAtDistanceOffset(dis, 0 ).NormalVector;
            // Builds the rotation that turns the global X axis onto the normal, so the cell's
            // local X points along it. For the right side the target is negated, which turns the
            // cell to face the opposite way.
            Point3d pstart = ComApp.Point3dFromXYZ(1, 0, 0);
            Point3d target = ComApp.Point3dFromXYZ(VecDir.X, VecDir.Y, VecDir.Z);
            if (!left)
            {
                target.X *= -1; target.Y *= -1; target.Z *= -1;
            }
            return ComApp.Matrix3dFromRotationBetweenVectors(ref pstart, ref target);

        }

        /// <summary>
        /// 创建辅助洞未知的底图
        /// </summary>
        /// <param name="alignment"></param>
        /// <param name="auxiliaryCavity"></param>
        /// <returns></returns>
        public Element CreateAuxiliaryElement(LinearEntity2dInPlan alignment, tunnel_cavern auxiliaryCavity)
        {
            #region 计算洞口丝线坐标
            double workRadiusH = 0;
            double workRadiusV = 0;
            #region 工作半径分别计算
            // Both branches read the same two values, so the side does not change the offsets
            // here. Both nullable values must be set, or .Value throws.
            if (auxiliaryCavity.position.ToUpper() == "L")
            {
                workRadiusH = auxiliaryCavity.Horizontal_dis.Value;
                workRadiusV = auxiliaryCavity.vertical_dis.Value;
            }
            else
            {
                workRadiusH = auxiliaryCavity.Horizontal_dis.Value;
                workRadiusV = auxiliaryCavity.vertical_dis.Value;
            }
            #endregion
            #endregion

            #region 2、单元放置准备
            // mWorkAlignment is used for placement, not the alignment parameter.
            if (this.mWorkAlignment != null)
            {
                // The cell library is resolved under the dgnlib template folder by the cavern's
                // cavern_model_name.
                var cavityPath = Path.Combine(EBDSystem.Instance.DgnlibTempaltePath, auxiliaryCavity.cavern_model_name);
                // The station string is converted to a distance the same way the corridor's start
                // and end stations are.
                double sta = KSJ.SDK.CivilCorridor.StationEquationTools.GetDistanceFromStationString(this.mWorkAlignment, auxiliaryCavity.station);
                // The point lies at the station distance, offset horizontally by workRadiusH, and
                // is then raised by workRadiusV. For a horizontal distance of 5 and a vertical
                // distance of 2, it sits 5 to the side and 2 above the 3D alignment point.
                DPoint3d pHeKou = AlignmentUtil.GetPointAtThreeDSpace(this.mWorkAlignment, sta, workRadiusH);

                pHeKou.Z = pHeKou.Z + workRadiusV;
                bool left = true;
                // Only "R" in any letter case places the cell on the right. Any other position is
                // treated as left.
                if (auxiliaryCavity.position.ToUpper() == "R")
                {
                    left = false;
                }
                var matrix3 = GetMatrix(this.mWorkAlignment, sta, left);
                // The COM matrix rows are copied element by element into a DMatrix3d in the same
                // row order.
                DMatrix3d DMatrix = new DMatrix3d(matrix3.RowX.X, matrix3.RowX.Y, matrix3.RowX.Z, matrix3.RowY.X, matrix3.RowY.Y, matrix3.RowY.Z, matrix3.RowZ.X, matrix3.RowZ.Y, matrix3.RowZ.Z);
                DPoint3d DScale = new DPoint3d(1, 1, 1);

                #region 3、放置数据库中获取的辅助洞室底图
                // The cell is placed with unit scale from the library, using cavern_drawing_number
                // as the cell name.
                var ekid = KSJCell.PlaceCellFromLib(auxiliaryCavity.cavern_drawing_number, pHeKou, DMatrix, DScale, false, cavityPath);
                // The returned id is looked up in the active model so that callers get a
                // DgnPlatformNET element.
                return Session.Instance.GetActiveDgnModel().FindElementById((ElementId)ekid);
                #endregion

            }
            #endregion
            return null;
        }


        /// <summary>
        /// Returns the children of a normal cell, the dropped parts of a shared cell, and an empty
        /// list for any other element or for null.
        /// </summary>
        private List<Element> GetAllSub(Element par)
        {
            List<Element> els = new List<Element>();

            if (par is CellHeaderElement)
            {
                return (par as CellHeaderElement).GetChildren().ToList();

            }
            else if (par is SharedCellElement)
            {
                return KSJElement.DropElement(par);
            }

            return els;
        }

        /// <summary>
        /// Keeps only the elements whose level name equals the given name exactly. Elements without
        /// a level are skipped, and a null list gives an empty result.
        /// </summary>
        private List<Element> GetLevelEle(List<Element> sub, string level)
        {
            List<Element> els = new List<Element>();
            if (sub == null)
                return els;
            foreach (var ss in sub)
            {
                var ki = KSJLevelHelper.GetLevelFromElement(ss);
                if (ki != null && ki.Name == level)
                {
                    els.Add(ss);
                }
            }

            return els;
        }
        /// <summary>
        /// Pairs of a corridor surface and its trimmed replacement are collected here and applied
        /// at the end by ReplaceMesh.
        /// </summary>
        public void TailorAuxiliaryCavity(IObjectSpace objectSpace, GeometricModel model, tunnel tunnel, tunnel_cavern cavityInfo, List<Element> sub)
        {
            //保存替换数组
            List<Tuple<SurfaceEntity, Element>> reSurfaceAndElm = new List<Tuple<SurfaceEntity, Element>>();

            // Surfaces of the two arch-wall groups ("初支拱墙", "二衬拱墙") go here. They are the ones cut
            // by the cavern's outer boundary when trimming is requested.
            List<SurfaceEntity> lstManSurface = new List<SurfaceEntity>();//隧道模型初支轮廓是geoom的，碰撞需要转mesh的
            //需装岩组合的轮廓
            List<SurfaceEntity> lstSurfaceChuzhi = new List<SurfaceEntity>();

            //需装岩组合的轮廓
            List<SurfaceEntity> lstSurfaceErchen = new List<SurfaceEntity>();

            // Surface names are grouped by the text before the first underscore. Unnamed surfaces,
            // and names without an underscore, are ignored.
            foreach (var surf in mcor.SurfaceEntityNameSet.GetEntities().ToList())
            {
                if (string.IsNullOrEmpty(surf.Name))
                    continue;
                if (!surf.Name.Contains("_"))
                    continue;
                string strSurfaceName = surf.Name.Split('_')[0];

                // Inner-contour surfaces are set to construction class and persisted. They serve
                // as cutting tools for the cavern lining below.
                if (strSurfaceName == "初支内轮廓")
                {
                    lstSurfaceChuzhi.Add(surf);
                    surf.GeometryClass = GeometryClass.Construction;
                    objectSpace.PersistChanges(surf);
                }
                else if (strSurfaceName == "二衬内轮廓")
                {
                    lstSurfaceErchen.Add(surf);
                    surf.GeometryClass = GeometryClass.Construction;
                    objectSpace.PersistChanges(surf);
                }
                else if (strSurfaceName == "初支拱墙" || strSurfaceName == "二衬拱墙" )
                {
                    //中线封边
                    lstManSurface.Add(surf);
                }

            }
            #region 轮廓提出辅助洞室的模型
            List<Element> lstChuzhiEle = new List<Element>();
            List<Element> lstChuzhiExtEle = new List<Element>();
            List<Element> lstErchenEle = new List<Element>();


            // Cavern children are sorted by exact level name: outer boundary, primary support, and
            // secondary lining.
            lstChuzhiEle.AddRange(GetLevelEle(sub, "辅助洞室初支外边界"));//整
            lstChuzhiExtEle.AddRange(GetLevelEle(sub, "辅助洞室初支支护"));
            lstErchenEle.AddRange(GetLevelEle(sub, "辅助洞室二次衬砌"));

            #endregion
            // Only is_trim_tunnel equal to 1 cuts the tunnel's arch walls with the cavern's outer
            // boundary. The value must be set, or .Value throws.
            if (cavityInfo.is_trim_tunnel.Value == 1)
            {
                reSurfaceAndElm.AddRange(TailorSurfaceByElement(objectSpace, model, lstManSurface, lstChuzhiEle));
            }


            #region 初支
            // The primary-support parts are cut by the primary inner contours, and the
            // secondary-lining parts by the secondary inner contours.
            var resEle = TailorElementBySurface(objectSpace, model, lstSurfaceChuzhi, lstChuzhiExtEle);
            #endregion

            #region 二衬
            var resEle1 = TailorElementBySurface(objectSpace, model, lstSurfaceErchen, lstErchenEle);

            #endregion
            List<Element> resEles = new List<Element>();
            resEles.AddRange(resEle);
            resEles.AddRange(resEle1);
            // Nested cells of the placed cavern are kept as they are alongside the trimmed meshes.
            foreach (var e1 in sub)
            {
                if (e1 is CellHeaderElement)
                {
                    resEles.Add(e1);
                }
            }
            // The combined cell is named after the cavern and placed at the origin, which keeps
            // the children at their placed coordinates. No cell is created when nothing is
            // collected.
            if (resEles.Count > 0)
            {
                KSJCell.CreateCellElement1(cavityInfo.name, resEles, DPoint3d.Zero, false).AddToModel();
            }

            // Surface replacement runs after the cavern cell exists, and the corridor is persisted
            // so the changed surfaces are kept.
            ReplaceMesh(objectSpace, reSurfaceAndElm);
            objectSpace.PersistChanges(mcor);
        }


        /// <summary>
        /// 用模型底图切割Element
        /// </summary>
        /// <param name="objectSpace"></param>
        /// <param name="model"></param>
        /// <param name="lstSurface"></param>
        /// <param name="lst"></param>
        /// <returns></returns>
        public List<Element> TailorElementBySurface(IObjectSpace objectSpace, GeometricModel model, List<SurfaceEntity> lstSurface, List<Element> lst)
        {
            // Each element yields at most one output. An element with no usable surface is left
            // out of the result.
            List<Element> lstTailorEle = new List<Element>();
            //底图元素
            foreach (var ele in lst)
            {
                if ( ele!=null)
                {
                    // The element is turned into a mesh before cutting, with 0.001 as the
                    // tolerance argument.
                    Element BaseElement = KSJMesh.CreateMeshFromElement(ele, 0.001);
                    Element ElemResult = null;
                    foreach (var surface in lstSurface)
                    {
                        //surface 相交 ele
                        Bentley.DgnPlatformNET.Elements.Element rele = KSJPresentationEnabler.GetElementByObjectKey(objectSpace.GetObjectKey(surface));
                        if (rele != null)
                        {
                            // Cuts are chained: with surfaces S1 and S2 the result is
                            // MeshSubtractOp(MeshSubtractOp(mesh, S1), S2). A null result makes
                            // the next surface start again from the base mesh.
                            if (ElemResult == null)
                            {
                                ElemResult = MeshSubtractOp( BaseElement, rele);
                            }
                            else
                            {
                                ElemResult = MeshSubtractOp( ElemResult, rele);
                            }
                        }

                    }
                    if (ElemResult != null)
                    {
                        lstTailorEle.Add(ElemResult);
                    }
                }
            }
            return lstTailorEle;
        }


        /// <summary>
        /// Each surface is used as a MeshSurfaceEntity and receives the trimmed mesh converted to
        /// CifNET geometry. The temporary trimmed element is then deleted from the model.
        /// </summary>
        public void ReplaceMesh(IObjectSpace objectSpace, List<Tuple<SurfaceEntity, Element>> reSurfaceAndElm)
        {
            //替换来的模型
            foreach (var t in reSurfaceAndElm)
            {
                var Surf = t.Item1;
                var ele = t.Item2;

                var mesh = Surf as MeshSurfaceEntity;
                var geo = ConvertMesh(ele);
                mesh.AssignGeometry(geo);
                objectSpace.PersistChanges(mesh);
                objectSpace.PersistChanges(Surf);
                t.Item2.DeleteFromModel();
            }
        }

        public Bentley.CifNET.Geometry.MeshElement ConvertMesh(Element el)
        {
            // Anything other than a mesh header element yields null.
            if (!(el is MeshHeaderElement))
            {
                return null;
            }
            // The vertices are divided by the units-per-meter factor to turn model units into
            // meters. If the factor were 10000, x = 25000 would become 2.5.
            double uor = KSJUnits.UorPerMeter;
            PolyfaceHeader Header = (el as MeshHeaderElement).GetMeshData();
            List<DPoint3d> pts = new List<DPoint3d>();
            foreach (var p in Header.Point.ToList())
            {
                DPoint3d dp = DPoint3d.FromXYZ(p.X, p.Y, p.Z);
                dp.ScaleInPlace(1 / uor);
                pts.Add(dp);
            }
            // The converted points replace the point array of the header read from the element
            // before it is wrapped.
            Header.Point = pts;
            return new Bentley.CifNET.Geometry.MeshElement(Header);
        }

        /// <summary>
        /// 获取修剪后的轮廓和需要替换的模型
        /// </summary>
        /// <param name="objectSpace"></param>
        /// <param name="model"></param>
        /// <param name="lstSurface"></param>
        /// <param name="lst"></param>
        /// <returns></returns>
        public List<Tuple<SurfaceEntity, Element>> TailorSurfaceByElement(IObjectSpace objectSpace, GeometricModel model, List<SurfaceEntity> lstSurface, List<Element> lst)
        {
            List<Tuple<SurfaceEntity, Element>> reSurfaceAndElm = new List<Tuple<SurfaceEntity, Element>>();
            // Each surface is cut in turn by every non-null element, and only surfaces with a
            // final result are paired. Surfaces without a graphic element are skipped.
            foreach (var surface in lstSurface)
            {
                //surface 相交 ele
                Bentley.DgnPlatformNET.Elements.Element rele = KSJPresentationEnabler.GetElementByObjectKey(objectSpace.GetObjectKey(surface));
                if (rele != null)
                {
                    Element BaseElement = rele;
                    Element ElemResult = null;
                    foreach (var ele in lst)
                    {
                        if (ele != null)
                        {
                            if (ElemResult == null)
                            {
                                // The first cut starts from the surface's own element. Later cuts
                                // continue from the previous result, as in TailorElementBySurface.
                                ElemResult = MeshSubtractOp(BaseElement, ele);
                            }
                            else
                            {
                                ElemResult = MeshSubtractOp(ElemResult, ele);
                            }
                        }
                    }
                    if (ElemResult != null)
                    {
                        Tuple<SurfaceEntity, Element> resSurface = new Tuple<SurfaceEntity, Element>(surface, ElemResult);
                        reSurfaceAndElm.Add(resSurface);
                       
                    }
                }
            }
            return reSurfaceAndElm;
        }


        public Element MeshSubtractOp(Element elCut, Element elBeCut)
        {
            Element eclone = null, cloneBeCut = null;
            try
            {

                // A missing input returns elCut unchanged, which may be null, so a chain of cuts
                // passes over null elements.
                if (elCut == null || elBeCut == null)
                {
                    return elCut;
                }
                // Both inputs are cloned into the active model, and the cut runs on the clones by
                // id, so the caller's elements are not changed.
                eclone = MSUtil.Clone(elCut, Session.Instance.GetActiveDgnModel());
                cloneBeCut = MSUtil.Clone(elBeCut, Session.Instance.GetActiveDgnModel());
                eclone.AddToModel();
                cloneBeCut.AddToModel();

                List<ulong> idsCut = new List<ulong>();
                idsCut.Add((ulong)eclone.ElementId);
                List<ulong> idsBeCut = new List<ulong>() { (ulong)cloneBeCut.ElementId };
                // An id of 0 means the mesh operation produced nothing. The clones are then
                // deleted and null is returned.
                ElementId result = (ElementId)KSJMesh.MeshSubtractOp(idsCut, idsBeCut, false);
                if ((long)result != 0)
                {

                    var ele3 = Session.Instance.GetActiveDgnModel().FindElementById(result);
                    if (ele3 != null)
                    {
                        // The operation's result is copied into a new mesh with 0.001 as the
                        // tolerance argument before the result element and both clones are
                        // deleted.
                        Element ele = KSJMesh.CreateMeshFromElement(MSUtil.Clone(ele3, Session.Instance.GetActiveDgnModel()),0.001);
                        ele3 = Session.Instance.GetActiveDgnModel().FindElementById(result) ;
                        ele3.DeleteFromModel();
                        eclone.DeleteFromModel();
                        cloneBeCut.DeleteFromModel();
                        return ele;

                    }

                }
                // Reached when there is no result or the result id is not found. Only the clones
                // are removed.
                eclone.DeleteFromModel();
                cloneBeCut.DeleteFromModel();

            }
            catch
            {
                // A failed cut takes its clones out of the model again and is reported by the
                // command, so no chain goes on from an uncut element.
                eclone?.DeleteFromModel();
                // The exception is rethrown after cleanup, so callers see the original error.
                cloneBeCut?.DeleteFromModel();
                throw;
            }
            return null;
        }
        /// <summary>
        /// 辅助洞室放置点位左侧还是右侧
        /// </summary>
        public enum CavityLeftSide
        {
            /// <summary>左侧</summary>
            [Description("左侧")]
            Left = 0,
            /// <summary>右侧</summary>
            [Description("右侧")]
            Right = 1
        }
    }
}
