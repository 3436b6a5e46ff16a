/*
 * Collects helpers shared by import commands built on KSJGeometryCommand: orientation matrices
 * along an alignment, corridor and cell removal, and route lookups in the database. GetMatrix and
 * GetStartandEndDis work on plan alignments, Delecor and ClearCells remove content from the model,
 * and GetRoute, GetRouteName and GetRouteName2 read route rows. Apart from the nested Drop record,
 * the class keeps no state of its own.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.MstnNet;
using System;
using System.Linq;
using Element = Bentley.DgnPlatformNET.Elements.Element;

namespace milavan.BIMDesign.PreStation
{
    public abstract class ImprtBaseCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Pairs a TemplateDrop with a start distance and an end distance.
        /// </summary>
        public class Drop
        {
            public double startDis;

            public double endDis;

            public TemplateDrop drop;
        }

        public ImprtBaseCommand(string commandName) : base(commandName)
        {
        }

        /// <summary>
        /// Builds the rotation that turns the X axis onto the NormalVector of the alignment point
        /// at distance dis; xuan180 negates that target first. A normal of (0,1,0) gives a 90° turn
        /// about Z, and with xuan180 the target becomes (0,-1,0). With no alignment or no base
        /// geometry, the Matrix3dZero value is returned.
        /// </summary>
        protected Matrix3d GetMatrix(LinearEntity2dInPlan road, double dis, bool xuan180)
        {
            Matrix3d matrix3d = GeneralUtil.ComApp.Matrix3dZero();
            if (road == null || road.BaseGeometry == null)
            {
                return matrix3d;
            }
            DVector3d normalVector = road.BaseGeometry.GetPointAtDistanceOffset(dis, 0.0).NormalVector;
            Point3d pointFrom = GeneralUtil.ComApp.Point3dFromXYZ(1.0, 0.0, 0.0);
            Point3d pointTo = GeneralUtil.ComApp.Point3dFromXYZ(normalVector.X, normalVector.Y, normalVector.Z);
            if (xuan180)
            {
                pointTo.X *= -1.0;
                pointTo.Y *= -1.0;
                pointTo.Z *= -1.0;
            }
            return GeneralUtil.ComApp.Matrix3dFromRotationBetweenVectors(ref pointFrom, ref pointTo);
        }

        public void Delecor(string corNa, LinearEntity2dInPlan AlignmentElementInPlan)
        {
            // Transient mode is started before the delete and persisted after it, and both calls
            // run even when no alignment is given.
            base.ActiveObjectSpace.StartTransientMode();
            if (AlignmentElementInPlan != null)
            {
                CorridorUtil.DeleteCorridor(AlignmentElementInPlan, corNa, base.ActiveObjectSpace, base.Model);
            }
            base.ActiveObjectSpace.PersistTransients();
        }

        public void ClearCells()
        {
            // The element list is copied first so that deleting inside the loop does not disturb
            // the walk; every cell header and shared cell in the active model is removed.
            var list = Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList();
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                Element element = list[i];
                if (element.ElementType == MSElementType.CellHeader || (element.ElementType == MSElementType.SharedCell))
                {
                    element.DeleteFromModel();
                }
            }
        }

        protected route GetRoute(string route_code)
        {
            route route = new route();
            if (!route.Exists(route_code))
            {
                return null;
            }
            // GetModel fills this same instance with the stored row for the code.
            route.GetModel(route_code);
            return route;
        }

        /// <summary>
        /// Both outputs stay 0 when either alignment is null. Otherwise
        /// AlignmentDLUtil.GetDisFromBreakS turns ss and ee into distances on stationRoad, and the
        /// points at those distances are projected perpendicularly onto plan1. diss and dise are
        /// the distances along plan1 of the projected points.
        /// </summary>
        protected void GetStartandEndDis(LinearEntity2dInPlan plan1, LinearEntity2dInPlan stationRoad, string ss, string ee, out double diss, out double dise)
        {
            diss = 0.0;
            dise = 0.0;
            if (plan1 == null || stationRoad == null)
            {
                return;
            }
            double startDisOnStationRoad = AlignmentDLUtil.GetDisFromBreakS(stationRoad, ss);
            double endDisOnStationRoad = AlignmentDLUtil.GetDisFromBreakS(stationRoad, ee);
            LinearPoint startPoint = stationRoad.BaseGeometry.GetPointAtDistanceOffset(startDisOnStationRoad, 0.0);
            LinearPoint endPoint = stationRoad.BaseGeometry.GetPointAtDistanceOffset(endDisOnStationRoad, 0.0);
            diss = plan1.BaseGeometry.ProjectPointOnPerpendicular(startPoint.Coordinates).DistanceAlong;
            dise = plan1.BaseGeometry.ProjectPointOnPerpendicular(endPoint.Coordinates).DistanceAlong;
        }

        protected string GetRouteName(string railpoint, int trackno)
        {
            route route = new route();
            // Quotes in the rail point code are doubled, and the track number is also placed in
            // quotes, so it is matched as text.
            string strWhere = string.Format("rail_point_code = '{0}' and track_no='{1}'", railpoint?.Replace("'", "''"), trackno);
            var routeList = route.GetList(route.GetList(strWhere));
            // Returns null when no route matches, an empty string when the first match has no
            // route code, and otherwise the name read again through GetRoute.
            if (routeList.Count > 0)
            {
                route first = routeList[0];
                if (first.route_code != null)
                {
                    return GetRoute(first.route_code).route_name;
                }
                return "";
            }
            return null;
        }

        /// <summary>
        /// Same null / "" / name result as GetRouteName, but it matches on route code only;
        /// railpoint is not used.
        /// </summary>
        protected string GetRouteName2(string railpoint, string trackid)
        {
            route route = new route();
            string strWhere = string.Format("route_code='{0}'", trackid?.Replace("'", "''"));
            var routeList = route.GetList(route.GetList(strWhere));
            if (routeList.Count > 0)
            {
                route first = routeList[0];
                if (first.route_code != null)
                {
                    return first.route_name;
                }
                return "";
            }
            return null;
        }
    }
}
