/*
 * Builds the version and product strings shown to the user from the entry assembly's version,
 * application settings and the dongle state. The build field of the version drives both the build
 * number shown and BuildDate. ProductVersionStringForDisplayPrefixOnly supplies a mode prefix that
 * the other display strings reuse, and ShowFullVersionNumber decides in each of them whether
 * Major.Minor is shown. Every property recomputes on each read, so changed settings show up the
 * next time a string is requested.
 */
using System;
using System.Linq;
using System.Reflection;
using DentalConfig;
using WPFToothSelectionControlv2;

namespace DentalDB
{
    /// <summary>
    /// Utility methods for querying / converting the version number
    /// </summary>
    public class VersionUtil
    {
        /// <summary>
        /// Build date in yyyy-mm-dd format
        /// </summary>
        public static string BuildDate
        {
            get
            {
                // The build number is read as a number of days since 1 January 2000, for example
                // build 9000 gives 2024-08-22.
                DateTime dtJan1 = new DateTime(2000, 1, 1);
                DateTime dtDate = dtJan1.AddDays(Assembly.GetEntryAssembly().GetName().Version.Build);

                // build with date month day
                string strYear = dtDate.Year.ToString() + "-";

                string strMonth = strYear;
                // Month and day are zero-padded by hand to two digits: month 3 becomes "03-",
                // while month 11 is appended as "11-".
                if (dtDate.Month.ToString().Length < 2)
                {
                    strMonth += "0";
                }
                strMonth += dtDate.Month.ToString() + "-";

                string strDay = strMonth;
                if (dtDate.Day.ToString().Length < 2) { strDay += "0"; }
                strDay += dtDate.Day;

                return strDay;
            }
        }

        public static string ProductName
        {
            get
            {
                string productVersionPrefix = "";
                
                // With ShowFullVersionNumber the prefix carries "Version Major.Minor" plus a
                // space; otherwise only the mode prefix is used, and a space follows it only when
                // it is non-empty, so no stray space comes before "Engine build".
                if (Config.ApplicationSettings.ShowFullVersionNumber)
                {
                    productVersionPrefix = ProductVersionStringForDisplay + " ";
                }
                else
                {
                    productVersionPrefix = ProductVersionStringForDisplayPrefixOnly;
                    if (!string.IsNullOrEmpty(productVersionPrefix))
                    {
                        productVersionPrefix += " ";
                    }
                }

                // Get Vendor Product name
                string vendorProductNameOrDefault = Config.ApplicationSettings.VendorProductName;
                // Get other vendor product version if defined
                if (Config.ApplicationSettings.ShowVendorProductVersionInWindowTitle &&
                    !string.IsNullOrEmpty(Config.ApplicationSettings.VendorProductVersion))
                {
                    // concat
                    vendorProductNameOrDefault = vendorProductNameOrDefault + " " + Config.ApplicationSettings.VendorProductVersion; ;
                }

                // Example with vendor name "Name", vendor version "5" enabled, no mode prefix,
                // full version 2.1, build 1234, 32-bit: "Name 5 [Version 2.1 Engine build 1234]".
                string vendorProductNameSuffix = "";
                if (Config.ApplicationSettings.ShowVendorProductVersionInWindowTitle &&
                    !string.IsNullOrEmpty(Config.ApplicationSettings.VendorProductVersion))
                {
                    vendorProductNameSuffix = vendorProductNameSuffix + " " + Config.ApplicationSettings.VendorProductVersion; ;
                }
                // build new product description
                return Config.ApplicationSettings.VendorProductName + 
                            vendorProductNameSuffix + 
                            " [" + productVersionPrefix + "Engine build " +
                                Assembly.GetEntryAssembly().GetName().Version.Build +
                                "]" +
                                (Config.Is64Bit ? " [<64-Bit>] " : "");
            }
        }

        public static string EngineBuildShort
        {
            get
            {
                string engineBuildShort = "";


                // Build-type letter: "i" when built outside the build system; for internal or
                // prototype builds that have a version tag, "r", "t" or "p" by branch; otherwise
                // no letter. A null IsPrototypeRelease counts as false.
                if (ApplicationSettingsDB.IsBuildWithoutBuildSystem)
                {
                    engineBuildShort = "i";
                }
                else if (Config.ApplicationSettings.IsInternalOrPrototypeVersion
                    || Config.ApplicationSettings.IsPrototypeRelease == true)
                {
                    if (!string.IsNullOrEmpty(Config.ApplicationSettings.InternalOrPrototypeVersionTagDefault))
                    {
                        // Special build from build system
                        
                        if (ApplicationSettingsDB.IsBuildFromReleaseBranch)
                        {
                            engineBuildShort = "r";
                        }
                        else if (ApplicationSettingsDB.IsBuildFromTestBranch)
                        {
                            engineBuildShort = "t";
                        }
                        else
                        {
                            engineBuildShort = "p";
                        }
                    }
                }

                // Numeric part, such as "1234/64" for build 1234 in a 64-bit process.
                string productVersionPrefix = Assembly.GetEntryAssembly().GetName().Version.Build +
                (Config.Is64Bit ? "/64" : "");

                // Emptiness is checked before the mode label is prepended, so a "/" is added only
                // when a build-type letter exists: chairside gives "CS" or "CS/i". Chairside is
                // tested before implant planning here, the reverse of the order in
                // ProductVersionStringForDisplayPrefixOnly.
                bool hasNoBuildTypeLable = string.IsNullOrEmpty(engineBuildShort);
                if (Config.ApplicationSettings.ChairsideMode)
                {
                    engineBuildShort = "CS" + (hasNoBuildTypeLable ? "" : "/" + engineBuildShort);

                }
                else if (Config.ApplicationSettings.ImplantPlanningMode)
                {
                    engineBuildShort = "Impl" + (hasNoBuildTypeLable ? "" : "/" + engineBuildShort);

                }

                // When the full version is shown, a prefix such as "v2.1-" goes in front of the
                // number.
                if (Config.ApplicationSettings.ShowFullVersionNumber)
                {
                    productVersionPrefix = ProductVersionStringForDisplayShort + "-" + productVersionPrefix;
                }

                // isBasic stays null unless a dongle is present and is of the basic/advanced type;
                // "/B" then marks an inactive advanced module and "/F" an active one.
                var dongle = ToothSelectionControl.GetDongle();
                bool? isBasic = null;
                if (dongle != null && dongle.IsBasicAdvancedDongleType)
                {
                    isBasic = !dongle.IsAdvancedModuleActive;
                }
                if (isBasic != null)
                    engineBuildShort += "/" + (((bool) isBasic) ? "B" : "F");
                // Number and label are joined with no separator. Example: build 1234, 64-bit, full
                // version 2.1, chairside, no build-type letter, basic dongle gives
                // "v2.1-1234/64CS/B".
                return productVersionPrefix + engineBuildShort; ;
            }
        }

