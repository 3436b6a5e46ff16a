// Stand-in for the KSJ SDK's command layer: key-in attribute, the geometry command base that the
// host drives (install, tool settings, data points, exit), the browse editor and selection criteria.
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Objects;
using Bentley.CifNET.Objects.Data;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.UI;
using Bentley.GeometryNET;
using KSJ.SDK.Command.SelectionCriteria;

namespace KSJ.SDK.Command
{
    /// <summary>Marks a static method(string unparsed) as the handler of key-in "EBDPSCmd &lt;name&gt;".</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class KSJKeyinCommandAttribute : Attribute
    {
        public KSJKeyinCommandAttribute(string keyin) { Keyin = keyin; }
        internal string Keyin { get; }
    }
}

namespace KSJ.SDK.Command.KSJCommand
{
    /// <summary>
    /// Base of the interactive commands. One command runs at a time (Running); the host sets its
    /// entries by name and gives it data points.
    /// </summary>
    public abstract class KSJGeometryCommand
    {
        readonly List<ParameterEntryDescriptor> entries = new List<ParameterEntryDescriptor>();
        readonly ECInstance properties;
        bool waitingForPoint;
        ObjectEntryDescriptor locateEntry; // set while SelectSingleObject waits

        internal static KSJGeometryCommand Running { get; private set; }

        protected KSJGeometryCommand(string commandName)
        {
            CommandName = commandName;
            properties = new ECInstance();
        }

        internal string CommandName { get; }

        protected abstract string KeyIn { get; }
        protected abstract bool OnInstall();
        protected abstract void MoveToNextState();
        protected abstract void OnExit();
        protected abstract void OnBeforeRestartCommand();

        protected virtual void ProcessInstallParams(string unparsedParams) { }

        /// <summary>The tool settings control over the command's properties.</summary>
        protected virtual ECInstanceDisplayControlBase CreateUIControl(IECPresentationFilter filter, IECContextMenuProvider menuProvider) =>
            new ECInstanceDisplayControlBase();

        protected IObjectSpace ActiveObjectSpace => CivilStore.ActiveObjectSpace;
        protected GeometricModel Model => CivilStore.ActiveGeometricModel;
        protected IECInstance PropertiesInstance => properties;

        /// <summary>Ends the running command, becomes the running one, then ProcessInstallParams and
        /// OnInstall; a command still running afterwards shows its tool settings.</summary>
        public void Install()
        {
            Running?.Exit();
            Running = this;
            ProcessInstallParams("");
            OnInstall();
            if (Running == this && entries.Count > 0)
            {
                CreateUIControl(null, null);
                Console.WriteLine("Tool settings of " + CommandName + ": " +
                    string.Join(", ", entries.Select(e => e.Name + "=" + e.Text)));
            }
        }

        protected void SetPrerequisites(bool value) { }

        /// <summary>Runs OnExit and ends the command (safe inside OnInstall and MoveToNextState).</summary>
        protected void Exit()
        {
            if (Running != this) return;
            Running = null;
            waitingForPoint = false;
            OnExit();
        }

        protected StringEntryDescriptor AddStringEntry(string name, string displayLabel, StringEntry defaultValue, EntryDescriptorUIFeatures features) =>
            Add(new StringEntryDescriptor(name, defaultValue.Value));

        protected BoolEntryDescriptor AddBoolEntry(string name, string displayLabel, BoolEntry defaultValue, EntryDescriptorUIFeatures features) =>
            Add(new BoolEntryDescriptor(name, defaultValue.Value));

        protected ObjectEntryDescriptor AddObjectEntry(string name, AlignmentWithProfileCriteria criteria) =>
            Add(new ObjectEntryDescriptor(name));

        T Add<T>(T entry) where T : ParameterEntryDescriptor
        {
            entries.Add(entry);
            properties.AddProperty(entry.Name);
            return entry;
        }

        /// <summary>Waits for a data point (XY=); the host then calls MoveToNextState.</summary>
        protected void StartInputDataPoint(string prompt, string statusPrompt, bool flag, IList<ParameterEntryDescriptor> entries)
        {
            waitingForPoint = true;
            locateEntry = null;
            Console.WriteLine("Prompt: " + prompt + " (XY=x,y)");
        }

        /// <summary>Waits for a data point that locates an alignment into entry.</summary>
        protected void SelectSingleObject(ObjectEntryDescriptor entry, string prompt, string statusPrompt, bool flag)
        {
            waitingForPoint = true;
            locateEntry = entry;
            Console.WriteLine("Prompt: " + prompt + " (XY=x,y)");
        }

        /// <summary>Host: sets an entry by name from text; false when there is no such entry or the text does not fit.</summary>
        internal bool SetEntry(string name, string text)
        {
            var entry = entries.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
            return entry != null && entry.SetText(text);
        }

        /// <summary>Host: a data point. Locates the nearest alignment when the command asked to
        /// select one (nothing found: keeps waiting), then calls MoveToNextState.</summary>
        internal void DataPoint(DPoint3d point)
        {
            if (!waitingForPoint)
            {
                Console.WriteLine(CommandName + " is not waiting for a data point");
                return;
            }
            if (locateEntry != null)
            {
                ObjectKey key = CivilStore.LocateAlignment(point);
                if (key == null)
                {
                    Console.WriteLine("No alignment found near the point");
                    return;
                }
                locateEntry.ObjectKey = key;
            }
            waitingForPoint = false;
            locateEntry = null;
            MoveToNextState();
        }

        /// <summary>Host: ends this command (e.g. when another file is opened).</summary>
        internal void End() => Exit();
    }
}

namespace KSJ.SDK.Command.TypeEditor
{
    /// <summary>A property editor with a browse button: OnBrowseButton gives the new value.</summary>
    public class KSJPropertyUITypeEditor : UITypeEditor
    {
        public virtual string OnBrowseButton(string currentValue) => currentValue;
    }
}

namespace KSJ.SDK.Command.SelectionCriteria
{
    /// <summary>Locate criteria: alignments that have a profile.</summary>
    public class AlignmentWithProfileCriteria { }
}
