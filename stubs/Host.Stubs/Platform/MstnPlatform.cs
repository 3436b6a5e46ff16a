// Stand-in for the host's add-in platform (Bentley.MstnPlatformNET): the add-in base class, the
// session with its active design file, the message center and settings.
using System;
using Bentley.DgnPlatformNET;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Bentley.ResourceManagement
{
    /// <summary>Something whose lifetime others may follow (the add-in).</summary>
    public interface IMatchLifetime { }
}

namespace Bentley.WMBU.uStn.Base
{
    /// <summary>Placeholder: the namespace is imported but nothing is taken from it.</summary>
    public static class BasePlaceholder { }
}

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    /// <summary>Base of an add-in: the host creates it through its IntPtr constructor and calls Run.</summary>
    public abstract class AddIn : Bentley.ResourceManagement.IMatchLifetime
    {
        public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);
        public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);
        public class ReloadEventArgs : EventArgs { }
        public class UnloadedEventArgs : EventArgs { }
        public class UnloadingEventArgs : EventArgs { }

        public event ReloadEventHandler ReloadEvent;
        public event UnloadedEventHandler UnloadedEvent;

        protected AddIn(IntPtr mdlDesc) { }

        protected abstract int Run(string[] commandLine);

        protected virtual void OnUnloading(UnloadingEventArgs eventArgs) { }

        internal int RunAddIn(string[] commandLine) => Run(commandLine);

        internal void Unload()
        {
            OnUnloading(new UnloadingEventArgs());
            UnloadedEvent(this, new UnloadedEventArgs());
        }
    }

    /// <summary>The host session: the active design file and its models.</summary>
    public class Session
    {
        public static Session Instance { get; } = new Session();

        private DgnFile active;
        /// <summary>Set by KSJModel.SetWorkingModel; elements created without a model go there.</summary>
        internal DgnModel WorkingModel;

        public DgnFile GetActiveDgnFile() => active;

        /// <summary>The plan model: the active file's first model.</summary>
        public DgnModel GetActiveDgnModel() => active.Models[0];

        /// <summary>Where an element created without a model is added: the working model, else the active model.</summary>
        internal DgnModel TargetModel => WorkingModel ?? GetActiveDgnModel();

        /// <summary>Saves the active file, creates (or opens) the given one, writes it and makes it active.</summary>
        public void NewDesignFile(string fullPath)
        {
            OpenDesignFile(fullPath);
            active.Save();
        }

        /// <summary>Saves the active file (if any), opens or creates the given one and makes it active.</summary>
        internal void OpenDesignFile(string path)
        {
            SaveActive();
            WorkingModel = null;
            active = DgnFile.Open(path);
        }

        internal void SaveActive() => active?.Save();
    }

    /// <summary>The host's message center: messages are printed to standard output.</summary>
    public class MessageCenter
    {
        public static MessageCenter Instance { get; } = new MessageCenter();

        public void ShowErrorMessage(string brief, string detailed, bool openAlert)
            => Console.Out.WriteLine($"[error] {brief}: {detailed}");
    }

    public static class Settings
    {
        public static bool UseAnnotationScale { get; set; }
    }
}
