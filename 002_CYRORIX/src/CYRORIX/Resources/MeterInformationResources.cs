namespace CYRORIX.Resources
{
    /// <summary>
    /// Texts of the Device tab.
    /// </summary>
    public static class MeterInformationResources
    {
        public static string NotDetected => "Not detected";

        public static string MeterFactorD0 => "Meter factor D0";
    }
}
