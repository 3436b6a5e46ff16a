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
            string file = Path.Combine(dir, FileName);
            if (!File.Exists(file))
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq < 0) continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            string Get(string key) => values.TryGetValue(key, out var v) ? v : "";
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            ConnectionString = Get("ConnectionString");
            DataPath = Path.GetFullPath(Path.Combine(folder, Get("DataPath")));
            ProjectsPath = Path.GetFullPath(Path.Combine(folder, Get("ProjectsPath")));
            ActiveProjectCode = Get("ActiveProjectCode");
            ActiveRailPointCode = Get("ActiveRailPointCode");
        }
    }
}
