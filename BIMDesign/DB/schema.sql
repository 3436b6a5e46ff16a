-- Project database of milavan.BIMDesign (MariaDB). Every table has id (insertion order) and a unique
-- <table>_code key; one row per code, so tables with many rows per route (route_dl, route_slope,
-- route_jd, route_block) give every row its own code. Loaded by setup-db.sh; safe to load again.
SET NAMES utf8mb4;
CREATE TABLE IF NOT EXISTS project (id INT AUTO_INCREMENT PRIMARY KEY, project_code VARCHAR(64) NOT NULL
  UNIQUE, project_name TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS rail_point (id INT AUTO_INCREMENT PRIMARY KEY, rail_point_code VARCHAR(64) NOT NULL
  UNIQUE, project_code TEXT, rail_point_name TEXT, rail_point_type TEXT, start_station TEXT, end_station TEXT)
  DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS nav_file (id INT AUTO_INCREMENT PRIMARY KEY, nav_file_code VARCHAR(64) NOT NULL
  UNIQUE, rail_point_code TEXT, civil_type TEXT, file_path TEXT, milavan_code TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS route (id INT AUTO_INCREMENT PRIMARY KEY, route_code VARCHAR(64) NOT NULL UNIQUE,
  project_code TEXT, rail_point_code TEXT, track_no INT, route_name TEXT, start_station TEXT, start_x DOUBLE,
  start_y DOUBLE, start_elevation DOUBLE, last_straight_len DOUBLE) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS route_dl (id INT AUTO_INCREMENT PRIMARY KEY, route_dl_code VARCHAR(64) NOT NULL
  UNIQUE, route_code TEXT, no INT, pre_station TEXT, post_station TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS route_slope (id INT AUTO_INCREMENT PRIMARY KEY, route_slope_code VARCHAR(64) NOT
  NULL UNIQUE, route_code TEXT, no INT, station TEXT, slope DOUBLE, length DOUBLE, radius DOUBLE) DEFAULT
  CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS route_jd (id INT AUTO_INCREMENT PRIMARY KEY, route_jd_code VARCHAR(64) NOT NULL
  UNIQUE, route_code TEXT, jd_no INT, jd_x DOUBLE, jd_y DOUBLE, pre_trans_len DOUBLE, circular_radius DOUBLE,
  circular_len DOUBLE, post_trans_len DOUBLE, curve_dir TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS route_block (id INT AUTO_INCREMENT PRIMARY KEY, route_block_code VARCHAR(64) NOT
  NULL UNIQUE, route_code TEXT, block_type TEXT, block_length DOUBLE NOT NULL DEFAULT 0, block_radius DOUBLE,
  block_direction TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS tunnel (id INT AUTO_INCREMENT PRIMARY KEY, tunnel_code VARCHAR(64) NOT NULL UNIQUE,
  rail_point_code TEXT, route_code TEXT, name TEXT, start_station TEXT, end_station TEXT, itl_name TEXT,
  section_drawing_number TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS tunnel_cavern (id INT AUTO_INCREMENT PRIMARY KEY, tunnel_cavern_code VARCHAR(64)
  NOT NULL UNIQUE, tunnel_code TEXT, name TEXT, position TEXT, station TEXT, Horizontal_dis DOUBLE,
  vertical_dis DOUBLE, cavern_model_name TEXT, cavern_drawing_number TEXT, is_trim_tunnel INT) DEFAULT
  CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS bridge (id INT AUTO_INCREMENT PRIMARY KEY, bridge_code VARCHAR(64) NOT NULL UNIQUE,
  rail_point_code TEXT, route_code TEXT, name TEXT, start_station TEXT, length DOUBLE, super_itl_name TEXT,
  super_section_drawing_number TEXT, sub_model_name TEXT, span_expression TEXT, sub_drawing_number TEXT)
  DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS bridge_station (id INT AUTO_INCREMENT PRIMARY KEY, bridge_station_code VARCHAR(64)
  NOT NULL UNIQUE, bridge_code TEXT, rail_point_code TEXT, route_code TEXT, station_refer_track TEXT, name
  TEXT, start_station TEXT, length DOUBLE, super_itl_name TEXT, super_section_drawing_number TEXT,
  sub_model_name TEXT, span_expression TEXT, sub_drawing_number TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS subgrade (id INT AUTO_INCREMENT PRIMARY KEY, subgrade_code VARCHAR(64) NOT NULL
  UNIQUE, rail_point_code TEXT, route_code TEXT, name TEXT, start_station TEXT, end_station TEXT,
  is_transition INT, itl_name TEXT, section_drawing_number TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS subgrade_station (id INT AUTO_INCREMENT PRIMARY KEY, subgrade_station_code
  VARCHAR(64) NOT NULL UNIQUE, subgrade_code TEXT, rail_point_code TEXT, route_code TEXT, station_refer_track
  TEXT, start_station TEXT, end_station TEXT, is_transition INT, itl_name TEXT, section_drawing_number TEXT)
  DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS track_rail (id INT AUTO_INCREMENT PRIMARY KEY, track_rail_code VARCHAR(64) NOT NULL
  UNIQUE, rail_point_code TEXT, route_code TEXT, name TEXT, start_station TEXT, end_station TEXT, itl_name
  TEXT, section_drawing_number TEXT) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS track_rail_station (id INT AUTO_INCREMENT PRIMARY KEY, track_rail_station_code
  VARCHAR(64) NOT NULL UNIQUE, track_rail_code TEXT, rail_point_code TEXT, route_code TEXT,
  station_refer_track TEXT, start_station TEXT, end_station TEXT, itl_name TEXT, section_drawing_number TEXT)
  DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS track_sleeper (id INT AUTO_INCREMENT PRIMARY KEY, track_sleeper_code VARCHAR(64)
  NOT NULL UNIQUE, rail_point_code TEXT, route_code TEXT, name TEXT, start_station TEXT, end_station TEXT,
  sleeper_model_name TEXT, sleeper_drawing_number TEXT, sleeper_spacing DOUBLE) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS track_sleeper_station (id INT AUTO_INCREMENT PRIMARY KEY,
  track_sleeper_station_code VARCHAR(64) NOT NULL UNIQUE, track_sleeper_code TEXT, rail_point_code TEXT,
  route_code TEXT, station_refer_track TEXT, name TEXT, start_station TEXT, end_station TEXT,
  sleeper_model_name TEXT, sleeper_drawing_number TEXT, sleeper_spacing DOUBLE) DEFAULT CHARSET=utf8mb4;
CREATE TABLE IF NOT EXISTS culvert (id INT AUTO_INCREMENT PRIMARY KEY, culvert_code VARCHAR(64) NOT NULL
  UNIQUE, rail_point_code TEXT, route_code TEXT, name TEXT, station TEXT) DEFAULT CHARSET=utf8mb4;
