namespace DentalDB
{
    /// <summary>
    /// What the build system stamps into a build: its description and its day number (days since
    /// 2000-01-01). A build made without the build system has neither: an empty description and
    /// day 0, which the version strings show as an internal build.
    /// </summary>
    public static class BuildInfo
    {
        public static string BuildSystemString
        {
            get { return ""; }
        }

        public static int BuildNumberDay
        {
            get { return 0; }
        }
    }
}
