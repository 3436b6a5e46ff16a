/*
 * Key-in handlers for the preprocessing add-in, each reading ProjectManager.Instance for the
 * active project and rail point. Each Create*File handler checks both, shows
 * CreatePreStationFileForm for its model type, and on OK passes the form's CivilType,
 * milavanModels and mCreateModel to AddCivilItemSubObject. The import handlers first call
 * CheckActiveOpenFileValid to confirm the open DGN file belongs to the rail point under that civil
 * type. For bridge, tunnel, sleeper and track station, they also switch to a 3D view and install
 * their tool only if the active model is 3D. CreatePackageFile adds a pipe package DGN and opens
 * it; the batch, export and clear commands check only the project.
 */
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.PreStation.Route;
using milavan.BIMDesign.UI;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.Enum;
using System.Windows.Forms;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// Static handlers are bound to key-in names by KSJKeyinCommandAttribute; none of them reads
    /// the unparsed argument.
    /// </summary>
    class KeyinCommands
    {
        /// <summary>
        /// Carries no key-in attribute here and only shows a fixed message box.
        /// </summary>
        public static void TestKeyin(string unparsed)
        {
            MessageBox.Show("TestKeyin 1");
        }

        /// <summary>
        /// 创建综合管线包文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreatePackageFile")]
        public static void CreatePackageFile(string unparsed)
        {
            // When the active-project check fails the handler returns without further prompts of
            // its own; the true argument is passed through as given.
            if(!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }

            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            // A missing rail point is reported to the user and stops the command before any file
            // is added.
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            // Registers a DGN package file of civil type pipe on the rail point; a null result
            // means nothing is opened or changed in the view.
            var nfu = rp.AddCivilPackageObject(EBDEnum.FileTypes.DGN文件, EBDEnum.CivilTypes.pipe);
            if (nfu != null)
            {
                var fullName = nfu.GetFullPath();
                // Opens the new file as the active design file, so the following view calls act on
                // its views. Isometric rotation comes before the fit so the fit frames the rotated
                // view.
                Session.Instance.NewDesignFile(fullName);
                //激活等轴侧视图
                KSJView.SetIsometricView(KSJView.GetActiveView());
                //激活视口充满窗口
                KSJView.FitActiveView();
            }
        }

        /// <summary>
        /// 判断当前打开的文件是否合法
        /// </summary>
        /// <param name="civilType"></param>
        /// <returns></returns>
        public static bool CheckActiveOpenFileValid(EBDEnum.CivilTypes civilType, string prompt = "")
        {
            // Reads the active DGN file's name, which is compared against the files the rail point
            // holds for the given civil type.
            var filePath = Session.Instance.GetActiveDgnFile().GetFileName();
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            // The null check comes after the file name is read, so the active file is queried even
            // when the command then stops here.
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return false;
            }
            // A matching file returns true with no message; every other outcome shows a message
            // and returns false.
            if (rp.FileExist(civilType, filePath))
            {
                return true;
            }
            else
            {
                // An empty prompt is replaced by a default that names the civil type twice from
                // its GetDescrption text; callers here all rely on this default.
                if (string.IsNullOrEmpty(prompt))
                    prompt = $"当前文件不是【{civilType.GetDescrption()}】文件，请先打开【{civilType.GetDescrption()}】文件再继续操作！！！";
                MessageBox.Show(prompt);
            }
            // Callers treat false as a reason to skip installing their tool, both for a missing
            // rail point and for a non-matching file.
            return false;
        }

        #region 线路
        /// <summary>
        /// 新建线路文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateRouteFile")]
        public static void CreateRouteFile(string unparsed)
        {
            if(!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            // The using declaration disposes the form only when the method ends, so its CivilType,
            // milavanModels and mCreateModel are still readable when the rail point is updated.
            using var form = new CreatePreStationFileForm<RouteModel>(EBDEnum.CivilTypes.Route);
            var dr = form.ShowDialog();
            // Only an OK result registers the new file; cancelling or closing leaves the rail
            // point unchanged.
            if (dr == DialogResult.OK)
            {
                //获取当前工点的线路对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }

        /// <summary>
        /// 线路导入三维模型
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("RouteToMesh")]
        public static void ImportRouteModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // The route import runs only when the open file is registered as a Route file for the
            // active rail point.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.Route))
            {
                //不采用模型空间标注比例
                Settings.UseAnnotationScale = false;
                // Install starts the interactive tool and returns at once; the import happens
                // inside the tool, after annotation scale was turned off.
                var comm = new ImprtRouteModelCommand();
                comm.Install();
            }
        }
        /// <summary>
        /// 批量转mesh
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("BatchToMesh")]
        public static void BatchToMesh(string unparsed)
        {
            // Batch conversion checks only the project and not the open file, so it can start on
            // any active DGN file.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }

            //不采用模型空间标注比例
            Settings.UseAnnotationScale = false;
            // Annotation scale is turned off just before the tool starts, as in the route import.
            var comm = new BatchToMeshCommand();
            comm.Install();

        }
        /// <summary>
        /// 导出线路三维模型
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("RouteExportMesh")]
        public static void ExportRouteModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }

            // Export checks neither the open file nor the annotation scale setting before starting
            // its tool.
            var comm = new ExportRouteModelCommand();
            comm.Install();
        }

        /// <summary>
        /// 清除线路对象
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("RouteClearMesh")]
        public static void ClearRouteModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Clearing route objects likewise checks only the active project before installing its
            // tool.
            var comm = new ClearRouteModelCommand();
            comm.Install();
        }
        #endregion

        #region 路基

        /// <summary>
        /// 新建路基文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateSubgradeFile")]
        public static void CreateSubgradeFile(string unparsed)
        {
            // Same flow as route creation but with SubgradeModel, so the form takes the
            // single-model table path on Railway rail points.
            if(!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            using var form = new CreatePreStationFileForm<SubgradeModel>(EBDEnum.CivilTypes.Subgrade);
            var dr = form.ShowDialog();
            if (dr == DialogResult.OK)
            {
                //获取当前工点的路基对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }

        /// <summary>
        /// 路基三维模型导入
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("SubgradeToMesh")]
        public static void ImportSubgradeModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Subgrade import needs a registered Subgrade file but, unlike bridge or tunnel, does
            // not force a 3D view first.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.Subgrade))
            {
                var comm = new ImprtSubgradeModelCommand();
                comm.Install();
            }
        }
        #endregion

        #region 桥梁

        /// <summary>
        /// 新建桥梁文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateBridgeFile")]
        public static void CreateBridgeFile(string unparsed)
        {
            // Bridge creation follows the same check, dialog and register sequence with
            // BridgeModel.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            using var form = new CreatePreStationFileForm<BridgeModel>(EBDEnum.CivilTypes.Bridge);
            var dr = form.ShowDialog();
            if (dr == DialogResult.OK)
            {
                //获取当前工点的桥梁对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }

        /// <summary>
        /// 桥梁三维模型导入
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("BridgeToMesh")]
        public static void ImportBridgeModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Only after the file check passes is the view switched; the Is3d test then reads the
            // active model after that switch.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.Bridge))
            {
                //切换至三维模型
                KSJView.MakeThreeDViewActive();
                //当前模型为3d时才允许创建
                if (Session.Instance.GetActiveDgnModel().Is3d)
                {
                    // The bridge tool is installed only when the active model is 3D after the
                    // switch attempt.
                    var comm = new ImprtBridgeModelCommand();
                    comm.Install();
                }
                else
                {
                    // Shown when the active model is still 2D after switching, and no tool is
                    // installed.
                    MessageBox.Show("请先激活三维模型在进行操作");
                }
            }
        }
        #endregion

        #region 隧道

        /// <summary>
        /// 新建隧道文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateTunnelFile")]
        public static void CreateTunnelFile(string unparsed)
        {
            // Tunnel creation follows the same sequence with TunnelModel.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            using var form = new CreatePreStationFileForm<TunnelModel>(EBDEnum.CivilTypes.Tunnel);
            var dr = form.ShowDialog();
            if (dr == DialogResult.OK)
            {
                //获取当前工点的隧道对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }

        /// <summary>
        /// 隧道三维模型导入
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("TunnelToMesh")]
        public static void ImportTunnelModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Tunnel import shares the bridge flow: file check, 3D view switch, Is3d test, then
            // install or message.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.Tunnel))
            {
                //切换至三维模型
                KSJView.MakeThreeDViewActive();
                //当前模型为3d时才允许创建
                if (Session.Instance.GetActiveDgnModel().Is3d)
                {
                    var comm = new ImprtTunnelModelCommand();
                    comm.Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                }
            }
        }
        #endregion

        #region  钢轨
        /// <summary>
        /// 新建轨道文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateTraclRailFile")]
        public static void CreateTraclRailFile(string unparsed)
        {
            // The key-in name CreateTraclRailFile is spelled exactly as users must type it.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            // TrackRailModel is paired with the TrackRail civil type, whose caption in the form is
            // the track file title.
            using var form = new CreatePreStationFileForm<TrackRailModel>(EBDEnum.CivilTypes.TrackRail);
            var dr = form.ShowDialog();
            if (dr == DialogResult.OK)
            {
                //获取当前工点的轨道对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }
        /// <summary>
        /// 钢轨三维模型导入
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("TrackRailToMesh")]
        public static void ImportTrackRailModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Track rail import checks only the registered file and installs without any 3D switch
            // or Is3d test.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.TrackRail))
            {
                var comm = new ImprtTrackRailModelCommand();
                comm.Install();
            }
        }
        #endregion

        #region 轨枕

        /// <summary>
        /// 新建轨枕文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateSleeperFile")]
        public static void CreateSleeperFile(string unparsed)
        {
            // Sleeper creation follows the same sequence with TrackSleeperModel.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            using var form = new CreatePreStationFileForm<TrackSleeperModel>(EBDEnum.CivilTypes.TrackSleeper);
            var dr = form.ShowDialog();
            if (dr == DialogResult.OK)
            {
                //获取当前工点的轨道对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }

        /// <summary>
        /// 轨枕三维模型导入
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("TrackSleeperToMesh")]
        public static void ImportSleeperModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // Sleeper import uses the 3D switch and Is3d gate, unlike track rail import.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.TrackSleeper))
            {
                //切换至三维模型
                KSJView.MakeThreeDViewActive();
                //当前模型为3d时才允许创建
                if (Session.Instance.GetActiveDgnModel().Is3d)
                {
                    var comm = new ImprtTrackSleeperModelCommand();
                    comm.Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                }
            }
        }
        #endregion

        #region 股道
        /// <summary>
        /// 创建股道文件
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("CreateDaoChaFile")]
        public static void CreateDaoChaFile(string unparsed)
        {
            // The railway_station civil type drives this form, which maps to the track siding
            // caption.
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            //获取工点实例
            var rp = ProjectManager.Instance.ActiveRailPoint;
            if (rp == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            // DaoChaModel is not one of the five table-lookup types, so its models always come
            // from GetModelBases with the Created marking.
            using var form = new CreatePreStationFileForm<DaoChaModel>(EBDEnum.CivilTypes.railway_station);
            var dr = form.ShowDialog();
            if (dr == DialogResult.OK)
            {
                //获取当前工点的轨道对象
                rp.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
            }
        }
        /// <summary>
        /// 股道模型导入
        /// </summary>
        /// <param name="unparsed"></param>
        [KSJ.SDK.Command.KSJKeyinCommandAttribute("building_story_surfaceToMesh")]
        public static void CreateDaoChaModel(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject(true))
            {
                return;
            }
            // The building_story_surfaceToMesh key-in is served by this handler and needs an open
            // file registered as railway_station.
            if (CheckActiveOpenFileValid(EBDEnum.CivilTypes.railway_station))
            {
                //切换至三维模型
                KSJView.MakeThreeDViewActive();
                //当前模型为3d时才允许创建
                if (Session.Instance.GetActiveDgnModel().Is3d)
                {
                    // The CreatetrackjdCommand tool is installed only when the active model is 3D
                    // after the view switch.
                    var comm = new CreatetrackjdCommand();
                    comm.Install();
                }
                else
                {
                    // A 2D active model ends the command with this message and no tool is
                    // installed.
                    MessageBox.Show("请先激活三维模型在进行操作");
                }
            }
        }
        #endregion
    }
}
