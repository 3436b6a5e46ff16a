/*
 * Plugs the assembly into the host platform as a managed add-in. The host calls the private
 * constructor with the module handle, and the constructor stores the instance in the static Addin
 * field so other code can reach the loaded add-in. Run attaches reload and unload handlers, both
 * with empty bodies, and returns 0. The resourceManager property hands out the project's generated
 * resource manager.
 */
using System;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.PreStation.Properties;
using KSJ.SDK.Command;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.ItemType;

namespace milavan.BIMDesign.PreStation
{
    /// <summary>
    /// Defines an .Net Addin class.
    /// </summary>
    [AddIn(MdlTaskID = "EBDPSCommand")]
    internal sealed class AddIn : Bentley.MstnPlatformNET.AddIn
    {
        #region Public Fields

        /// <summary>
        /// Stays null until the host constructs the add-in, and holds that single instance
        /// afterwards.
        /// </summary>
        public static AddIn Addin = null;

        #endregion Public Fields

        #region Constructors

        /// <summary>
        /// Constructor for the Addin object.
        /// </summary>
        private AddIn(System.IntPtr mdlDesc)
            : base(mdlDesc)
        {
            Addin = this;
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Subscribes the two handlers on each call to Run; neither handler does any work.
        /// </summary>
        protected override int Run(string[] commandLine)
        {
            ReloadEvent += new ReloadEventHandler(MSCEAddinCommand_ReloadEvent);
            UnloadedEvent += new UnloadedEventHandler(MSCEAddinCommand_UnloadedEvent);
            return 0;
        }

        #endregion Protected Methods

        #region Private Methods

        private void MSCEAddinCommand_ReloadEvent(Bentley.MstnPlatformNET.AddIn sender, ReloadEventArgs eventArgs)
        {
        }

        private void MSCEAddinCommand_UnloadedEvent(Bentley.MstnPlatformNET.AddIn sender, UnloadedEventArgs eventArgs)
        {
        }

        protected override void OnUnloading(UnloadingEventArgs eventArgs)
        {
            base.OnUnloading(eventArgs);
        }

        #endregion Private Methods

        private static global::System.Resources.ResourceManager resourceManager
        {
            get
            {
                return global::milavan.BIMDesign.PreStation.Properties.Resources.ResourceManager;
            }
        }
    }
}
