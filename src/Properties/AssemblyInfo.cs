using System.Reflection;

// The compiler fills in the build number as the days since 2000-01-01, which the version strings
// (VersionUtil) read back as the build date. 2.1 is the version VersionUtil's examples name.
[assembly: AssemblyVersion("2.1.*")]
