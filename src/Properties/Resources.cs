namespace Obdalia.Int.Platform.BSPSAPB1.Properties
{
    /// <summary>
    /// The plug-in's version strings, written to the trace when the plug-in is created.
    /// </summary>
    internal static class Resources
    {
        internal static string BSPSAPB1_VERSION
        {
            get { return typeof(Resources).Assembly.GetName().Version.ToString(); }
        }

        internal static string SAPIntegration_Version
        {
            get { return "10.0"; }
        }
    }
}
