/*
 * A settings window builds a list of Setting objects from the current application settings and
 * passes it to a config control that shows and applies them. Flags decide which entries appear,
 * such as the data storage path, editable start buttons, network copying, DentalShare mode, the
 * multi-die plugin choice, and scan or project auto-import folders. Start buttons and the network
 * copying button are edited on clones through their own WPF editors. Both applying and cancelling
 * end in RequestClosing when it has a subscriber, because ConfirmClosing agrees every time.
 * GetSystemInformationString produces the report text the control shows when that button is
 * enabled.
 */
using System;
using System.Collections.Generic;
using DentalDB.Models;
using System.Linq;
using Microsoft.VisualBasic;
using MultiDiePlugin.Common;
using ApplicationSettingsDB;
using DentalConfig;
using DentalConfigControl;
using System.Windows;
using System.Windows.Controls;
using DentalDB.Views.Settings;

namespace DentalDB.Views
{
	public partial class SettingsWindow : IDentalToolWindowConfirmOrRequestClosing
	{
        #region "Events"
        /// <summary>
        /// Raised after the config control applies or cancels, and only when a subscriber is
        /// attached.
        /// </summary>
        public event RequestClosingEvent RequestClosing;
        #endregion
        #region "Methods"
        #region "specific GetSystemInformation"
		/// <summary>
		/// Copies the caller's arguments into a new dictionary so the caller's dictionary is left
		/// unchanged, then sets GeneratedSystemInformation to 1, overriding any value the caller
		/// gave for that key. The result is the engine build line, then three line breaks (two
		/// blank lines), then the generated report.
		/// </summary>
		public static string GetSystemInformationString(Dictionary<string, object> callerArguments = null)
		{
			Dictionary<string, object> arguments = new Dictionary<string, object>();
			if (callerArguments != null)
			{
				foreach (string key in callerArguments.Keys)
				{
					arguments[key] = callerArguments[key];
				}
			}
			arguments["GeneratedSystemInformation"] = 1;
			string err = "EngineBuild " + Config.ApplicationSettings.EngineBuild + Environment.NewLine + Environment.NewLine;
			err += Environment.NewLine;
			err += ErrorReporting.GenerateReportErrorInfoString("Show SystemInformation in Settings Window (No Error)", arguments);
			return err;

		}
        #endregion

