/*
 * Sets up the program's shared static configuration at startup and turns configured icons into
 * brushes. Initialize loads settings in layers (default file, machine file, then the user file),
 * derives mode flags from them, and then loads colors, the language, icons, culture data and
 * DentalShare settings into the ConfigBase and Config objects. InitializeWorkParams then chooses
 * the material configuration database: a user-given URI first, the configured file otherwise. The
 * result goes into WorkParamsInfo.Default. BackgroundImage and ToohControlBackgroundImage read
 * icons and colors that Initialize loads, so they are meant to run after it. Most load failures
 * are shown in a message box, and startup continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalConfig;
using DentalDB.DentalObjects.Utils;
using DentalDB.ToothWorkSelection.Views;
using DentalDB.Views.TreatmentPreview;
using WPFToothSelectionControlv2;
using System.Diagnostics;
using DentalConfig.Utils;
using DentalDB.DentalObjects;
using DentalDB.DataAccess.Model;

namespace DentalDB
{
    /// <summary>
    /// Common class for DentalDB application global functions.
    /// </summary>
    public class DentalDBInterface
    {
        /// <summary>
        /// Auto set background brush from configuration.
        /// </summary>
        public static Brush BackgroundImage()
        {
            // A configured "Background" image always wins. The "as BitmapImage" cast treats an
            // icon of any other bitmap type as missing.
            BitmapImage xMainBackground = ConfigBase.Icon["Background"] as BitmapImage;
            // The solid color brush is built up front because it is the last fallback when there
            // is no image and no style provides a background brush.
            Brush xBackground = new SolidColorBrush(ConfigBase.ColorParams.GetColorWPF("DentalDBMainBackground"));
            if (xMainBackground == null)
            {
                // With this option on, the DentalDBMain style is tried first and the generic
                // Window style second; the first non-null brush is returned.
                if (Config.ApplicationSettings.UseWindowBackgroundFromStyleFirst)
                {
                    Brush backgroundFallback = null;
                    if ((backgroundFallback = TryGetBackgroundFromStyle(typeof(DentalDBMain))) != null)
                        return backgroundFallback;
                    if ((backgroundFallback = TryGetBackgroundFromStyle(typeof(Window))) != null)
                        return backgroundFallback;
                }

                return xBackground;
            }
            return new ImageBrush(xMainBackground);
        }

        /// <summary>
        /// Tries to read the background brush from the style of the given type.
        /// </summary>
        /// <param name="type"></param>
        private static Brush TryGetBackgroundFromStyle(Type type)
        {
            // TryFindResource with a Type key finds an implicit style for that type; when there is
            // none, the method returns null.
            var style = Application.Current.TryFindResource(type) as Style;
            if (style != null)
            {
                try
                {
                    // Only the style's own Setters collection is searched, not styles it is
                    // BasedOn. If there are several Background setters, the last one is used. If
                    // there is none, setter is null and the next line throws; the empty catch
                    // turns that into a null result.
                    var setter = style.Setters.LastOrDefault(b => b is Setter && ("Background".Equals((b as Setter).Property.Name))) as Setter;
                    object val = setter.Value;
                    // A Background value that is not a Brush instance also gives null, so the
                    // caller moves on to the next fallback.
                    if (val is Brush)
                        return val as Brush;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Auto set tooth control background
        /// </summary>
        public static Brush ToohControlBackgroundImage()
        {
            BitmapSource backgroundImageImage = ConfigBase.Icon["ToothControlBackground"];
            // With no "ToothControlBackground" icon the brush is transparent, so the control shows
            // whatever lies behind it.
            Brush backgroundImageBrush = new SolidColorBrush(Colors.Transparent);
            if (backgroundImageImage == null)
            {
                return backgroundImageBrush;
            }

            // Uniform stretch keeps the image's aspect ratio inside the control.
            return new ImageBrush(backgroundImageImage) { Stretch = Stretch.Uniform };
        }

        /// <summary>
        /// A single shared list, created once when the type is first used.
        /// </summary>
        public static StatusIndicatorList TreatmentStatusIndicators = new StatusIndicatorList();

        /// <summary>
        /// Initialize the application settings and load colors, translations, icons and culture resources.
        /// </summary>
        public static bool Initialize()
        {
            // License initialization runs first. AdditionalDongleIdCheck is passed as a callback
            // that reads ChairsideMode and ImplantPlanningMode, but those flags are only set
            // further down. What the callback sees therefore depends on when the license code
            // calls it.
            WPFToothSelectionControlv2.DentalLCTSC.Init(LCDefinitions.CompiledID, AdditionalDongleIdCheck);

            // These flags are set before any settings file is loaded.
            Config.ApplicationSettings.AllowFallbackToMaterialIconsFromFolder = false;
            Config.ApplicationSettings.NotifyUserWhenConstructionDataExistsBeforeMaterialConfigurationSwitch = true;
            Config.ApplicationSettings.NotifyUserWhenScenesExistsBeforeMaterialConfigurationSwitch = true;
            Config.ApplicationSettings.NotifyUserWhenMaterialConfigurationAdjustWasRequired = true;
            Config.ApplicationSettings.NotifyUserWhenMaterialConfigurationDiffersFromUsedInProject = true;

            string settingsFile = "";
            try
            {
                // settingsFile holds the file being loaded, so the error message names the
                // file that failed.
                settingsFile = Config.ApplicationSettings.ConfigDir + "\\defaultsettings-db.xml";
                // The default file loads first and settings-db.xml second, on top of it. Both
                // share one try, so a failure in the default file also skips settings-db.xml.
                ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(settingsFile, Config.ApplicationSettings, "DentalDB");
                settingsFile = Config.ApplicationSettings.ConfigDir + "\\settings-db.xml";
                ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(settingsFile, Config.ApplicationSettings, "DentalDB");
            }
            catch (Exception e)
            {
                SolverenMessageBox.Show(string.Format("Error Loading File: \"{0}\"\n\n{1}", settingsFile, e.ToString()), "Error during initialization");
            }

            // Records DataStoragePath as it stands after the two application files but before the
            // user file, keeping the default separate from any user override.
            Config.ApplicationSettings.DataStoragePathDefaultWithoutUserSettingFile = Config.ApplicationSettings.DataStoragePath;
            

            try
            {
                // The user settings file loads last, so its values are applied after the
                // application-level files.
                ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(Config.ApplicationSettings.UserSettingsFileFullName, Config.ApplicationSettings, "DentalDB");
            }
            catch
            {
                try
                {
                    // When not debugging, an unreadable user settings file is deleted so the next
                    // start does not fail on it again; the user is told whether it was.
                    bool deleted = false;
                    if (!Debugger.IsAttached)
                    {
                        try
                        {
                            if (System.IO.File.Exists(Config.ApplicationSettings.UserSettingsFileFullName))
                                System.IO.File.Delete(Config.ApplicationSettings.UserSettingsFileFullName);
                            // deleted also becomes true when the file was already gone, so the
                            // user then gets the "was deleted" message.
                            deleted = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (deleted)
                        SolverenMessageBox.Show("The file containing user settings configured via settings window is corrupted and was deleted." + Environment.NewLine + "The changes you have made in settings window of DentalDB are lost.", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        SolverenMessageBox.Show("The file containing user settings configured via settings window is corrupted and could not be deleted:" + Environment.NewLine + Config.ApplicationSettings.UserSettingsFileFullName, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch
                {
                }
            }

            // Both mode flags compare CurrentApp with two different DentalApps values, so at most
            // one of them can be true.
            Config.ApplicationSettings.ChairsideMode = ((ApplicationSettingsProviderBase)Config.ApplicationSettings).CurrentApp == DentalApps.TranslucentDentalChairside;
            Config.ApplicationSettings.ImplantPlanningMode = ((ApplicationSettingsProviderBase)Config.ApplicationSettings).CurrentApp == DentalApps.TranslucentImplantPlanning;

            // Copies two settings into static fields of ToothWorkParams so tooth work code can
            // read them without going through Config.
            DentalDB.ToothWorkSelection.Views.ToothWorkParams.TreatMaterialPropertyValueAsNoSelection = Config.ApplicationSettings.TreatMaterialPropertyValueAsNoSelection;
            DentalDB.ToothWorkSelection.Views.ToothWorkParams.MaterialPostfixIgnoreCheckUnsetPropertyValueFor = Config.ApplicationSettings.MaterialPostfixIgnoreCheckUnsetPropertyValueFor;

            // Clinician mode forces these two options off after every settings file has loaded,
            // overriding any value the files set.
            if (Config.ApplicationSettings.IsClincianMode)
            {
                Config.ApplicationSettings.TreatmentListIsClientChecked = false;
                Config.ApplicationSettings.MultiDieEnabled = false;
            }

            string appDir = Config.ApplicationSettings.AppDir;

            // The default colors load first and colors-db.xml second, over them. A missing file is
            // skipped silently, and a broken one is reported without stopping the loop.
            string[] colorFiles = new string[]{
                Config.ApplicationSettings.ConfigDir+ "\\defaultcolors-db.xml",
                Config.ApplicationSettings.ConfigDir+ "\\colors-db.xml"
            };

            foreach (string filename in colorFiles)
            {
                if (System.IO.File.Exists(filename))
                {
                    try
                    {
                        ConfigBase.ColorParams.Load(filename);
                    }
                    catch (Exception exception)
                    {
                        var message = "    Error loading color file: {0}." + Environment.NewLine +
                                  "    Falling back to default settings." + Environment.NewLine +
                                  "    WARNING: Any changes you made to config file will be ignored." + Environment.NewLine +
                                  "    ERROR: {1}";
                        message = string.Format(message, filename, DentalDB.DentalObjects.Utils.Utils.ExpandExceptionMessage(exception));
                        SolverenMessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            // The language loads only after the settings, because it reads LanguageFileFullName
            // and ShowStringsUntranslated from them. Its boolean result is discarded here.
            LoadLanguageFromLanguageFile();

            // Each icon directory is loaded in its own try, so a failure in one still lets the
            // rest load.
            List<string> paths = new List<string>();
            paths.Add(appDir + "\\icons");
            paths.Add(appDir + "\\icons\\material");
            paths.Add(appDir + "\\icons\\worktype");

            foreach (string path in paths)
            {
                try
                {
                    ConfigBase.Icon.Load(path);
                }
                catch (Exception exception)
                {
                    var message = "    Error loading icon directory {0}." + Environment.NewLine +
                                  "    ERROR: {1}";
                    message = string.Format(message, path, DentalDB.DentalObjects.Utils.Utils.ExpandExceptionMessage(exception));
                    SolverenMessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            try
            {
                // A failure to load culture data is shown to the user but does not stop
                // initialization.
                ConfigBase.CultureProvider.Load(appDir + "\\config\\cultureinfo.xml");
            }
            catch (Exception exception)
            {
                var message = "    Error loading culture database file: {0}." + Environment.NewLine + "    ERROR: {1}";
                message = string.Format(message, appDir + "\\config\\cultureinfo.xml", DentalDB.DentalObjects.Utils.Utils.ExpandExceptionMessage(exception));
                SolverenMessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // override dentalshare settings with our own config
            string[] dentalShareSettings = new string[]{
                "defaultsettings-DentalShare.xml",
                "settings-DentalShare.xml"
            };

            foreach (string settingsFileName in dentalShareSettings)
            {
                // The DentalShare files are read from the DentalShare connector's own ConfigDir,
                // not from DentalDB's.
                string dentalShareSettingsFile = System.IO.Path.Combine(((ApplicationSettingsProviderBase)DBDentalShareConnector.Config.ApplicationSettings).ConfigDir, settingsFileName);

                if (File.Exists(dentalShareSettingsFile))
                {
                    try
                    {
                        ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(dentalShareSettingsFile, DBDentalShareConnector.Config.ApplicationSettings, "DentalShareSettings");
                    }

                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(string.Format("Error Loading File: \"{0}\"\n\n{1}", dentalShareSettingsFile, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)), "Error during dentalshare initalization");
                        // After a broken DentalShare settings file, the upload button's ConfigFile
                        // in the DentalDB settings is cleared.
                        DentalDB.Config.ApplicationSettings.DentalShareUploadButton.ConfigFile=null;
                    }
                }
            }
            // These two values are copied after the DentalShare files have loaded, so DentalDB's
            // settings override whatever those files set for them.
            DBDentalShareConnector.Config.ApplicationSettings.DentalShareIgnoreUploadPreselectionState = DentalDB.Config.ApplicationSettings.DentalShareIgnoreUploadPreselectionState;
            DBDentalShareConnector.Config.ApplicationSettings.WaitUntilNewTimeStampIsGenerated = DentalDB.Config.ApplicationSettings.DentalShareWaitUntilNewTimeStampIsGenerated;

            return true;
        }

        /// <summary>
        /// Loads and verifies the material configuration database.
        /// </summary>
        public static bool InitializeWorkParams()
        {
            try
            {
                
                // file is read up front so it can serve as the fallback whenever the user URI
                // cannot be used.
                string file = Config.ApplicationSettings.WorkParamsDBFileToUse;
                string user_params_uri = Config.ApplicationSettings.DefaultWorkParamsUri;
                bool initWorkParamsByFile = true;
                // An empty URI skips straight to the file. A URI that loads and verifies sets
                // WorkParamsInfo.Default and turns off the file path.
                if (!string.IsNullOrEmpty(user_params_uri))
                {
                    try
                    {
                        WorkParamsInfo user_params = DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.FromUriString(user_params_uri);
                        if(user_params != null)
                        {
                            DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.Verify(user_params);
                            WorkParamsInfo.Default = user_params;
                            initWorkParamsByFile = false;
                        }
                        else
                        {
                            // A URI that gives no data is reported. The setting is then removed
                            // from the user settings, so the next start goes straight to the file.
                            SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.UserWorkParamsDataNotFound"]);
                            DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.RemoveWorkParamsSettingFromUserSettings();
                            initWorkParamsByFile = true;
                        }
                    }
                    catch (WorkParamsSignatureMismatchException)
                    {
                        //no message as the user will be already informed
                        initWorkParamsByFile = true;
                    }
                    catch (InvalidWorkParamsDataException ex)
                    {
                        // Invalid user data is reported with the inner exception messages, and the
                        // setting is removed before falling back to the file.
                        initWorkParamsByFile = true;

                        SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("UserWorkParamsIsInvalid", ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)),
                            ConfigBase.Translation["Warning.Title"],
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.RemoveWorkParamsSettingFromUserSettings();
                        initWorkParamsByFile = true;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure with the URI is reported with the URI and the error,
                        // the setting is removed, and the file is used instead.
                        SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("WorkParamsIsEmptyOrDoesNotExist", user_params_uri, ex.Message),
                            ConfigBase.Translation["Warning.Title"],
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.RemoveWorkParamsSettingFromUserSettings();
                        initWorkParamsByFile = true;
                    }
                }
                if(initWorkParamsByFile)
                {
                    // Errors while reading or verifying the file are not caught here. They reach
                    // the outer catch, which reports them and returns false.
                    var workparams = DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.FromFileReadOnly(file);
                    DentalDB.DentalObjects.Utils.WorkParamsInfoHelper.Verify(workparams);
                    WorkParamsInfo.Default = workparams;
                }
            }
            catch (Exception e)
            {
                // The English text is the fallback when no translation exists. Either text must
                // keep a {0} placeholder for the exception details.
                string message = "An error occurred while initializing material configuration database." + Environment.NewLine + "Error details:" + Environment.NewLine + "{0}";
                ConfigBase.Translation.TryTranslate("WorkParamsDBInitError", ref message);
                SolverenMessageBox.Show(string.Format(message, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e)),
                    ConfigBase.Translation["Error.Title"],
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                return false;
            }

            // A provider-specific language file is loaded only when a provider is selected and the
            // database in use is not WorkParamsDB. For example, with provider "X" the method looks
            // for languages\materials-X.xml under the application directory.
            if (!string.IsNullOrEmpty(Config.ApplicationSettings.WorkParamsDBProviderSelected)
                && Config.ApplicationSettings.WorkParamsDBFileToUse != Config.ApplicationSettings.WorkParamsDB)
            {
                //language changes for that given mat db file 
                var languageFile = ConfigBase.ApplicationSettings.AppDir + "\\languages\\materials-"
                            + Config.ApplicationSettings.WorkParamsDBProviderSelected + ".xml";


                try
                {
                    if (System.IO.File.Exists(languageFile))
                    {
                        // Missing or unreadable provider language files are ignored, so
                        // InitializeWorkParams still returns true.
                        ConfigBase.Translation.Load(languageFile, true);
                    }
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        private static bool LoadLanguageFromLanguageFile()
        {
            // With untranslated strings requested, neither the main language file nor
            // multilingual.xml is loaded, and the method reports success.
            if (Config.ApplicationSettings.ShowStringsUntranslated)
            {
                return true;
            }
            bool res = false;
            string file = Config.ApplicationSettings.LanguageFileFullName;
            try
            {
                // res becomes true only when the main language file loads. Each exception type
                // gets its own message, and the method then goes on to multilingual.xml.
                ConfigBase.Translation.Load(file);
                res = true;
            }
            catch (FileNotFoundException ex)
            {
                SolverenMessageBox.Show("Language file does not exist."
                    + Environment.NewLine
                    + string.Format("Language file name {0}", ex.FileName));
            }
            catch (InvalidOperationException ex)
            {
                SolverenMessageBox.Show("Error parsing language file."
                    + Environment.NewLine
                    + "Error: "
                    + ex.Message);
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show("Unknown error proceeding language file."
                    + Environment.NewLine
                    + "Error: "
                    + ex.Message);
            }

            try
            {
                // multilingual.xml loads after the main file when it exists. Any error is ignored
                // and does not change the result.
                if (System.IO.File.Exists(Config.ApplicationSettings.LanguageDir + "\\multilingual.xml"))
                {
                    ConfigBase.Translation.Load(Config.ApplicationSettings.LanguageDir + "\\multilingual.xml");
                }
            }
            catch
            {
            }
            return res;
        }

        private static bool AdditionalDongleIdCheck(Dongle dongle)
        {
            // A dongle is rejected when it is null or NoDongle. It is also rejected when the mode
            // does not match: in chairside mode a dongle without IsChairsideDongle gives false,
            // and in implant planning mode one without IsImplantPlanningDongle does too. In
            // neither mode, any real dongle passes.
            if (dongle == null || dongle == Dongle.NoDongle)
                return false;
            if (Config.ApplicationSettings.ChairsideMode && !dongle.IsChairsideDongle)
                return false;
            if (Config.ApplicationSettings.ImplantPlanningMode && !dongle.IsImplantPlanningDongle)
                return false;
            return true;
        }
    }
}
