// Settings of the maker's library, read from milavan.BIMDesign.config beside the built DLL.
using System;
using System.Collections.Generic;
using System.IO;

namespace milavan.BIMDesign.Core
{
    /// <summary>
    /// Reads the key=value settings file once. Relative folders are taken from the file's folder.
    /// </summary>
    public class EBDSystem
    {
        public const string FileName = "milavan.BIMDesign.config";
        static EBDSystem instance;
        public static EBDSystem Instance => instance ??= new EBDSystem();

        public string ConnectionString { get; }
        public string DataPath { get; }
        public string ProjectsPath { get; }
        public string ActiveProjectCode { get; }
        public string ActiveRailPointCode { get; }
        /// <summary>Template libraries (corridor templates): &lt;data&gt;/Templates/.</summary>
        public string AppDataTemplatesPath => Path.Combine(DataPath, "Templates") + Path.DirectorySeparatorChar;
        /// <summary>Cell libraries (.dgnlib): &lt;data&gt;/Dgnlib/.</summary>
        public string DgnlibTempaltePath => Path.Combine(DataPath, "Dgnlib") + Path.DirectorySeparatorChar;

        EBDSystem()
        {
            // CodeBase is the original folder even when a test runner shadow-copies the DLL.
            string dir = Path.GetDirectoryName(new Uri(typeof(EBDSystem).Assembly.CodeBase).LocalPath);
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(Path.Combine(dir, FileName)))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            ConnectionString = values["ConnectionString"];
            DataPath = Path.GetFullPath(Path.Combine(dir, values["DataPath"]));
            ProjectsPath = Path.GetFullPath(Path.Combine(dir, values["ProjectsPath"]));
            ActiveProjectCode = values["ActiveProjectCode"];
            ActiveRailPointCode = values["ActiveRailPointCode"];
        }
    }
}
