using System;
using System.IO;
using Bentley.CifNET.GeometryModel;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using KSJ.SDK.CivilCorridor;
using KSJ.SDK.MstnNet;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// 轨枕布置: sleeper cells from the site's cell library, one every sleeper_spacing metres.
    /// </summary>
    public partial class ImprtTrackSleeperModelCommand
    {
        /// <summary>
        /// 车站轨枕: the record's stations are read on its reference track and projected onto the
        /// road, as for the station bridges.
        /// </summary>
        private void PlaceGuizheng(track_sleeper_station sub, LinearEntity2dInPlan road)
        {
            if (road == null)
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
            GetStartandEndDis(road, referenceEntity, sub.start_station, sub.end_station, out start, out end);
            PlaceSleepers(road, start, end, sub.sleeper_model_name, sub.sleeper_drawing_number, (double)sub.sleeper_spacing);
        }

        /// <summary>
        /// 区间轨枕: the sleeper record of the active file, placed along its route by distance.
        /// </summary>
        private void PlaceQuJian(string milavanCode)
        {
            track_sleeper sleeper = GetTrackSleeper(milavanCode);
            route route = GetRoute(sleeper.route_code);
            LinearEntity2dInPlan referenceEntity = LinearEntityTools.GetLinearEntityFromName(route.route_name, Model) as LinearEntity2dInPlan;
            if (referenceEntity == null)
            {
                return;
            }
            double start = StationEquationTools.GetDistanceFromStationString(referenceEntity, sleeper.start_station);
            double end = StationEquationTools.GetDistanceFromStationString(referenceEntity, sleeper.end_station);
            PlaceSleepers(referenceEntity, start, end, sleeper.sleeper_model_name, sleeper.sleeper_drawing_number, (double)sleeper.sleeper_spacing);
        }

        /// <summary>
        /// Places one cell at start and then every spacing metres up to end, each turned by GetMatrix.
        /// </summary>
        private void PlaceSleepers(LinearEntity2dInPlan road, double start, double end, string modelName, string cellName, double spacing)
        {
            string cellLibrary = Path.Combine(EBDSystem.Instance.DgnlibTempaltePath, modelName);
            KSJCell.AttachLibrary(cellLibrary);
            int count = (int)Math.Floor((end - start) / spacing + 1e-9);
            for (int i = 0; i <= count; ++i)
            {
                double dis = start + i * spacing;
                DPoint3d origin = AlignmentUtil.GetPointAtThreeDSpace(road, dis, 0);
                Matrix3d matrix3 = GetMatrix(road, dis);
                DMatrix3d vRot = new DMatrix3d(matrix3.RowX.X, matrix3.RowX.Y, matrix3.RowX.Z, matrix3.RowY.X, matrix3.RowY.Y, matrix3.RowY.Z, matrix3.RowZ.X, matrix3.RowZ.Y, matrix3.RowZ.Z);
                KSJCell.PlaceCellFromLib(cellName, origin, vRot, new DPoint3d(1, 1, 1), true, cellLibrary);
            }
        }
    }
}