        public static string EngineBuildString
        {
            get
            {
                Dongle dongle = ToothSelectionControl.GetDongle();


                String buildType = "";
                // Unlike EngineBuildShort, the tag text itself is shown in parentheses instead of
                // a one-letter code, and the branch and build-system flags play no part.
                if (Config.ApplicationSettings.IsInternalOrPrototypeVersion
                    || Config.ApplicationSettings.IsPrototypeRelease == true)
                {
                    if (!string.IsNullOrEmpty(Config.ApplicationSettings.InternalOrPrototypeVersionTagDefault))
                    {
                        // Special build from build system
                        buildType = " (" + Config.ApplicationSettings.InternalOrPrototypeVersionTagDefault + ")";
                    }
                    
                }
                // The date comes from BuildDate, so both read the same build field; buildType
                // always gets a space in front, which leaves a trailing space when it is empty.
                string engineBuildString = "Engine build " + Assembly.GetEntryAssembly().GetName().Version.Build +
                " (" + BuildDate + ")" + (Config.Is64Bit ? " [<64-Bit>] " : "")
                + " " + buildType;

                // Version prefix should be soley based on hard coded input!

                {

                    // The marketing name is put in front first and the version prefix in front of
                    // that afterwards, so the final order is version prefix, marketing name,
                    // engine build.
                    string marketingName = Config.ApplicationSettings.HardCodedMarketingName;
                    if (!string.IsNullOrWhiteSpace(marketingName))
                    {
                        engineBuildString = marketingName + " " + engineBuildString;
                    }

                }

                if (Config.ApplicationSettings.ShowFullVersionNumber)
                {
                    engineBuildString = ProductVersionStringForDisplay + " " + engineBuildString;
                }
                else
                {
                    // Here the separating space is added even when the mode prefix is empty, so
                    // the result then begins with a space.
                    engineBuildString = ProductVersionStringForDisplayPrefixOnly + " " + engineBuildString;
                }

                return engineBuildString;
            }
        }


        /// <summary>
        /// Example:
        /// # DentalDB-
        /// </summary>
        public static string ProductVersionStringForDisplayPrefixOnly
        {
            get
            {
                string productVersionPrefix = "";
                // At most one prefix applies: implant planning wins over chairside, and
                // "Internal-" applies only when neither mode is on and BuildInfo.BuildNumberDay is
                // 0; otherwise the prefix is empty.
                if (Config.ApplicationSettings.ImplantPlanningMode)
                {
                    productVersionPrefix = "ImplantPlanning-";
                }
                else if (Config.ApplicationSettings.ChairsideMode)
                {
                    productVersionPrefix = "DentalDB-";
                }
                else if (BuildInfo.BuildNumberDay == 0)
                {
                    productVersionPrefix = "Internal-";
                }
                return productVersionPrefix;
            }
        }

        /// <summary>
        /// Examples: 
        /// # Version 2.1, 
        /// # DentalDB-Version 2.1
        /// </summary>
        public static string ProductVersionStringForDisplay
        {
            get
            {
                string productVersionPrefix = ProductVersionStringForDisplayPrefixOnly;

                // In implant planning mode with version 3.0 this yields "ImplantPlanning-Version
                // 3.0"; the prefix's own hyphen is the only separator.
                return productVersionPrefix + "Version " +
                    Assembly.GetEntryAssembly().GetName().Version.Major
                    + "." + Assembly.GetEntryAssembly().GetName().Version.Minor;
                
            }
        }

        /// <summary>
        /// Example: 
        /// # v2.1
        /// </summary>
        public static string ProductVersionStringForDisplayShort
        {
            get
            {
                // Only Major and Minor appear here; EngineBuildShort adds the build number
                // separately.
                return "v" +
                    Assembly.GetEntryAssembly().GetName().Version.Major
                    + "." + Assembly.GetEntryAssembly().GetName().Version.Minor;
            }
        }


    }
}
