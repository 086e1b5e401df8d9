// Replacement for welnodor's prerequisites library (not to be had): the check of what the program
// needs on the machine before it starts. It installs nothing; it stops the start when the .NET
// Framework is older than 4.8.
using System;
using Microsoft.Win32;

namespace welnodor.Prerequisites
{
    public static class PrerequisitesChecker
    {
        /// <summary>Release number of the .NET Framework 4.8.</summary>
        private const int NetFramework48Release = 528040;

        public static void CheckAndInstallPrerequisites()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                object release = key == null ? null : key.GetValue("Release");
                if (!(release is int) || (int)release < NetFramework48Release)
                {
                    throw new PlatformNotSupportedException("The .NET Framework 4.8 or later is required. Please install it and start the program again.");
                }
            }
        }
    }
}
