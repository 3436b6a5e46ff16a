/*
 * Reads one route and its structures from the project database and draws them into the active plan
 * model when the command is installed. PersistForState drives the run. It finds the route code of
 * the active file and clears the plan model. BuildAlignment then turns the route, block,
 * intersection-point, equation and slope rows read by the ConverTo… methods into an alignment
 * through CreateRoad, SetDL and SetZD. The Get… readers supply structures whose stations are
 * converted into distances on that alignment, drawn by Create as outlined cells and queued as
 * PaiXuData labels, which CreateDim draws once every outline exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bentley.CifNET.Formatting;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.CifNET.Objects.Data;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;

using KSJ.PublicFunc.BMData;
using KSJ.PublicFunc.Util;
using KSJ.SDK.CivilNet;
using KSJ.SDK.MstnNet;

namespace milavan.BIMDesign.PreStation
{
    public class ImprtRouteModelCommand : KSJ.SDK.Command.KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text of the command, returned both by the KeyIn override and by the static
        /// KeyInCommand, so callers can read it without an instance.
        /// </summary>
        private const string COMMAND_STRING = "EBDPSCmd ImportRouteModel";

        public ImprtRouteModelCommand()
            : base("ImprtRouteModelCommand")
        {
        }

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

        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (string.IsNullOrEmpty(unparsedParams))
            {
                return;
            }
        }

        /// <summary>
        /// The whole import runs here during installation and the command exits right after, so it
        /// never waits for user input or moves through further states.
        /// </summary>
        protected override bool OnInstall()
        {
            SetPrerequisites(true);
            PersistForState();
            Exit();
            return true;
        }

        /// <summary>
        /// Doubles each single quote so a quote inside a route code stays within the quoted literal
        /// of the filter strings built below; null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns null when no route row has this code. Nullable coordinates, start elevation and
        /// last straight length fall back to 0, while the start station and name are copied as they
        /// are.
        /// </summary>
        BMRoute_Data ConverToBMRoute(string route_code)
        {
            route route_db = new route();

            if (!route_db.Exists(route_code))
            {
                return null;
            }

            route_db.GetModel(route_code);

            BMRoute_Data redata = new BMRoute_Data();

            redata.StartX = route_db.start_x ?? 0;
            redata.StartY = route_db.start_y ?? 0;
            redata.StartStation = route_db.start_station;
            redata.StartElevation = route_db.start_elevation ?? 0;
            redata.RoadName = route_db.route_name;
            redata.LastLength = route_db.last_straight_len ?? 0;

            return redata;
        }

        /// <summary>
        /// Loads the equation rows of one route. A missing or empty result set gives an empty list,
        /// and a row whose "no" does not parse as an integer keeps whatever _no the new object
        /// already held.
        /// </summary>
        List<BMRoute_DlData> ConverToBMRouteDL(string route_code)
        {
            List<BMRoute_DlData> redata = new List<BMRoute_DlData>();

            route_dl route_db = new route_dl();
            string strWhere = string.Format("route_code = '{0}' ", EscapeSqlValue(route_code));

            DataSet ds = route_db.GetList(strWhere);

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return redata;
            }

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                BMRoute_DlData tempdata = new BMRoute_DlData() { _pre_station = item["pre_station"].ToString(), _post_station = item["post_station"].ToString() };
                int i_temp;
                if (int.TryParse(item["no"].ToString(), out i_temp))
                {
                    tempdata._no = i_temp;
                }
                redata.Add(tempdata);
            }

            return redata;
        }
        
        /// <summary>
        /// Loads the slope rows of one route. The stored slope is divided by 100, so a row holding
        /// 1.2 becomes 0.012, which SetZD multiplies by the row's length to get a rise. Length,
        /// radius or slope values that do not parse keep the object's existing value.
        /// </summary>
        List<BMRoute_SlopeData> ConverToBMRouteSlope(string route_code)
        {
            List<BMRoute_SlopeData> redata = new List<BMRoute_SlopeData>();

            route_slope route_db = new route_slope();
            string strWhere = string.Format("route_code = '{0}' ", EscapeSqlValue(route_code));

            DataSet ds = route_db.GetList(strWhere);

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return redata;
            }

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                BMRoute_SlopeData tempdata = new BMRoute_SlopeData() { _station = item["station"].ToString() };
                int i_temp;
                if (int.TryParse(item["no"].ToString(), out i_temp))
                {
                    tempdata._no = i_temp;
                }
                double d_temp;
                if (double.TryParse(item["length"].ToString(), out d_temp))
                {
                    tempdata._length = d_temp;
                }
                if (double.TryParse(item["radius"].ToString(), out d_temp))
                {
                    tempdata._radius = d_temp;
                }
                if (double.TryParse(item["slope"].ToString(), out d_temp))
                {
                    tempdata._slope = d_temp / 100;
                }

                redata.Add(tempdata);
            }

            return redata;
        }

        /// <summary>
        /// Loads the intersection-point rows of one route. Each numeric column is parsed on its
        /// own, so one unparseable column leaves only that field at its existing value.
        /// </summary>
        List<BMRoute_JDData> ConverToBMRouteJD(string route_code)
        {
            List<BMRoute_JDData> redata = new List<BMRoute_JDData>();

            route_jd route_db = new route_jd();
            string strWhere = string.Format("route_code = '{0}' ", EscapeSqlValue(route_code));

            DataSet ds = route_db.GetList(strWhere);

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return redata;
            }

            foreach (DataRow item in ds.Tables[0].Rows)
            {
                BMRoute_JDData tempdata = new BMRoute_JDData() { _curve_dir = item["curve_dir"].ToString() };
                int i_temp;
                if (int.TryParse(item["jd_no"].ToString(), out i_temp))
                {
                    tempdata._jd_no = i_temp;
                }
                double d_temp;

                if (double.TryParse(item["jd_x"].ToString(), out d_temp))
                {
                    tempdata._jd_x = d_temp;
                }

                if (double.TryParse(item["jd_y"].ToString(), out d_temp))
                {
                    tempdata._jd_y = d_temp;
                }

                if (double.TryParse(item["pre_trans_len"].ToString(), out d_temp))
                {
                    tempdata._pre_trans_len = d_temp;
                }

                if (double.TryParse(item["circular_radius"].ToString(), out d_temp))
                {
                    tempdata._circular_radius = d_temp;
                }

                if (double.TryParse(item["circular_len"].ToString(), out d_temp))
                {
                    tempdata._circular_len = d_temp;
                }

                if (double.TryParse(item["post_trans_len"].ToString(), out d_temp))
                {
                    tempdata._post_trans_len = d_temp;
                }
                redata.Add(tempdata);
            }

            return redata;
        }

        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// Imports the route of the active route file: its alignment, then the outlines and
        /// chainage labels of its bridges, tunnels and caverns, subgrades, culverts and of the
        /// project's rail points.
        /// </summary>
        private void PersistForState()
        {
            try
            {
                // Without an active rail point, or without a route node with a code for the active
                // file, the method returns before anything in the model is touched.
                var railpoint = UI.ProjectManager.Instance.ActiveRailPoint;
                if (railpoint == null)
                {
                    return;
                }
                var node = railpoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.Route);
                if (node == null || string.IsNullOrEmpty(node.milavanCode))
                {
                    return;
                }
                string route_code = node.milavanCode;
                route r = GetRoute(route_code);
                if (r == null)
                {
                    return;
                }
                // Every graphic element in the plan model is deleted first, so running the import
                // again replaces the earlier drawing instead of adding to it.
                ClearGra(GetPlanModel);
                LinearEntity2dInPlan planEntity = BuildAlignment(route_code, r.route_name);

                List<PaiXuData> labels = new List<PaiXuData>();
                // A bridge's end is its start distance plus its stored length, whereas tunnels,
                // subgrades and rail points convert their end station separately.
                foreach (bridge item in GetBridge(route_code))
                {
                    double dis = DLUtil.GetDisFromStation(planEntity, item.start_station);
                    // Each structure kind passes its own half-width and colour; the outline spans
                    // twice the half-width, so a bridge is 12 wide and a tunnel 14 wide.
                    CreateOutline(planEntity, labels, item.name, item.start_station, dis, dis + (double)item.length, 6, 3);
                }
                foreach (tunnel item in GetTunnel(route_code))
                {
                    CreateOutline(planEntity, labels, item.name, item.start_station, DLUtil.GetDisFromStation(planEntity, item.start_station), DLUtil.GetDisFromStation(planEntity, item.end_station), 7, 4);
                    foreach (tunnel_cavern cavern in GetTunnelCavern(item.tunnel_code))
                    {
                        double dis = DLUtil.GetDisFromStation(planEntity, cavern.station);
                        // A cavern has one station, so its outline is a fixed 10-unit range
                        // centred on it; culverts below use 4 units in the same way.
                        CreateOutline(planEntity, labels, cavern.name, cavern.station, dis - 5, dis + 5, 12, 5);
                    }
                }
                foreach (subgrade item in GetSubgrade(route_code))
                {
                    CreateOutline(planEntity, labels, item.name, item.start_station, DLUtil.GetDisFromStation(planEntity, item.start_station), DLUtil.GetDisFromStation(planEntity, item.end_station), 8, 2);
                }
                foreach (culvert item in GetCulvert(route_code))
                {
                    double dis = DLUtil.GetDisFromStation(planEntity, item.station);
                    CreateOutline(planEntity, labels, item.name, item.station, dis - 2, dis + 2, 10, 6);
                }
                // Rail points are selected by the route's project code, not by the route code, so
                // every rail point of the project is drawn on this alignment.
                foreach (rail_point item in GetChes(r.project_code))
                {
                    CreateOutline(planEntity, labels, item.rail_point_name, item.start_station, DLUtil.GetDisFromStation(planEntity, item.start_station), DLUtil.GetDisFromStation(planEntity, item.end_station), 15, 1);
                }

                // 里程标注: in order along the route, alternately on the left and the right.
                labels.Sort();
                for (int i = 0; i < labels.Count; i++)
                {
                    // Each label is anchored on the centre line at the midpoint of its structure's
                    // distance range.
                    LinearPoint point = planEntity.BaseGeometry.GetPointAtDistanceOffset((labels[i].StartDis + labels[i].EndDis) / 2, 0);
                    // The anchor moved one unit along the normal only gives CreateDim a direction;
                    // CreateDim normalizes it and sets the leader length itself. Even indices
                    // point along the normal and odd ones against it, so neighbours in the sorted
                    // list alternate sides.
                    DPoint3d sec = DPoint3d.Add(point.Coordinates, point.NormalVector, i % 2 == 0 ? 1 : -1);
                    CreateDim(labels[i].Text, point.Coordinates, sec, "Standard");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including parse failures in SetDL, ends the
                // import with this single message; elements already added stay in the model.
                Bentley.MstnPlatformNET.MessageCenter.Instance.ShowErrorMessage("创建线路失败", ex.Message, true);
            }
        }

        /// <summary>
        /// Builds one route's alignment from its database rows under the given name, replacing an
        /// alignment of that name: its geometry starts at the route's start point heading for its
        /// intersection point of lowest number, then come its start station, chainage equations and profile.
        /// Returns null for an unknown route code.
        /// </summary>
        public LinearEntity2dInPlan BuildAlignment(string route_code, string roadName)
        {
            BMRoute_Data bm = ConverToBMRoute(route_code);
            if (bm == null)
            {
                return null;
            }
            // Intersection points are taken in number order, skipping any that lie exactly on the
            // start point. For example, a start at (0,0) and a first distinct point at (100,100)
            // give a start direction of atan2(100,100) = π/4; with no distinct point the start
            // direction is 0, along +X.
            BMRoute_JDData jd = ConverToBMRouteJD(route_code).OrderBy(t => t._jd_no).FirstOrDefault(t => t._jd_x != bm.StartX || t._jd_y != bm.StartY);
            double startDir = jd == null ? 0 : Math.Atan2(jd._jd_y - bm.StartY, jd._jd_x - bm.StartX);
            LinearElement geometry = CreateRoad(ConverToBMRouteBlocks(route_code), new DPoint3d(bm.StartX, bm.StartY, 0), startDir);

            var lineFactory = KSJ.SDK.CivilSystem.Factory.CivilFeatureFactory.GetFeatureFactoryByNameAndDomainClass(ActiveObjectSpace, @"Alignment\Geom_Baseline", typeof(LinearEntity2d));
            // Any alignment with the same name is removed first, so re-importing replaces it
            // instead of creating a second entity.
            KSJ.SDK.CivilCorridor.LinearEntityTools.DeleteLinearEntity(roadName, ActiveObjectSpace, Model);
            LinearEntity2dInPlan planEntity = KSJ.SDK.CivilCorridor.LinearEntityTools.CreateLinearEntity(geometry, roadName, lineFactory, ActiveObjectSpace, Model);
            // The start station is set and SetDL applies the equations before SetZD, so the
            // station lookups in SetZD run against an entity that already has them.
            KSJ.SDK.CivilCorridor.StationEquationTools.SetStartStation(planEntity, bm.StartStation);
            SetDL(planEntity, ConverToBMRouteDL(route_code));
            SetZD(planEntity, lineFactory, ConverToBMRouteSlope(route_code), bm.StartElevation);
            return planEntity;
        }

        /// <summary>
        /// Adds the outline of one structure to the plan model and queues its chainage label; a
        /// structure whose range cannot be cut from the alignment gets neither.
        /// </summary>
        private void CreateOutline(LinearEntity2dInPlan planEntity, List<PaiXuData> labels, string name, string station, double disstart, double disend, double offset, int cor)
        {
            // Create returns null when the range cannot be cut from the alignment; only a built
            // outline is added and labelled.
            Element outline = Create(planEntity, disstart, disend, offset, cor, 2, name);
            if (outline == null)
            {
                return;
            }
            outline.AddToModel();
            // The label text packs name and station as "name(station)"; CreateDim splits it back
            // apart at the parentheses.
            labels.Add(new PaiXuData { Text = $"{name}({station})", StartDis = disstart, EndDis = disend });
        }

        /// <summary>
        /// Loads every tunnel row with an empty filter and keeps those whose route code matches
        /// exactly; the other Get… readers below follow the same pattern.
        /// </summary>
        List<tunnel> GetTunnel(string route_code)
        {
            List<tunnel> lis_tunnel = new List<tunnel>();

            foreach (tunnel item in tunnel.GetList(new tunnel().GetList("")))
            {
                if (item.route_code == route_code)
                {
                    lis_tunnel.Add(item);
                }
            }
            return lis_tunnel;
        }

        List<bridge> GetBridge(string route_code)
        {
            List<bridge> lis_bridge = new List<bridge>();

            foreach (bridge item in bridge.GetList(new bridge().GetList("")))
            {
                if (item.route_code == route_code)
                {
                    lis_bridge.Add(item);
                }
            }
            return lis_bridge;
        }

        List<subgrade> GetSubgrade(string route_code)
        {
            List<subgrade> lis_Subgrade = new List<subgrade>();

            foreach (subgrade item in subgrade.GetList(new subgrade().GetList("")))
            {
                if (item.route_code == route_code)
                {
                    lis_Subgrade.Add(item);
                }
            }
            return lis_Subgrade;
        }
        
        /// <summary>
        /// Filters by project code rather than route code.
        /// </summary>
        List<rail_point> GetChes(string project_code)
        {
            List<rail_point> lis_rail_point = new List<rail_point>();

            foreach (rail_point item in rail_point.GetList(new rail_point().GetList("")))
            {
                if (item.project_code == project_code)
                {
                    lis_rail_point.Add(item);
                }
            }
            return lis_rail_point;
        }
        
        List<culvert> GetCulvert(string route_code)
        {
            List<culvert> lis_culvert = new List<culvert>();

            foreach (culvert item in culvert.GetList(new culvert().GetList("")))
            {
                if (item.route_code == route_code)
                {
                    lis_culvert.Add(item);
                }
            }
            return lis_culvert;
        }

        List<tunnel_cavern> GetTunnelCavern(string tunnel_code)
        {
            List<tunnel_cavern> lis_cavern = new List<tunnel_cavern>();
            foreach (tunnel_cavern item in tunnel_cavern.GetList(new tunnel_cavern().GetList("")))
            {
                if (item.tunnel_code == tunnel_code)
                {
                    lis_cavern.Add(item);
                }
            }
            return lis_cavern;
        }

        route GetRoute(string route_code)
        {
            route route_db = new route();

            if (!route_db.Exists(route_code))
            {
                return null;
            }

            route_db.GetModel(route_code);
            return route_db;
        }

        /// <summary>
        /// With no model given it falls back to the active model. The elements are copied into a
        /// list before deletion so the deletes do not run while the model's collection is being
        /// enumerated.
        /// </summary>
        public void ClearGra(DgnModel model = null)
        {
            if (model == null)
            {
                model = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel();
            }
            var list = model.GetGraphicElements().ToList();
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].DeleteFromModel();
            }
        }

        /// <summary>
        /// Queried afresh on each access, so every caller gets the plan model that is active at
        /// that moment.
        /// </summary>
        public DgnModel GetPlanModel
        {
            get
            {
                return KSJPresentationEnabler.GetActivePlanModelReference();
            }
        }

        /// <summary>
        /// Cuts the distance range out of the base geometry and draws a closed outline around it.
        /// The outline is made of the two offset copies at +offset and -offset plus the two
        /// straight lines joining their start points and their end points. The four parts share one
        /// weight and colour and are grouped into a cell named after the structure.
        /// </summary>
        public Element Create(LinearEntity2dInPlan linearEntity2DInPlan, double disstart, double disend, double offset, int cor, int weight, string cellname)
        {
            LinearElement linearelement = linearEntity2DInPlan.BaseGeometry.GetPartialByDistances(disstart, disend);
            if (linearelement == null)
            {
                return null;
            }
            LinearElement lu = linearelement.GetOffsetElement(offset);
            LinearElement rd = linearelement.GetOffsetElement(-offset);
            Element cell = KSJElementUtil.LinerElementToMS(lu, GetPlanModel);
            Element road = KSJTwoDElementUtil.CreateLineElement2(lu.StartPoint.Coordinates, rd.StartPoint.Coordinates, GetPlanModel);
            Element cell2 = KSJElementUtil.LinerElementToMS(rd, GetPlanModel);
            Element road2 = KSJTwoDElementUtil.CreateLineElement2(lu.EndPoint.Coordinates, rd.EndPoint.Coordinates, GetPlanModel);
            KSJElementUtil.SetLineWeightColorStyle(cell, weight, cor, -1);
            KSJElementUtil.SetLineWeightColorStyle(road, weight, cor, -1);
            KSJElementUtil.SetLineWeightColorStyle(cell2, weight, cor, -1);
            KSJElementUtil.SetLineWeightColorStyle(road2, weight, cor, -1);
            return KSJCell.CreateCellElement1(cellname, new List<Element>
            {
                cell,
                road,
                cell2,
                road2
            }, DPoint3d.Zero, false);
        }

        /// <summary>
        /// Carries one label's text and distance range; the List.Sort in PersistForState orders
        /// items through CompareTo.
        /// </summary>
        public class PaiXuData:IComparable
        {
            public string Text;
            public double StartDis;
            public double EndDis;
            /// <summary>
            /// Orders items by StartDis + EndDis, which is twice the midpoint; equal sums return 0.
            /// </summary>
            public int CompareTo(object obj)
            {
                PaiXuData paixu = (PaiXuData)obj;
                //正序
                double otherd = paixu.StartDis + paixu.EndDis;
                return (StartDis + EndDis).CompareTo(otherd);
            }
        }

        /// <summary>
        /// Builds a leader from pt in the direction of sec, with the name text at its far end and
        /// the station text halfway along.
        /// </summary>
        public void CreateDim(string name, DPoint3d pt, DPoint3d sec, string stylename)
        {
            string mc, station;

            SplitGetNameAndStation(name, out mc, out station);
            //里程
            var textstyle = KSJText.GetDgnTextStyleFromName(stylename);
            var element = KSJApplication.CreateTextElement1(mc, DPoint3d.Zero, DMatrix3d.Identity, textstyle, false);
            var element2 = KSJApplication.CreateTextElement1(station, DPoint3d.Zero, DMatrix3d.Identity, textstyle, false);
            var range = DRange3d.NullRange;
            // The station text is created at the origin so its width can be measured. The width is
            // converted from UORs to metres and sets the leader length.
            KSJElement.GetElementRange(element2, ref range);
            var a = (range.High.X - range.Low.X) / UnitUtil.UORsPerMeter;

            var c = sec - pt;
            c.TryNormalize(out c);

            // Leader length is (width + 1) × 1.5. A station text 8 m wide gives 13.5 m, with the
            // station text placed at 6.75 m.
            sec = DPoint3d.Add(pt, c, (a + 1) * 1.5);

            // Both texts are rotated while still at the origin, so rotating about DPoint3d.Zero
            // turns them about their own placement point before Move puts them in place. The name
            // is turned a quarter turn less than the leader, and the station lies along it.
            element.Rotate(2, DPoint3d.Zero, c.AngleXY.Radians - (Angle.PI.Radians) * 0.5);
            element2.Rotate(2, DPoint3d.Zero, c.AngleXY.Radians);

            var line = KSJApplication.CreateLineElement1(new List<DPoint3d> { pt, sec });
            var pt1 = sec;
            var pt2 = DPoint3d.Add(pt, c, (a + 1) * 1.5/2);

            element.Move(pt1);
            element2.Move(pt2);

            if (element != null)
            {
                element.AddToModel();
            }
            if (element2 != null)
            {
                element2.AddToModel();
            }
            if (line != null)
            {
                line.AddToModel();
            }
        }

        /// <summary>
        /// Walks the blocks in list order and appends each one to the builder from the start point
        /// and direction. "l" blocks are lines, "a" blocks are arcs with a radius and hand, and "s"
        /// blocks are spirals; a block of any other type adds nothing.
        /// </summary>
        public LinearElement CreateRoad(List<route_block> jms, DPoint3d startPt, double startDir)
        {
            KsjJM ksj = new KsjJM(startPt, startDir);

            double blockLength = 0;
            Hand direction_l = Hand.Right;
            double startRadius_sp = 0;
            double endRadius_sp = 0;
            // Only lines and arcs change this flag, so for a sequence l, s, a, s, l the first
            // spiral runs from 0 to the arc's radius and the second from that radius to 0.
            bool isStartLinear = true;
            double jd_r_start = 0;

            for (int i = 0; i < jms.Count; i++)
            {
                string type = jms[i].block_type;
                double curveradius;
                switch (type)
                {
                    case "l":
                        blockLength = jms[i].block_length;
                        ksj.AddLine(blockLength, -9999, true);
                        isStartLinear = true;
                        break;
                    case "a":
                        curveradius = Convert.ToDouble(jms[i].block_radius);
                        blockLength = jms[i].block_length;
                        direction_l = jms[i].block_direction == "r" ? Hand.Right : Hand.Left;
                        ksj.AddArc(curveradius, blockLength, direction_l, -9999, true);
                        isStartLinear = false;
                        // Keeps the radius of the most recent arc. The spiral after it starts from
                        // this radius.
                        jd_r_start = curveradius;
                        break;
                    case "s":
                        // After a line, the spiral runs from radius 0 to the next arc's radius.
                        // After an arc, it runs from that arc's radius down to 0.
                        if (isStartLinear)
                        {
                            startRadius_sp = 0;
                            // The end radius comes from the first arc anywhere after this spiral.
                            // When no arc follows, the radius is 0.
                            endRadius_sp = Convert.ToDouble(jms.Skip(i + 1).FirstOrDefault(b => b.block_type == "a")?.block_radius ?? 0);
                        }
                        else
                        {
                            startRadius_sp = jd_r_start;
                            endRadius_sp = 0;
                        }
                        blockLength = jms[i].block_length;
                        direction_l = jms[i].block_direction == "r" ? Hand.Right : Hand.Left;
                        ksj.AddSprial(startRadius_sp, endRadius_sp, blockLength, direction_l, -9999, true);
                        break;
                }
            }

            return ksj.GetLinearElement();
        }

        /// <summary>
        /// Returns the index where the trailing run of digits and decimal points starts, which is
        /// the length of the prefix. For "DK100" and "DK100.5" it returns 2. When the string does
        /// not end in a digit it returns the full length.
        /// </summary>
        public int GetPreAndStation(string str)
        {
            // Counts digits and decimal points backwards from the end and stops at the first other
            // character.
            int i = str.Length;
            int temp = 0;
            for (int m = i - 1; m >= 0; m--)
            {
                if (!Char.IsNumber(str[m]) && str[m] != '.')
                {
                    break;
                }
                temp++;
            }
            return i - temp;
        }

        /// <summary>
        /// Each equation is split into prefix and number on both sides. For example, "DK1200" and
        /// "AK1180" become KsjDlData(1200, 1180, "DK", "AK"). A station without trailing digits
        /// leaves an empty number part, and double.Parse throws, which ends the import through the
        /// catch in PersistForState.
        /// </summary>
        public void SetDL(LinearEntity2dInPlan planEntity, List<BMRoute_DlData> dl)
        {
            KsjDl ksj = new KsjDl(planEntity, this.ActiveObjectSpace);

            for (int i = 0; i < dl.Count; i++)
            {
                int prestart = GetPreAndStation(dl[i]._pre_station);
                int poststart = GetPreAndStation(dl[i]._post_station);
                string pprestart = dl[i]._pre_station.Substring(0, prestart);
                string ppoststart = dl[i]._post_station.Substring(0, poststart);
                string ssprestart = dl[i]._pre_station.Substring(prestart);
                string ssposstart = dl[i]._post_station.Substring(poststart);
                double r1 = double.Parse(ssprestart);
                double r2 = double.Parse(ssposstart);
                KsjDl.KsjDlData data = new KsjDl.KsjDlData(r1, r2, pprestart, ppoststart);
                ksj.AddEquation(data);
            }
            ksj.SetEquation(false, true);
        }

        public void SetZD(LinearEntity2dInPlan planEntity, IFeatureFactory featureFactory, List<BMRoute_SlopeData> slope, double StartElevation)
        {
            List<DPoint3d> pts = new List<DPoint3d>();
            double ElStart = StartElevation;
            // The first profile point is at distance 0 with the start elevation. Each later point
            // stores distance in X, elevation in Y and the row's radius in Z.
            pts.Add(new DPoint3d(0, StartElevation));
            for (int i = 0; i < slope.Count; i++)
            {
                double changeDis = KSJ.PublicFunc.Util.DLUtil.GetDisFromStation(planEntity, slope[i]._station);
                double radius = slope[i]._radius;
                // Elevations accumulate row by row. With a start of 100, a 500 length at 0.012
                // gives 106, and the next row starts from 106.
                double elend = ElStart + slope[i]._length * slope[i]._slope;
                var pt1 = new DPoint3d(changeDis, elend, radius);
                pts.Add(pt1);
                ElStart = elend;
            }
            ProfileElement profileel = KSJ.PublicFunc.Util.ProfileUtil.CreateProFromSolpeChangePts(pts);

            LongSectionSpace longsection = planEntity.LongSectionSpace;
            // A long-section space is created for the entity when it has none yet, before the
            // profile is set on it.
            if (longsection == null)
            {
                longsection = LongSectionSpace.CreateInstance(this.ActiveObjectSpace, planEntity);
            }

            RoadUtil.SetProfileLinear(planEntity, profileel, longsection, featureFactory, this.ActiveObjectSpace);
            if (planEntity != null)
            {
                ActiveObjectSpace.PersistChanges(planEntity);
            }
        }

        /// <summary>
        /// Block rows are returned in whatever order route_block.GetList produces them, and
        /// CreateRoad uses that order as the sequence along the route.
        /// </summary>
        List<route_block> ConverToBMRouteBlocks(string route_code)
        {
            route_block block = new route_block();
            string sql = string.Format("route_code = '{0}' ", EscapeSqlValue(route_code));

            return route_block.GetList(block.GetList(sql));
        }

        void SplitGetNameAndStation(string name, out string mc, out string station)
        {
            // Splitting "Tunnel 1(DK100)" at both parentheses gives "Tunnel 1", "DK100" and an
            // empty tail; only the first two parts are used.
            var sz = name.Split(new char[] { '(', ')' });
            mc = sz[0];
            station = sz[1];
        }
    }
}
