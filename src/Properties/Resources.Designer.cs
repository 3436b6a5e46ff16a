namespace milavan.BIMDesign.PreStation.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx (it holds no entries yet).
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("milavan.BIMDesign.PreStation.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
