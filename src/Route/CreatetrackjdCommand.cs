using System;
using System.Linq;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.PreStation.Route
{
    /// <summary>
    /// 创建股道线路: builds the alignment of every station track of the active station, in track
    /// order, through the route import's builder.
    /// </summary>
    public class CreatetrackjdCommand : ImprtBaseCommand
    {
        private const string COMMAND_STRING = "EBDPSCmd building_story_surfaceToMesh";

        public CreatetrackjdCommand()
            : base("CreatetrackjdCommand")
        {
        }

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        protected override void OnExit()
        {
        }

        protected override void ProcessInstallParams(string unparsedParams)
        {
        }

        protected override void MoveToNextState()
        {
        }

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
                string railPointCode = ProjectManager.Instance.ActiveRailPointCode;
                var builder = new ImprtRouteModelCommand();
                // 股道: the site's route rows that carry a track number, loaded and filtered as the
                // route import loads its structures.
                var tracks = route.GetList(new route().GetList("")).Where(t => t.rail_point_code == railPointCode && t.track_no != null).OrderBy(t => t.track_no);
                foreach (route track in tracks)
                {
                    string roadName = GetRouteName(railPointCode, track.track_no.Value);
                    if (!string.IsNullOrEmpty(roadName))
                    {
                        builder.BuildAlignment(track.route_code, roadName);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageCenter.Instance.ShowErrorMessage("创建股道失败", ex.Message, true);
            }
        }
    }
}
