/*
 * Checks the version strings built from the entry assembly and the application settings. The entry
 * assembly is fixed per application domain. So the test emits a tiny executable with version
 * 2.1.9000, runs it as the entry assembly of a new domain, and reads the strings there through a
 * callback. The callback hands the strings back with SetData.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace DentalDB.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void VersionStringsComeFromTheEntryAssemblyAndTheModes()
        {
            // The program's entry assembly is DentalDB.exe; here a small program of version
            // 2.1.9000 takes its place in a domain of its own.
            string folder = TestFiles.Folder();
            var name = new AssemblyName("VersionHost") { Version = new Version(2, 1, 9000) };
            // Save access lets the assembly be written to the test folder, from which the new
            // domain executes it.
            AssemblyBuilder host = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            TypeBuilder program = host.DefineDynamicModule("VersionHost", "VersionHost.exe").DefineType("Program");
            MethodBuilder main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            // Main only returns; running it just makes this assembly the new domain's entry
            // assembly.
            main.GetILGenerator().Emit(OpCodes.Ret);
            program.CreateType();
            host.SetEntryPoint(main);
            host.Save("VersionHost.exe");
            // The new domain reuses this domain's setup information, so it can load this test
            // assembly to run the callback.
            AppDomain domain = AppDomain.CreateDomain("VersionHost", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(Path.Combine(folder, "VersionHost.exe"));
                // The callback runs inside the new domain, whose static settings are separate from
                // this domain's. Results come back through the domain's data slots.
                domain.DoCallBack(ReadVersionStrings);
                // A 64-bit process adds this marker to the long strings and /64 to the short one.
                string bits = Environment.Is64BitProcess ? " [<64-Bit>] " : "";

                Assert.Equal("2024-08-22", domain.GetData("BuildDate"));
                Assert.Equal("Internal-Version 2.1", domain.GetData("Internal"));
                Assert.Equal("DentalDB-Version 2.1", domain.GetData("Chairside"));
                // The third part of the version, 9000, appears as the engine build.
                Assert.Equal("v2.1-9000" + (Environment.Is64BitProcess ? "/64" : "") + "CS/i", domain.GetData("EngineBuildShort"));
                Assert.Equal("DentalDB-Version 2.1 Engine build 9000 (2024-08-22)" + bits + " ", domain.GetData("EngineBuildString"));
                Assert.Equal("DentalDB 7 [DentalDB-Version 2.1 Engine build 9000]" + bits, domain.GetData("ProductName"));
            }
            finally
            {
                // Unloading discards the domain together with the settings changes made inside it.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the new domain. The first display string is read before the settings change
        /// and the second after, so the two show the default and changed prefixes.
        /// </summary>
        private static void ReadVersionStrings()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData("BuildDate", VersionUtil.BuildDate);
            domain.SetData("Internal", VersionUtil.ProductVersionStringForDisplay);
            Config.ApplicationSettings.ChairsideMode = true;
            Config.ApplicationSettings.ShowFullVersionNumber = true;
            Config.ApplicationSettings.VendorProductName = "DentalDB";
            Config.ApplicationSettings.VendorProductVersion = "7";
            Config.ApplicationSettings.ShowVendorProductVersionInWindowTitle = true;
            domain.SetData("Chairside", VersionUtil.ProductVersionStringForDisplay);
            domain.SetData("EngineBuildShort", VersionUtil.EngineBuildShort);
            domain.SetData("EngineBuildString", VersionUtil.EngineBuildString);
            domain.SetData("ProductName", VersionUtil.ProductName);
        }
    }
}
