/*
 * Names of the folders and files that make up the on-disk layout: a top-level devices folder and,
 * inside each device folder, fixed subfolders and information files.
 */
namespace InstrumentManager.Core
{
    public static class NamingConventions
    {
        public static string DevicesFolder = "Devices";
        
        // context: a device folder that contains all device specific stuff
        public static class Device
        {
            /// <summary>
            /// Subfolder and file names used within a single device folder.
            /// </summary>
            public static string LogFolder = "Logfiles";
            public static string ConfigurationsFolder = "Configurations";

            public static string ConnectionInformationXml = "Connection Information.xml";
            public static string SiteInformationXml = "Site Information.xml";
        }
    }
}
