// The host program (stand-in for the CAD host's application): opens a design file, loads the
// add-in, and runs the key-in lines read from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using KSJ.SDK.Command;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.MstnNet;

namespace Host
{
    /// <summary>Runs key-in lines against the add-in (in-process, also from tests).</summary>
    public class KeyinHost
    {
        public const string AddInFileName = "milavan.BIMDesign.PreStation.dll";
        public const string KeyinPrefix = "EBDPSCmd";

        static Assembly addInAssembly;
        static AddIn addIn;

        /// <summary>Opens (or creates) the design file, then loads and starts the add-in found
        /// beside the Host assembly.</summary>
        public KeyinHost(string designFile)
        {
            Session.Instance.OpenDesignFile(Path.GetFullPath(designFile));
            KSJKeyIn.Host = line => Execute(line);
            // CodeBase is the original folder even when a test runner shadow-copies the assembly.
            string dir = Path.GetDirectoryName(new Uri(typeof(KeyinHost).Assembly.CodeBase).LocalPath);
            addInAssembly = Assembly.LoadFrom(Path.Combine(dir, AddInFileName));
            Type type = addInAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(AddIn)));
            addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            addIn.RunAddIn(new string[0]);
        }

        /// <summary>Runs one line; false when it was EXIT (the file is saved then).</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return true;
            try
            {
                if (line.Equals("EXIT", StringComparison.OrdinalIgnoreCase))
                {
                    KSJGeometryCommand.Running?.End();
                    Session.Instance.SaveActive();
                    return false;
                }
                string[] words = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words[0].Equals(KeyinPrefix, StringComparison.OrdinalIgnoreCase) && words.Length > 1)
                    RunKeyin(line, words[1], words.Length > 2 ? words[2] : "");
                else if (line.StartsWith("RD=", StringComparison.OrdinalIgnoreCase))
                {
                    KSJGeometryCommand.Running?.End();
                    Session.Instance.OpenDesignFile(Path.GetFullPath(line.Substring(3).Trim()));
                }
                else if (words.Length == 3 && words[0].Equals("REFERENCE", StringComparison.OrdinalIgnoreCase)
                         && words[1].Equals("ATTACH", StringComparison.OrdinalIgnoreCase))
                    CivilStore.AttachReference(Path.GetFullPath(words[2].Trim()));
                else if (line.StartsWith("XY=", StringComparison.OrdinalIgnoreCase))
                    DataPoint(line);
                else if (line.Contains("=") && KSJGeometryCommand.Running != null)
                {
                    int eq = line.IndexOf('=');
                    string name = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                    if (KSJGeometryCommand.Running.SetEntry(name, value))
                        Console.WriteLine(name + " = " + value);
                    else
                        Console.WriteLine("unknown key-in: " + line);
                }
                else
                    Console.WriteLine("unknown key-in: " + line);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                Console.WriteLine("error in '" + line + "': " + ex.GetType().Name + ": " + ex.Message);
            }
            return true;
        }

        /// <summary>Calls the add-in's static method marked [KSJKeyinCommand(name)] with the rest of the line.</summary>
        void RunKeyin(string line, string name, string unparsed)
        {
            MethodInfo method = addInAssembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<KSJKeyinCommandAttribute>() is KSJKeyinCommandAttribute a
                                     && string.Equals(a.Keyin, name, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                Console.WriteLine("unknown key-in: " + line);
                return;
            }
            method.Invoke(null, new object[] { unparsed });
        }

        /// <summary>XY=x,y[,z]: a data point for the running command.</summary>
        static void DataPoint(string line)
        {
            double[] c = line.Substring(3).Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (c.Length < 2 || c.Length > 3) throw new FormatException("expected XY=x,y[,z]");
            if (KSJGeometryCommand.Running == null)
            {
                Console.WriteLine("no command is waiting for a data point");
                return;
            }
            KSJGeometryCommand.Running.DataPoint(new DPoint3d(c[0], c[1], c.Length > 2 ? c[2] : 0));
        }

        /// <summary>Host.exe &lt;design file&gt;: reads key-in lines until EXIT or end of input, then saves.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Host.exe <design file>");
                return 2;
            }
            Console.OutputEncoding = new System.Text.UTF8Encoding(false); // Chinese prompts and messages
            var host = new KeyinHost(args[0]);
            bool echo = Console.IsInputRedirected;
            while (true)
            {
                if (!echo) Console.Write("> ");
                string line = Console.ReadLine();
                if (line == null) { host.Execute("EXIT"); break; }
                if (echo) Console.WriteLine("> " + line);
                if (!host.Execute(line)) break;
            }
            addIn.Unload();
            return 0;
        }
    }
}