        public SettingsWindow()
		{
			InitializeComponent();
			// Assigned before any Setting is created in this constructor.
			Setting.ApplicationSettingsDefault = Config.ApplicationSettings;

			List<Setting> settings = new List<Setting>();
            settings.Add(DentalConfigControl.Setting.GenerateLanguageSettings());

			settings.Add(DentalConfigControl.Setting.GenerateDentalNotationSettings());

			settings.Add(Setting.FromBoolean("ClientIdDetectGapInSequence", null));

		    // Last() returns the gap-detection setting that was just added, so its tooltip can be
		    // attached.
		    var gapDetectionSetting = settings.Last();
            gapDetectionSetting.ToolTipContent = ConfigBase.Translation["ClientIdDetectGapInSequence.ToolTip"];
            
            if (Config.ApplicationSettings.AllowUserToSelectDataStoragePath)
			{
                Setting dataStoragePathSetting = CreateAndConfigureDataStoragePathSetting();
                // A null result adds nothing, and the list goes on without a storage path entry.
                if (dataStoragePathSetting != null)
                {
                    settings.Add(dataStoragePathSetting);
                }

			}
            if (Config.ApplicationSettings.StartButtonList != null)
            {
                // The editor edits a copy, so that Cancel leaves the buttons in use as they were.
                var startButtonList = Config.ApplicationSettings.StartButtonList.Clone();
                List<StartButton> editableStartButtons = new List<StartButton>();
                foreach (LauncherButton startButton in startButtonList.LauncherButtons)
                {
                    // Only buttons that have an ExecPath marked UserConfigurable are offered. Each
                    // of them must really be a StartButton, or the cast throws
                    // InvalidCastException.
                    if (startButton.ExecPath != null && startButton.ExecPath.UserConfigurable)
                    {
                        editableStartButtons.Add((StartButton)startButton);
                    }
                }

                // When no button is editable, the start button setting is left out entirely.
                if (editableStartButtons.Count > 0)
                {
                    var startButtonListSetting = new Setting("StartButtonList", null);
                    // Both values refer to the same clone, and the editor's list was taken from
                    // that clone's buttons, so the editor changes the clone and not the buttons in
                    // use.
                    startButtonListSetting.CurrentValue = startButtonList;
                    startButtonListSetting.SelectedValue = startButtonList;

                    var startButtonEditor = new StartButtonEditor();
                    startButtonEditor.EditableButtonList = editableStartButtons;
                    startButtonEditor.StartButtonSetting = startButtonListSetting;
                    startButtonListSetting.WpfControl = startButtonEditor;

                    settings.Add(startButtonListSetting);
                }
            }
			// A position above -1 means the start button list contains an Upload action, which is
			// the condition for offering network copying.
			if (Config.ApplicationSettings.StartButtonList != null && Config.ApplicationSettings.StartButtonList.GetActionButtonPosition(DentalDBAction.Upload) > -1)
			{
                var networkCopyingSetting = CreateAndConfigureNetworkCopyingSetting();
                if (networkCopyingSetting != null)
                {
                    settings.Add(networkCopyingSetting);
                }
			}

            if (Config.ApplicationSettings.DentalShareUploadButton.IsConfigFilePresent())
            {
                // Each enum value is shown under the translation of "DentalShareMode." followed by
                // its name, and the value itself is stored as the choice.
                Setting dentalShareModeSetting = DentalConfigControl.Setting.FromKeyValueList(
          "DentalShareMode",
         (from e in Enum.GetValues(typeof(DentalShareModeEnum)).Cast<DentalShareModeEnum>()
          select new KeyValuePair<string, object>(ConfigBase.Translation["DentalShareMode." + e], e)).ToList(), null);

                settings.Add(dentalShareModeSetting);
            }
			// The check uses the mode in effect when the window opens, not a mode newly chosen in
			// this window.
			if (Config.ApplicationSettings.DentalShareMode == DentalShareModeEnum.RemoteViaHTTPS)
			{
				Setting dentalShareWarnOnUploadIfDownloadIsDisabled = DentalConfigControl.Setting.FromBoolean("DentalShareWarnOnUploadIfDownloadIsDisabled", null);
				settings.Add(dentalShareWarnOnUploadIfDownloadIsDisabled);
			}
			if (Config.ApplicationSettings.MultiDieEnabled)
			{
				var multiDiePluginSettings=CreateAndConfigureMultiDieSetting();
                if(multiDiePluginSettings!=null){settings.Add(multiDiePluginSettings);}
				
			}

		    var forceShowFullIndicationListSetting = DentalConfigControl.Setting.FromBoolean(
		        "ForceShowFullIndicationList", null);
            settings.Add(forceShowFullIndicationListSetting);

		    if (Config.ApplicationSettings.SettingsShowSystemInformationButton)
			{

				// A failure while building the system information is passed to ErrorReporting, so
				// the window still opens without that text.
				try
				{
					this.configCtrl.SystemInformationStringToShow = SettingsWindow.GetSystemInformationString();
				}
				catch (Exception ex)
				{
					ErrorReporting.HandleException(ex);
				}
			}

            // The three scan import settings share one expander name, so they appear together,
            // with headers separating the manual and automatic parts.
            if (Config.ApplicationSettings.ScanImport01AllowUserToConfigureImportViaSettingsWindow)
            {
                var s = Setting.FromBoolean("ScanImport01Enabled", null);
                s.ExpanderName = "ScanImport01Configuration";
                s.SpecialSettingHeader = "ScanImport01.Configuration.Manual";
                settings.Add(s);

                s = Setting.FromBoolean("ScanImport01AutoImportEnabled", null);
                s.ExpanderName = "ScanImport01Configuration";
                s.SpecialSettingHeader = "ScanImport01.Configuration.Automatic";
                settings.Add(s);

                s = Setting.FromIOPathDirectory("ScanImport01WatchDir", Config.ApplicationSettings.ScanImport01UseModernFolderSelectionDialog);
                s.ExpanderName = "ScanImport01Configuration";
                settings.Add(s);
            }
            if (Config.ApplicationSettings.DentalProjectAllowUserToConfigureImportViaSettingsWindow)
            {
                var s = Setting.FromBoolean("DentalProjectAutoImportEnabled", null);
                s.ExpanderName = "DentalProjectAutoImportConfiguration";
                s.SpecialSettingHeader = "DentalProjectImport.Configuration.Automatic";
                settings.Add(s);

                s = Setting.FromIOPathDirectory("DentalProjectAutoImportWatchDir", Config.ApplicationSettings.DentalProjectAutoImportWatchDir, null, true);
                s.ExpanderName = "DentalProjectAutoImportConfiguration";
                settings.Add(s);  
            }

		    // SetUp runs only after the list is complete, and the apply and cancel handlers are
		    // attached right after it.
		    configCtrl.SetUp(settings);
			configCtrl.SettingsApplied += configCtrl_SettingsApplied;
			configCtrl.SettingsEditCanceled += configCtrl_SettingsEditCanceled;
			// These file suffixes are given to the application registerer shown in the config
			// control.
			List<string> fileNameSuffixList = new List<string>(new string[] { ".dentalProject", ".dentalCAD", ".stl", ".off" });
			configCtrl.ConfigureAndShowApplicationRegisterer(fileNameSuffixList);
			VisualTreeConfigurator.Walk(this);
            var configCtrlInvoker = new System.Windows.Forms.MethodInvoker(configCtrl.UpdateLayout);
		}

