// One class per table of the project database; public fields are the columns (see schema.sql).
#pragma warning disable CS8981 // lowercase type names are the table names
namespace milavan.BIMDesign.DB
{
    public class project : TableBase<project>
    {
        public string project_code, project_name;
    }

    /// <summary>Work site (工点); rail_point_type holds a RailPointTypes name.</summary>
    public class rail_point : TableBase<rail_point>
    {
        /// <summary>
        /// RailPointType reads rail_point_type with Enum.Parse, so a value that is not a
        /// RailPointTypes name makes that property throw.
        /// </summary>
        public string rail_point_code, project_code, rail_point_name, rail_point_type, start_station, end_station;
    }

    /// <summary>A discipline file recorded for a site; file_path is relative to the projects folder.</summary>
    public class nav_file : TableBase<nav_file>
    {
        /// <summary>
        /// Record fills these with a new Guid string as the code, the CivilTypes name as
        /// civil_type, and a file_path of project code, site code and name plus ".dgn", e.g. P1, S1
        /// and Bridge1 give P1/S1/Bridge1.dgn under the projects folder.
        /// </summary>
        public string nav_file_code, rail_point_code, civil_type, file_path, milavan_code;
    }

    /// <summary>Alignment or station track (track_no set).</summary>
    public class route : TableBase<route>
    {
        public string route_code, project_code, rail_point_code, route_name, start_station;
        /// <summary>
        /// A null track_no marks a route (RouteModel) and a set one a station track (DaoChaModel);
        /// CreatetrackjdCommand builds the tracks in ascending track_no.
        /// </summary>
        public int? track_no;
        public double? start_x, start_y, start_elevation, last_straight_len;
    }

    public class route_dl : TableBase<route_dl>
    {
        public string route_dl_code, route_code, pre_station, post_station;
        public int? no;
    }

    public class route_slope : TableBase<route_slope>
    {
        public string route_slope_code, route_code, station;
        public int? no;
        public double? slope, length, radius;
    }

    public class route_jd : TableBase<route_jd>
    {
        public string route_jd_code, route_code, curve_dir;
        public int? jd_no;
        public double? jd_x, jd_y, pre_trans_len, circular_radius, circular_len, post_trans_len;
    }

    /// <summary>Alignment element: type l/a/s, length, radius, direction r/l; listed in insertion order.</summary>
    public class route_block : TableBase<route_block>
    {
        public string route_block_code, route_code, block_type, block_direction;
        /// <summary>
        /// Not nullable, so a new row's length is 0 until it is set.
        /// </summary>
        public double block_length;
        public double? block_radius;
    }

    /// <summary>
    /// RowModel reads a model's Name from the field called name, and AddIfNew sets rail_point_code
    /// when it is null, so tables wrapped by a model need both fields.
    /// </summary>
    public class tunnel : TableBase<tunnel>
    {
        public string tunnel_code, rail_point_code, route_code, name, start_station, end_station, itl_name, section_drawing_number;
    }

    public class tunnel_cavern : TableBase<tunnel_cavern>
    {
        public string tunnel_cavern_code, tunnel_code, name, position, station, cavern_model_name, cavern_drawing_number;
        public double? Horizontal_dis, vertical_dis;
        public int? is_trim_tunnel;
    }

    public class bridge : TableBase<bridge>
    {
        public string bridge_code, rail_point_code, route_code, name, start_station, super_itl_name, super_section_drawing_number,
            sub_model_name, span_expression, sub_drawing_number;
        public double? length;
    }

    public class bridge_station : TableBase<bridge_station>
    {
        public string bridge_station_code, bridge_code, rail_point_code, route_code, station_refer_track, name, start_station,
            super_itl_name, super_section_drawing_number, sub_model_name, span_expression, sub_drawing_number;
        public double? length;
    }

    public class subgrade : TableBase<subgrade>
    {
        public string subgrade_code, rail_point_code, route_code, name, start_station, end_station, itl_name, section_drawing_number;
        public int? is_transition;
    }

    public class subgrade_station : TableBase<subgrade_station>
    {
        public string subgrade_station_code, subgrade_code, rail_point_code, route_code, station_refer_track, start_station, end_station,
            itl_name, section_drawing_number;
        public int? is_transition;
    }

    public class track_rail : TableBase<track_rail>
    {
        public string track_rail_code, rail_point_code, route_code, name, start_station, end_station, itl_name, section_drawing_number;
    }

    public class track_rail_station : TableBase<track_rail_station>
    {
        public string track_rail_station_code, track_rail_code, rail_point_code, route_code, station_refer_track, start_station, end_station,
            itl_name, section_drawing_number;
    }

    /// <summary>Sleepers: cells sleeper_drawing_number from the library sleeper_model_name every sleeper_spacing metres.</summary>
    public class track_sleeper : TableBase<track_sleeper>
    {
        public string track_sleeper_code, rail_point_code, route_code, name, start_station, end_station, sleeper_model_name, sleeper_drawing_number;
        /// <summary>
        /// PlaceSleepers casts this to double, so a null spacing throws; with start 0, end 10 and
        /// spacing 0.6 it places floor(16.67) + 1 = 17 cells, from 0 to 9.6 metres.
        /// </summary>
        public double? sleeper_spacing;
    }

    public class track_sleeper_station : TableBase<track_sleeper_station>
    {
        /// <summary>
        /// PlaceGuizheng looks up the alignment for station_refer_track, reads start_station and
        /// end_station on it, and projects them onto the road.
        /// </summary>
        public string track_sleeper_station_code, track_sleeper_code, rail_point_code, route_code, station_refer_track, name,
            start_station, end_station, sleeper_model_name, sleeper_drawing_number;
        public double? sleeper_spacing;
    }

    public class culvert : TableBase<culvert>
    {
        public string culvert_code, rail_point_code, route_code, name, station;
    }
}
