/*
 * Converts the graphic elements of every design file in a chosen folder into cells built from mesh
 * elements. The user fills in a folder path, picked through FolderPathBrowseTypeEditor, and a flag
 * for including subfolders. OnInstall prompts for a data point, and MoveToNextState then runs
 * PersistForState and exits. PersistForState gathers .dgn and .dgnlib paths with GetAllSubFiles or
 * GetFile, opens each file read/write and walks each of its models. In each model it flattens
 * cells with GetSubsFormCell and replaces each element that is not a mesh header with a new orphan
 * cell of meshes.
 */
using Bentley.CifNET.Formatting;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;
using Bentley.CifNET.Objects.Data;
using Bentley.CifNET.UI.Controls;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.ECObjects.UI;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.MstnNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 批量合面命令类
    /// </summary>
    public class BatchToMeshCommand : KSJGeometryCommand
    {
        #region 成员变量

        /// <summary>
        /// Only InputData and EndOfCommand are ever assigned; StartOfCommand is not used by this
        /// command.
        /// </summary>
        internal enum CommandState
        {
            StartOfCommand = 0,

            InputData = 1,

            EndOfCommand = 2
        }

        private CommandState mCurrentCommandState;

        /// <summary>
        /// Holds the folder path. CreateUIControl looks up the same key, FilePath, to attach the
        /// folder browser, so the two keys must match.
        /// </summary>
        private StringEntryDescriptor mFilePathEntry;

        /// <summary>
        /// Defaults to true, so subfolders are searched unless the user clears the box.
        /// </summary>
        private BoolEntryDescriptor mSubFoldersEntry;

        List<string> filePathList = new List<string>();
        #endregion 成员变量

        #region 属性

        const string COMMAND_STRING = "EBDPSCmd BatchEleToMesh";

        /// <summary>
        /// 命令关键字
        /// </summary>
        protected override string KeyIn => COMMAND_STRING;

        /// <summary>
        /// 命令关键字
        /// </summary>
        public static string KeyInCommand => COMMAND_STRING;

        #endregion 属性

        #region 构造函数

        public BatchToMeshCommand() : base("BatchEleToMesh")
        {
            Initalize();
        }

        private void Initalize()
        {
            // 加入路径
            mFilePathEntry = base.AddStringEntry("FilePath", "选择文件夹路径",
                                                 new StringEntry(""),
                                                  EntryDescriptorUIFeatures.TypeSpecificButton | EntryDescriptorUIFeatures.Locatable);

            // 子文件夹
            mSubFoldersEntry = base.AddBoolEntry("IsPlaceDeck", "是否包含子文件夹", new BoolEntry(true), EntryDescriptorUIFeatures.Lockable);

        }

        #endregion 构造函数

        #region 重载函数

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override void OnExit()
        { }

        /// <summary>
        /// Starts straight in InputData, so the request for a data point is the command's first and
        /// only interaction.
        /// </summary>
        protected override bool OnInstall()
        {
            // set command prerequisites
            base.SetPrerequisites(true);

            mCurrentCommandState = CommandState.InputData;
            PromptForCurrentState(mCurrentCommandState);
            return true;
        }

        /// <summary>
        /// Any call ends the command, because the single input state leads to EndOfCommand and
        /// prompting for that state does nothing. The batch work in PersistForState runs before
        /// Exit.
        /// </summary>
        protected override void MoveToNextState()
        {
            CommandState currentState = mCurrentCommandState;
            CommandState nextState = CommandState.EndOfCommand;

            if (currentState == CommandState.InputData)
            {
                nextState = CommandState.EndOfCommand;
            }

            PromptForCurrentState(nextState);
            mCurrentCommandState = nextState;

            if (nextState == CommandState.EndOfCommand)
            {
                PersistForState(nextState);
                base.Exit();
            }

            return;
        }

        /// <summary>
        /// The extended type is set on the FilePath property before base.CreateUIControl builds the
        /// pane, so that property's browse button uses FolderPathBrowseTypeEditor.
        /// </summary>
        protected override ECInstanceDisplayControlBase CreateUIControl(IECPresentationFilter filter,
                                                                         IECContextMenuProvider menuProvider)
        {
            Type type = typeof(FolderPathBrowseTypeEditor);
            IECInstance extendedType = ECPropertyPane.CreateExtendedType(type.ToString());
            ECPropertyPane.SetExtendedTypeTypeConverter(extendedType, typeof(ECStringEntryTypeConverter));
            ECPropertyPane.SetExtendedTypeWinFormUIEditor(extendedType, type);
            IECProperty filePathProperty = base.PropertiesInstance["FilePath"].Property;
            if (filePathProperty != null)
                ECPropertyPane.SetExtendedType(filePathProperty, extendedType);
            return base.CreateUIControl(filter, menuProvider);
        }

        #endregion 重载函数

        #region 私有方法

        /// <summary>
        /// 获取所有文件
        /// </summary>
        public List<string> GetAllSubFiles(string directoryPath)
        {
            // Walks depth first: a folder's matching files come before those of its subfolders.
            // For root\a.dgn and root\sub\b.dgnlib the result is [root\a.dgn, root\sub\b.dgnlib].
            // Extensions are compared exactly, so b.DGN is not listed.
            List<string> filePathList = new List<string>();
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            foreach (FileInfo item in directoryInfo.GetFiles())
            {
                if (item.Extension == ".dgn" || item.Extension == ".dgnlib")
                {
                    filePathList.Add(item.FullName);
                }
            }
            foreach (DirectoryInfo subDirectoryInfo in directoryInfo.GetDirectories())
            {
                filePathList.AddRange(GetAllSubFiles(subDirectoryInfo.FullName));
            }

            return filePathList;

        }

        /// <summary>
        /// 批量文件
        /// </summary>
        public List<string> GetFile(string directoryPath)
        {
            // Lists only the .dgn and .dgnlib files directly inside the folder held by
            // mFilePathEntry; subfolders are not searched.
            List<string> filePathList = new List<string>();

            DirectoryInfo directoryInfo = new DirectoryInfo(mFilePathEntry.Value);
            foreach (FileInfo item in directoryInfo.GetFiles())
            {
                if (item.Extension == ".dgn" || item.Extension == ".dgnlib")
                {
                    filePathList.Add(item.FullName);
                }
            }

            return filePathList;
        }

        /// <summary>
        /// An empty path shows a notice and converts nothing, and the command still exits
        /// afterwards, since MoveToNextState calls Exit once this returns.
        /// </summary>
        private void PersistForState(CommandState state)
        {
            if (string.IsNullOrEmpty(mFilePathEntry.Value))
            {
                MessageBox.Show("文件夹路径不能为空", "提示");
                return;
            }

            List<string> filePathList = new List<string>();

            //是否选择子文件夹
            if (mSubFoldersEntry.Value == true)
            {
                filePathList = GetAllSubFiles(mFilePathEntry.Value);
            }
            else
            {
                filePathList = GetFile(mFilePathEntry.Value);
            }


            foreach (var item in filePathList)
            {
                // Each file is opened read/write and disposed at the end of the block, after all
                // of its models are handled.
                using (var fileUtil = new DgnFileUtil.KSJUOpenDgnFile(item, Bentley.DgnPlatformNET.DgnFileOpenMode.ReadWrite))
                {
                    // The progress bar spans one step per model; i is advanced after each model,
                    // so the bar shows how many models are done.
                    List<DgnModel> dgnModels = DgnFileUtil.GetFileAllModel(fileUtil.DgnFile);
                    KSJProgressBar.StartProgressBar("正在转" + item, 0, dgnModels.Count);
                    int i = 0;
                    foreach (var mo in dgnModels)
                    {
                        KSJModel.SetWorkingModel(mo);
                        KSJProgressBar.UpdateProgressBar(i, "开始转" + mo.ModelName);
                        // The element list is copied before the loop, so cells added below are not
                        // revisited and deleting originals does not disturb the walk.
                        List<Element> dllList = mo.GetGraphicElements().ToList();
                        for (int j = 0; j < dllList.Count; j++)
                        {
                            // Elements that are already meshes at the top level are left as they
                            // are.
                            if (dllList[j].ElementType == MSElementType.MeshHeader)
                            {
                                continue;
                            }
                            Element cell = dllList[j];
                            List<Element> resu = new List<Element>();
                            // Every other element, even a lone line, ends up replaced by a cell.
                            // Cells are flattened first, so their nested parts are converted one
                            // by one.
                            GetSubsFormCell(cell, ref resu);
                            List<Element> ss = new List<Element>();
                            for (int k = 0; k < resu.Count; k++)
                            {
                                if (resu[k].ElementType == MSElementType.MeshHeader)
                                {
                                    ss.Add(resu[k]);
                                    continue;
                                }
                                // Each leaf goes to CreateMeshFromElement with 0.01 as the second
                                // argument. When that gives null or an invalid element, the leaf
                                // itself goes into the new cell, so no part is dropped. A cell of
                                // a line and a text whose conversion fails becomes a cell of [mesh
                                // of line, text].
                                Element element = KSJApplication.CreateMeshFromElement(resu[k], 0.01);
                                if (element == null || element.IsValid == false)
                                {
                                    ss.Add(resu[k]);
                                    continue;
                                }
                                try
                                {
                                    ss.Add(element);
                                }
                                catch (System.Exception)
                                {

                                }
                            }
                            // The replacement cell is named after the model and is added before
                            // the original element is deleted.
                            CellHeaderElement.CreateOrphanCellElement(mo, mo.ModelName, ss).AddToModel();
                            cell.DeleteFromModel();
                        }
                        i++;
                    }
                    KSJProgressBar.EndProgressBar();
                    // Clears the working model so it does not keep pointing into a file that is
                    // about to be disposed.
                    KSJModel.SetWorkingModel(null);
                }
            }

        }

        /// <summary>
        /// 获取子
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="resu"></param>
        public void GetSubsFormCell(Element cell, ref List<Element> resu)
        {
            // Flattens recursively. Cells and shared cells are split with KSJElement.DropElement
            // and each returned element is searched again, while any other element is appended to
            // resu. A cell holding a line and a nested cell with an arc yields [line, arc], in the
            // order DropElement returns them.
            SharedCellQuery query = SharedCellQuery.GetAsSharedCellQuery(cell);
            CellQuery CellQry = CellQuery.GetAsCellQuery(cell);
            if (query != null || CellQry != null)
            {
                foreach (var item1 in KSJElement.DropElement(cell))
                {
                    GetSubsFormCell(item1, ref resu);
                }
            }
            else
            {
                resu.Add(cell);
            }
        }



        /// <summary>
        /// Only InputData starts a data-point request, and it does so with no parameter entries;
        /// other states produce no prompt.
        /// </summary>
        private void PromptForCurrentState(CommandState currentState)
        {
            IList<ParameterEntryDescriptor> parameterEntries = new List<ParameterEntryDescriptor>();

            if (currentState == CommandState.InputData)
            {
                base.StartInputDataPoint(GetCurrentPromptMessage(currentState),
                                    GetCurrentPromptMessage(currentState), false, parameterEntries);
            }

            return;
        }

        private string GetCurrentPromptMessage(CommandState currentState)
        {
            if (currentState == CommandState.InputData)
                return "选择文件夹";

            return "";
        }

        private string GetCurrentStatusPromptMessage(CommandState currentState)
        {
            if (currentState == CommandState.InputData)
                return "选择文件夹";

            return "";
        }

        #endregion 私有方法

        #region 类型编辑器

        /// <summary>
        /// 文件夹选择框
        /// </summary>
        public class FolderPathBrowseTypeEditor : KSJ.SDK.Command.TypeEditor.KSJPropertyUITypeEditor
        {
            #region 重载函数

            /// <summary>
            /// 浏览选择文件夹
            /// </summary>
            /// <param name="currentValue">当前值</param>
            /// <returns></returns>
            public override string OnBrowseButton(string currentValue)
            {
                // Cancelling the dialog returns the current value, so the entry keeps its old
                // path.
                FolderBrowserDialog folderDlg = new FolderBrowserDialog();

                if (folderDlg.ShowDialog() == DialogResult.OK)
                    return folderDlg.SelectedPath;

                return currentValue;
            }

            protected virtual string FileFilter => string.Empty;

            #endregion
        }
        #endregion 类型编辑器
    }
}