	    /// <summary>
	    /// Builds a directory-typed setting whose current and selected values are a clone of the
	    /// network copying button, edited through NetworkCopyingSettingsEditor.
	    /// </summary>
	    private static Setting CreateAndConfigureNetworkCopyingSetting()
	    {
	        var networkCopyingSetting = DentalConfigControl.Setting.FromIOPathDirectory("NetworkCopyingButton");
	        var networkCopyingSettingEditor = new NetworkCopyingSettingsEditor();
	        // The editor edits a copy, so that Cancel leaves the button in use as it was; it shows
	        // the copy's upload path without marking the setting as changed.
	        var networkCopyingButton = Config.ApplicationSettings.NetworkCopyingButton.Clone();
	        networkCopyingSetting.CurrentValue = networkCopyingButton;
	        networkCopyingSetting.SelectedValue = networkCopyingButton;
	        networkCopyingSettingEditor.NetworkCopyingSetting = networkCopyingSetting;
	        networkCopyingSetting.WpfControl = networkCopyingSettingEditor;
	        return networkCopyingSetting;
	    }
        
	    private static Setting CreateAndConfigureDataStoragePathSetting()
	    {

	        // The default offered is the storage path that applies without a user settings file.
	        return DentalConfigControl.Setting.FromIOPathDirectory("DataStoragePath", Config.ApplicationSettings.DataStoragePathDefaultWithoutUserSettingFile, null, false);
	    }
        /// <summary>
        /// Each plugin entry maps a DLL path to a caption; the option shows the caption and stores
        /// the file name. The selection is the first file whose name without extension equals
        /// MultiDiePluginName. For example, a name of Foo and a path ending in Foo.dll select
        /// Foo.dll. With no plugins, null is returned and no setting is added; with no match, the
        /// selection stays null.
        /// </summary>
        private static Setting CreateAndConfigureMultiDieSetting()
        {
            var availableMultiDiePlugins = MultiDiePluginServices.GetAvailableMultiDiePlugins(Config.ApplicationSettings.AppDir, true, false);
            if (availableMultiDiePlugins.Count == 0)
            {
                return null;
            }
            var availableMultiDiePluginsKVList = new List<KeyValuePair<string, object>>();
            var multiDiePluginSelected = (string)null;
            foreach (var dll in availableMultiDiePlugins)
            {
                var fileName = System.IO.Path.GetFileName(dll.Key);
                var caption = dll.Value;
                availableMultiDiePluginsKVList.Add(new KeyValuePair<string, object>(caption, fileName));
                if (System.IO.Path.GetFileNameWithoutExtension(fileName) == Config.ApplicationSettings.MultiDiePluginName && multiDiePluginSelected == null)
                {
                    multiDiePluginSelected = fileName;
                }
            }
            var multiDiePluginSetting = DentalConfigControl.Setting.FromKeyValueList(
            "MultiDiePluginName", availableMultiDiePluginsKVList, multiDiePluginSelected, null);
            multiDiePluginSetting.CurrentValue = multiDiePluginSelected;
            multiDiePluginSetting.SelectedValue = multiDiePluginSelected;
            return multiDiePluginSetting;
    }

        public bool ConfirmClosing()
        {
            // Closing is never refused, so every apply or cancel leads to a close request when a
            // subscriber exists.
            return true;
        }

        private void configCtrl_SettingsEditCanceled(ConfigControl ctrl)
        {
            if (this.RequestClosing != null && this.ConfirmClosing())
                this.RequestClosing(this);
        }

        private void configCtrl_SettingsApplied(ConfigControl configCtrl)
        {
            // The config control applies the values itself; here, applying only triggers the same
            // close request as cancelling.
            this.configCtrl_SettingsEditCanceled(null);
        }
		#endregion
	}

}
