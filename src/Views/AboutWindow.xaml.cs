/*
 * Builds the content of the About dialog once, in the constructor. It shows the product name and
 * version, an optional UDI, the dongle serial, third-party notices, a licensing region line and
 * diagnostic tooltip text. Most values come from the application settings and from the dongle
 * returned by ToothSelectionControl.GetDongle. The close button raises RequestClosing from the
 * IDentalToolWindowConfirmOrRequestClosing contract. The static GetUDI can be called without a
 * window instance.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalConfig.Config;
using DentalConfig.Utils;
using DentalDB;
using DentalDB.DentalObjects;
using WPFToothSelectionControlv2;


namespace DentalDB.Views
{
    /// <summary>
    /// Interaktionslogik für AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        /// <summary>
        /// {0} receives the scanner name and {1} the company; one sentence ends right after the
        /// company name, so GenerateDisclaimerScanner cleans up doubled periods.
        /// </summary>
        private const string disclaimerThirdPartTemplate =
            "{0} is a registered trademark of {1}.\r\n" +
            "{1} is not affiliated with welnodor GmbH or its " +
            "products or services.\r\n" +
            "The term {0} is referred to because this software " +
            "provides the functionality to import data from the " +
            "{0} scanner and does not use trademark rights of {1}.";

        private static string GenerateDisclaimerScanner(
            string scannerName, string company)
        {
            Debug.Assert(scannerName != null);
            Debug.Assert(company != null);

            string result = string.Format(
                disclaimerThirdPartTemplate, scannerName, company);

            // When the company name already ends with a period, the template's sentence end adds a
            // second one, so "Example Corp." followed by "." gives "Example Corp.." and then
            // becomes "Example Corp.". Pairs are collapsed anywhere in the text, not only after
            // the company.
            result = System.Text.RegularExpressions.Regex.Replace(result, @"\.\.", ".");
            return result;
        }


        public AboutWindow()
        {
            InitializeComponent();
            this.DataContext = this;

            // Collects the notice text; each enabled scanner import appends two line breaks and
            // its disclaimer after the first notice.
            StringBuilder sb = new StringBuilder();
            Dongle dongle = ToothSelectionControl.GetDongle();
            tbProductName.Content = String.Format("{0} {1} {2}", Config.ApplicationSettings.VendorProductName, Config.ApplicationSettings.VendorProductVersion, Config.ApplicationSettings.VendorProductVersionAboutBoxExtended);
            string udi = GetUDI(true);
            if (!string.IsNullOrEmpty(udi))
            {
                this.udiLabel.Content = udi;
                this.udiLabel.Visibility = Visibility.Visible;
            }
            tbVersion.Content = VersionUtil.EngineBuildString;

            // Content carries a display prefix, so the raw serial is also kept in Tag for
            // CopySerialToClipBoard.
            tbSerial.Content = "Serial Number: " + dongle.ExtendedSerialHex;
            tbSerial.Tag = dongle.ExtendedSerialHex;
            sb.AppendLine("This product includes software developed by the OpenSSL Project for use in the OpenSSL Toolkit (http://www.openssl.org/)");




            if (Config.ApplicationSettings.ScanImport01Enabled)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(GenerateDisclaimerScanner("iTero", "Align Technology, Inc."));
                // Each added disclaimer grows the text box by 100 to make room; with all four
                // imports enabled it grows by 400.
                tbAboutInfo.Height += 100;
            }

            // This disclaimer and the next two also appear when only automatic import is enabled
            // for that scanner.
            if (Config.ApplicationSettings.ScanImport02Enabled || Config.ApplicationSettings.ScanImport02AutoImportEnabled)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(GenerateDisclaimerScanner("3M True Definition", "3M"));
                tbAboutInfo.Height += 100;
            }


            if (Config.ApplicationSettings.ScanImport03Enabled || Config.ApplicationSettings.ScanImport03AutoImportEnabled)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(GenerateDisclaimerScanner("TRIOS", "3SHAPE A/S"));
                tbAboutInfo.Height += 100;
            }

            if (Config.ApplicationSettings.ScanImport04Enabled || Config.ApplicationSettings.ScanImport04AutoImportEnabled)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine(GenerateDisclaimerScanner("Planmeca PlanScan", "Planmeca Oy"));
                tbAboutInfo.Height += 100;
            }





            tbAboutInfo.Text = sb.ToString();

            // presume custom definitions used in other contexts should have higher precedence than dongle usages
            string licensedTo = CustomerDefinitions.AboutWindow_LicensedToLabelText;
            // The dongle user id is mapped to a region text only when there is no custom label.
            // Ids 12 and 48 share one text, and any id not listed leaves the label hidden.
            if (string.IsNullOrEmpty(licensedTo))
            {
                if (dongle.UserId == 12 || dongle.UserId == 48)
                {
                    // North America
                    licensedTo = "This product is licensed for usage in North America";
                }
                else if (dongle.UserId == 25)
                {
                    licensedTo = "This product is licensed for usage in China";
                }
                else if (dongle.UserId == 26)
                {
                    licensedTo = "This product is licensed for usage in India";
                }
                else if (dongle.UserId == 27)
                {
                    licensedTo = "This product is licensed for usage in Asia";
                }
                else if (dongle.UserId == 28)
                {
                    licensedTo = "This product is licensed for usage in South America";
                }
                else if (dongle.UserId == 29)
                {
                    licensedTo = "This product is licensed for usage in South Africa";
                }
            }

            if (!string.IsNullOrEmpty(licensedTo))
            {
                this.labelLicensedTo.Content = licensedTo;
                this.labelLicensedTo.Visibility = Visibility.Visible;
            }


            // Ids 24 through 29 get a basic or advanced suffix on the product name, chosen by
            // whether the dongle's advanced module is active; id 24 is included here though it has
            // no region text above.
            if (24 <= dongle.UserId && dongle.UserId <= 29)
            {

                tbProductName.Content +=
                    " - " +
                    ConfigBase.Translation[
                    dongle.IsAdvancedModuleActive ? "BasicVsAdvancedVersion.AdvancedAboutBox" : "BasicVsAdvancedVersion.BasicAboutBox"];
            }
            
            // Diagnostic hints for the version label: flags for demo and scan dongles, plus user
            // id, original user id and color only when the command line contains the switch
            // checked below, compared case-insensitively.
            string tooltip = "";
            if (dongle.IsDemoDongle)
            {
                tooltip += "DEMO-";
            }
            if (dongle.IsPurpleDongle)
            {
                tooltip += "SCANDONGLE-";
            }
            if (Environment.CommandLine.ToLowerInvariant().Contains("/exodongle++"))
            {
                tooltip += string.Format("u:{0};", dongle.UserId);
                if (dongle.UserIdOriginal != null)
                {
                    tooltip += string.Format("uo:{0}; ", dongle.UserIdOriginal);
                }
                tooltip += string.Format("c:{0};", dongle.DongleColor);
            }
            tbVersion.ToolTip = tooltip;

            // The manufacturer icon is registered before the lookup below, which reads it by the
            // same key in clinician mode.
            if (Config.ApplicationSettings.IsClincianMode)
                ConfigBase.Icon.AddIconResource("ManufacturerIcon", true);

            this.ProgrammIcon.Source = ConfigBase.Icon[Config.ApplicationSettings.IsClincianMode ? "ManufacturerIcon" : "ApplicationIcon"];
            VisualTreeConfigurator.Walk(this);

            
		}

        #region IDentalToolWindowConfirmOrRequestClosing Members

        public bool ConfirmClosing()
        {
            return true;
        }

        #endregion

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            // ConfirmClosing always returns true here, so the request is raised whenever a handler
            // is attached.
            if (RequestClosing != null && ConfirmClosing())
            {
                RequestClosing(this);
            }
        }

        #region IDentalToolWindowConfirmOrRequestClosing Members

        public event RequestClosingEvent RequestClosing;

        #endregion

        /// <summary>
        /// Returns an empty string unless chairside or implant planning mode is set; chairside is
        /// checked first and wins if both are. The entry assembly version fills the tail, with
        /// major and minor padded to two digits and build to four, so version 3.4.56 gives
        /// A03B04E0056. withTitleString adds the "UDI: " prefix used by the dialog.
        /// </summary>
        public static string GetUDI(bool withTitleString)
        {
            string partModelNumber = "";
            if (Config.ApplicationSettings.ChairsideMode)
            {
                partModelNumber = "1011(10)";
            }
            else if (Config.ApplicationSettings.ImplantPlanningMode)
            {
                // Special SKU#
                partModelNumber = "1509(10)";
            }

            if (string.IsNullOrEmpty(partModelNumber))
                return "";

            string udi = string.Format("(01)426052136{0}A{1:D2}B{2:D2}E{3:D4}",
               partModelNumber,
               Assembly.GetEntryAssembly().GetName().Version.Major,
               Assembly.GetEntryAssembly().GetName().Version.Minor,
               Assembly.GetEntryAssembly().GetName().Version.Build);

            if (withTitleString) { udi = "UDI: " + udi; }

            return udi;
        }

        #region COPY SERIAL TO CLIPBOARD
        private void bCopySerial_Click(object sender, RoutedEventArgs e)
        {
            CopySerialToClipBoard();
        }

        public void CopySerialToClipBoard()
        {
            string serial = tbSerial.Tag as string;
            // The confirmation appears only when the clipboard write reports success; an empty
            // serial does nothing.
            if (!string.IsNullOrEmpty(serial) && ClipboardHelper.SetClipboardData(serial, true))
                SolverenMessageBox.Show("Serial has been copied to clipboard.");
        }
        #endregion

    }

}
