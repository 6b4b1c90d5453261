namespace Flare_Target_Spreadsheets.Properties
{
    /// <summary>
    /// The string resources embedded in the program, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new System.Resources.ResourceManager("Flare_Target_Spreadsheets.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }

        /// <summary>
        /// The text of the about window: what the program does and its version.
        /// </summary>
        internal static string About
        {
            get { return ResourceManager.GetString("About"); }
        }
    }
}
