// The active project and work site, and the discipline files recorded per site (table nav_file).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.Model;

namespace milavan.BIMDesign.UI
{
    /// <summary>The active project and site, as the settings file names them.</summary>
    public class ProjectManager
    {
        public static ProjectManager Instance { get; } = new ProjectManager();
        public string ActiveProjectCode { get; set; } = EBDSystem.Instance.ActiveProjectCode;
        public string ActiveRailPointCode { get; set; } = EBDSystem.Instance.ActiveRailPointCode;

        /// <summary>The active site, or null when it is not in rail_point.</summary>
        public NavRailPointObject ActiveRailPoint => NavRailPointObject.Get(ActiveRailPointCode);

        /// <summary>True when the active project is in the project table; else tells the user (every caller prompts).</summary>
        public bool CheckActiveProject(bool prompt)
        {
            if (new project().Exists(ActiveProjectCode)) return true;
            MessageBox.Show($"当前项目【{ActiveProjectCode}】不存在，请在设置文件 {EBDSystem.FileName} 中选择项目。");
            return false;
        }
    }

    /// <summary>A discipline file of a site.</summary>
    public class NavFileObject
    {
        internal readonly nav_file Row;
        internal NavFileObject(nav_file row) { Row = row; }
        /// <summary>Code of the model the file holds (or of the site for a package file).</summary>
        public string milavanCode => Row.milavan_code;
        public string GetFullPath() => Path.Combine(EBDSystem.Instance.ProjectsPath, Row.file_path);
    }

    /// <summary>A work site (工点) and its recorded files.</summary>
    public class NavRailPointObject
    {
        readonly rail_point row;
        NavRailPointObject(rail_point row) { this.row = row; }

        /// <summary>The site with that code, or null.</summary>
        public static NavRailPointObject Get(string railPointCode)
        {
            var rp = new rail_point();
            if (!rp.Exists(railPointCode)) return null;
            rp.GetModel(railPointCode);
            return new NavRailPointObject(rp);
        }

        public string milavanCode => row.rail_point_code;
        public string ProjectCode => row.project_code;
        public string RailPointName => row.rail_point_name;
        public string StartStation => row.start_station;
        public string EndStation => row.end_station;
        public RailPointTypes RailPointType => (RailPointTypes)Enum.Parse(typeof(RailPointTypes), row.rail_point_type);

        /// <summary>The files recorded at this site for the discipline.</summary>
        public List<NavFileObject> GetNavFileObjectFromCivilType(CivilTypes civilType) =>
            TableBase<nav_file>.Where("rail_point_code = @p0 and civil_type = @p1", milavanCode, civilType.ToString())
                .Select(r => new NavFileObject(r)).ToList();

        /// <summary>The discipline's file that is the host's active design file, or null.</summary>
        public NavFileObject GetNavFileObjectFromActiveDgnFile(CivilTypes civilType) =>
            Find(civilType, Session.Instance.GetActiveDgnFile().GetFileName());

        public bool FileExist(CivilTypes civilType, string filePath) => Find(civilType, filePath) != null;

        NavFileObject Find(CivilTypes civilType, string filePath) =>
            GetNavFileObjectFromCivilType(civilType).Find(f => string.Equals(Path.GetFullPath(f.GetFullPath()), Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Saves the chosen models' rows when new, records each one's file &lt;projects&gt;/&lt;project&gt;/&lt;site&gt;/&lt;name&gt;.dgn
        /// unless recorded, creates the missing files through the host and leaves createModel's file active.
        /// </summary>
        public void AddCivilItemSubObject(CivilTypes civilType, List<milavanModelBase> models, milavanModelBase createModel)
        {
            string active = null;
            foreach (var m in models)
            {
                m.AddIfNew(milavanCode);
                var file = GetNavFileObjectFromCivilType(civilType).Find(f => f.milavanCode == m.milavanCode)
                    ?? Record(civilType, m.Name, m.milavanCode);
                string path = file.GetFullPath();
                if (!File.Exists(path)) Session.Instance.NewDesignFile(path);
                if (m == createModel) active = path;
            }
            if (active != null) Session.Instance.NewDesignFile(active);
        }

        /// <summary>Records the site's package file of the discipline; null when the site has one already.</summary>
        public NavFileObject AddCivilPackageObject(FileTypes fileType, CivilTypes civilType)
        {
            if (GetNavFileObjectFromCivilType(civilType).Count > 0) return null;
            var file = Record(civilType, RailPointName + Description(civilType), milavanCode);
            Directory.CreateDirectory(Path.GetDirectoryName(file.GetFullPath()));
            return file;
        }

        NavFileObject Record(CivilTypes civilType, string name, string code)
        {
            var row = new nav_file
            {
                nav_file_code = Guid.NewGuid().ToString(), rail_point_code = milavanCode, civil_type = civilType.ToString(),
                file_path = Path.Combine(ProjectCode, milavanCode, name + ".dgn"), milavan_code = code,
            };
            if (row.Add() == 0) throw new InvalidOperationException("nav_file: " + row.file_path);
            return new NavFileObject(row);
        }

        static string Description(Enum e) =>
            e.GetType().GetField(e.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
    }
}
