/*
 * Starts the desktop application as a single running instance and carries it from launch to its
 * main window. Main checks prerequisites and runs SingleInstanceManager. On the first launch that
 * manager creates a SingleInstanceApplication whose OnStartup does one of two things. It either
 * validates one material configuration file and exits with a status code, or it walks a fixed
 * sequence: app mode from the command line, logging, splash screen, data access, database setup,
 * optional backup-and-cleanup of treatment tables, main window and importers. Later launches are
 * routed into the running process, which forwards their import or project-id arguments to the open
 * main window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using DentalConfig;
using System.IO;
using log4net;
using Microsoft.VisualBasic.ApplicationServices;
using log4net.Config;
using DentalConfig.Utils;
using System.Text.RegularExpressions;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using System.ComponentModel;
using System.Collections;
using System.Net.Mail;
using System.Windows.Controls;
using DentalConfigControl;
using DentalDB.Utils;
using DBDentalShareConnector;

namespace DentalDB
{
  public class Programm
  {
    /// <summary>
    /// Turns the build number of the entry assembly's version into a day count added to a fixed
    /// base date, then formats the result as year-month-day. A month or day below 10 gets a leading
    /// zero, so month 3 becomes "03".
    /// </summary>
    public static string BuildDate
    {
      get
      {
        var baseDate = new DateTime(2000, 1, 1);
        var buildDate = baseDate.AddDays(Assembly.GetEntryAssembly().GetName().Version.Build);
        string result = buildDate.Year + "-";
        if (buildDate.Month.ToString().Length < 2)
        {
          result += "0";
        }
        result = result + buildDate.Month + "-";
        if (buildDate.Day.ToString().Length < 2)
        {
          result += "0";
        }
        result = result + buildDate.Day;
        return result;
      }
    }

    public static string EngineBuildString
    {
      get
      {
        // For build number 1234 the text reads "Engine build 1234 (" plus BuildDate and ")", and a
        // 64-bit marker is appended only when ConfigBase reports a 64-bit process.
        return "Engine build " + Assembly.GetEntryAssembly().GetName().Version.Build + " (" + BuildDate + ")" + (ConfigBase.Is64Bit ? " [<64-Bit>] " : "");
      }
    }

    public class EntryPoint
    {

      [System.STAThreadAttribute()]
      public static void Main(string[] args)
      {
        try
        {
          // Runs before anything else. The finally block below still reports shutdown to
          // DAccessSynchronizer if this check or the whole application run throws.
          welnodor.Prerequisites.PrerequisitesChecker.CheckAndInstallPrerequisites();

          var manager = new SingleInstanceManager();
          manager.Run(args);
        }
        finally
        {
          DAccessSynchronizer.ApplicationShutdownInfo();
        }
      }
    }

    /// <summary>
    /// SingleInstanceApplication
    /// </summary>
    public class SingleInstanceApplication : System.Windows.Application
    {
      /// <summary>
      /// Named loggers for two scanner importers; OnStartup writes one line to each when that
      /// importer is activated.
      /// </summary>
      private readonly ILog _logSI02 = LogManager.GetLogger("ScanImport02");
      private readonly ILog _logSI04 = LogManager.GetLogger("ScanImport04");
     
      /// <summary>
      /// Held between ShowSplashScreen and CloseSplashScreen; null means no splash is open.
      /// </summary>
      private SolverenSplashScreen _splash;

      /// <summary>
      /// Reads Config.ApplicationSettings.CurrentApp, so it must run after OnStartup has set the
      /// app mode. A customized splash is tried only when customizing is allowed; if that yields
      /// null, an image is picked by app mode, with "splash.png" for every other mode.
      /// </summary>
      public void ShowSplashScreen()
      {
        var currentApp = Config.ApplicationSettings.CurrentApp;

        if (AppHelper.IsCustomizingAllowed(6))
        {
          AppHelper.Init();
          AppHelper.VerifyBrandingMatchOrDie();

          _splash = AppHelper.GetCustomizedSplashScreenOrNull(currentApp);
        }

        if (_splash == null)
        {
          switch (currentApp)
          {
            case DentalApps.GettInMyMouth:
              _splash = new SolverenSplashScreen("splash_chairside.png");
              break;
            case DentalApps.ImplantPlanning:
              _splash = new SolverenSplashScreen("splash_implantplanning.png");
              break;
            default:
              _splash = new SolverenSplashScreen("splash.png");
              break;
          }
        }
        _splash.Show();
      }

      /// <summary>
      /// Clearing the field makes a second call do nothing.
      /// </summary>
      public void CloseSplashScreen()
      {
        if (_splash == null)
          return;
        _splash.Close(new TimeSpan());
        _splash = null;
      }

      /// <summary>
      /// Changes only the first appender in the log4net repository whose name matches, then stops.
      /// ActivateOptions applies the new threshold. OnStartup passes null, which in log4net removes
      /// the threshold so every level passes. A name with no appender changes nothing.
      /// </summary>
      public static void SetThreshold(string appenderName, log4net.Core.Level threshold)
      {
        foreach (var appender in LogManager.GetRepository().GetAppenders())
        {
          log4net.Appender.AppenderSkeleton inst = (log4net.Appender.AppenderSkeleton)appender;
          if (inst.Name == appenderName)
          {
            inst.Threshold = threshold;
            inst.ActivateOptions();
            return;
          }
        }
      }

      protected override void OnStartup(System.Windows.StartupEventArgs e)
      {
        // Validation-only mode. Each failure shows a message and shuts down with its own exit
        // code: -6 missing argument, -5 unusable file name, -4 path not resolvable, -3 file
        // missing, -2 read error, -1 invalid content. Success shuts down with 0 after showing
        // "Ok". None of the later startup steps run in this mode.
        if (CommandLineOptions.CheckWorkParamsDBForValidity)
        {
          var args = e.Args;
          if (args.Length < 2)
          {
            SolverenMessageBox.Show("Usage: DentalDB.exe /CheckWorkParamsDBForValidity \"path to material configuration file\"");
            Current.Shutdown(-6);
            return;
          }

          // args[0] is taken to be the switch itself, so the file name is the second argument.
          var fileName = args[1];
          var isAbsolutePath = false;

          #region -- PathHelper --

          try
          {
            isAbsolutePath = Path.IsPathRooted(fileName);
          }
          catch (Exception ex)
          {
            SolverenMessageBox.Show(String.Format("The file '{0}' is not valid file name. {1}", fileName, ex.Message));
            Current.Shutdown(-5);
            return;
          }

          if (!isAbsolutePath)
          {
            try
            {
              // A relative name is resolved against the executable's folder, not the current
              // working directory.
              fileName = Path.Combine(System.Windows.Forms.Application.StartupPath, fileName);
            }
            catch (Exception ex)
            {
              SolverenMessageBox.Show(String.Format("The file '{0}' could not be resolved to full name. {1}", fileName, ex.Message));
              Current.Shutdown(-4);
              return;
            }
          }

          if (!File.Exists(fileName))
          {
            SolverenMessageBox.Show(String.Format("The file '{0}' was not found.", fileName));
            Current.Shutdown(-3);
            return;
          }

          #endregion

          byte[] fileData = null;
          try
          {
            fileData = File.ReadAllBytes(fileName);
          }
          catch (Exception ex)
          {
            SolverenMessageBox.Show(String.Format("The file '{0}' could not be loaded: {1}", fileName, ex.Message));
            Current.Shutdown(-2);
            return;
          }
          try
          {
            WorkParamsInfoHelper.VerifyContent(fileData);
          }
          catch (Exception ex)
          {
            SolverenMessageBox.Show(String.Format("The file '{0}' is not valid material configuration file: {1}", fileName, ex.Message));
            Current.Shutdown(-1);
            return;
          }

          SolverenMessageBox.Show("Ok");
          Current.Shutdown();
          return;
        }

        if (!DentalAppCollection.DB.Contains(DentalApps.DentalDB))
        {
          // Ends the process at once with -999, without going through WPF shutdown.
          Environment.Exit(-999);
          return;
        }

        var commandLine = Environment.CommandLine.ToLowerInvariant();
        // The lookahead accepts the switch only when it is followed by "=true", a space or the end
        // of the line. "/chairsidemode" and "/chairsidemode=true" match, but
        // "/chairsidemode=false" does not. The command line is lowercased first, and the pattern
        // also ignores case.
        var chairsideByParam = Regex.IsMatch(commandLine, "/ChairsideMode(?=((=true)|[ ]|$))", RegexOptions.IgnoreCase);
        var implantPlanningByParam = Regex.IsMatch(commandLine, "/ImplantPlanningMode(?=((=true)|[ ]|$))", RegexOptions.IgnoreCase);

        var currentApp = DentalApps.DentalDB;

        if (chairsideByParam || implantPlanningByParam)
        {
          // When both switches are given, chairside mode wins.
          currentApp = chairsideByParam ? DentalApps.GettInMyMouth : DentalApps.ImplantPlanning;
        }

        Config.ApplicationSettings.CurrentApp = currentApp;

        // Logging is configured here, before any step below that writes logs or adjusts appender
        // thresholds.
        XmlConfigurator.Configure();

        System.Configuration.Configuration appConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

        if (!ConfigBase.VerifyAccessRightsConfigDir())
        {
          Current.Shutdown();
          return;
        }

        if (appConfig.FilePath == String.Empty || !appConfig.HasFile)
        {
          SolverenMessageBox.Show("No application config file found. Terminating...");
          Current.Shutdown();
          return;
        }

        appConfig.GetSection("hibernate-configuration");

        // Shown before the slow initialization steps and closed only once the main window is
        // visible.
        ShowSplashScreen();

        base.OnStartup(e);

        // Every failed step from here on shuts the application down explicitly. The shutdown mode
        // is set to explicit in SingleInstanceManager, so closing windows alone would not end the
        // process.
        bool initialized = DentalDBInterface.Initialize();
        if (!initialized)
        {
          Current.Shutdown();
          return;        
        }

        // Each enabled import feature gets its log appender opened up by clearing that appender's
        // threshold.
        if (Config.ApplicationSettings.ScanImport01Enabled || Config.ApplicationSettings.ScanImport01AutoImportEnabled)
        {
          SetThreshold(ImportHelper.ITERO_ID, null);
        }
        if (Config.ApplicationSettings.ScanImport02Enabled)
        {
          SetThreshold("ScanImport02", null);
        }
        if (Config.ApplicationSettings.ScanImport04Enabled)
        {
          SetThreshold("ScanImport04", null);
        }
        if (Config.ApplicationSettings.AllowImport)
        {
          SetThreshold("DentalProjectImport", null);
        }
        if (Config.ApplicationSettings.DentalProjectAutoImportEnabled)
        {
          SetThreshold("DentalProjectAutoImport", null);
        }
        // Runs before the access check on the data directory, so a replacement folder picked for a
        // missing drive is what gets checked.
        if (Config.ApplicationSettings.AllowUserToSelectDataStoragePath)
        {
          SelectAlternativeDriveIfDriveNotExists();
        }
        if (!Config.VerifyAccessRightsCADDataDir())
        {
          Current.Shutdown();
          return;
        }    

        WpfFTP.FTP.Initialize(ConfigBase.Translation);

        if (Config.ApplicationSettings.ForceWorkParamsInfoCacheUpdate)
        {
          if (!WorkParamsInfoCache.UpdateCache())
          {
            SolverenMessageBox.Show("Could not refresh WorkParamsInfoCache. Terminating...");
            Current.Shutdown();
            return;
          }
        }

        // SetupDatabase returns false both on errors and when a database recreation was requested;
        // either way startup ends here.
        if (!SetupDatabase())
        {
          Current.Shutdown();
          return;
        }

        // The full cleanup flag simply turns on both cleanups below.
        if (Config.ApplicationSettings.CleanTreatmentFull)
        {
          Config.ApplicationSettings.CleanupTreatmentTree = true;
          Config.ApplicationSettings.CleanupTreatmentParameters = true;
        }

        // Each cleanup runs only after a backup copy of the SQLite file succeeded. Without a
        // SQLite file the backup returns false and the cleanup is skipped.
        if (Config.ApplicationSettings.CleanupTreatmentTree)
        {
          if (BackupSqliteFile("CleanupTreatmentTree"))
          {
            CleanupTreatments();
          }
        }

        if (Config.ApplicationSettings.CleanupTreatmentParameters)
        {
          if (BackupSqliteFile("CleanupTreatmentParameters"))
          {
            CleanupTreatmentParameters();
          }
        }

        // Runs after the optional cleanups, so it works on the cleaned tables.
        if (!DentalDBInterface.InitializeWorkParams())
        {
          Current.Shutdown();
          return;  
        }

        Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Resources.xaml", UriKind.Relative) });

        if (Config.ApplicationSettings.ForceSoftwareRenderingMode)
        {
          System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        DentalDBMain window = new DentalDBMain();
        // Creating the main window can start a hard shutdown; in that case the window is neither
        // shown nor wired to importers.
        if (ConfigBase.HasHardShutdownStarted)
        {
          return;
        }
        try
        {
          // A missing or unreadable icon file leaves the default window icon and never stops
          // startup.
          string iconName = Config.ApplicationSettings.AppDir + @"\icons\DentalDB.ico";
          if (File.Exists(iconName))
          {
            Uri iconUri = new Uri(iconName, UriKind.RelativeOrAbsolute);
            window.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
          }
        }
        catch
        {
          //Just ignore this icon for DentalDB
        }
        window.Show();
        CloseSplashScreen();

        if (Config.ApplicationSettings.ShowDentalShareUploadButton)
        {
          SetThreshold("DBDentalShareConnector", null);
          window.ActivateDentalShareWorkParamsWatcher();
        }
        // The download importer starts only in box-download mode, and only if the upload
        // configuration file is present or a setting says to ignore its absence.
        if (Config.ApplicationSettings.DentalShareMode == global::ApplicationSettingsDB.DentalShareModeEnum.DentalShareBoxDownload)
        {
          if (Config.ApplicationSettings.DentalShareDownloadIgnoreMissingUploadConfigFile || Config.ApplicationSettings.DentalShareUploadButton.IsConfigFilePresent())
          {
            SetThreshold("DBDentalShareConnector", null);
            SetThreshold("DentalShareImport", null);
            window.ActivateDentalShareImporter();
          }
        }
        window.DoForceDentalProjectImportOrLoad();

        // An import mode of None overrides the enabled flag, so the feature counts as disabled
        // from here on.
        if (Config.ApplicationSettings.ScanImport03ImportMode == ScanImport03ImportMode.None)
        {
          Config.ApplicationSettings.ScanImport03Enabled = false;
        }


        if (Config.ApplicationSettings.ScanImport01AutoImportEnabled)
        {
          window.ActivateIteroImporter();
        }
        if (Config.ApplicationSettings.ScanImport03AutoImportEnabled)
        {
          window.ActivateTriosImporter();
        }
        if (Config.ApplicationSettings.ScanImport02AutoImportEnabled)
        {
          _logSI02.Info("Activating ScanImport02 importer");
          window.Activate3MImporter();
        }
        if (Config.ApplicationSettings.ScanImport04AutoImportEnabled)
        {
          _logSI04.Info("Activating ScanImport04 importer");
          window.ActivateE4DImporter();
        }
        if (Config.ApplicationSettings.DentalProjectAutoImportEnabled)
        {
          window.ActivateDentalProjectAutoImport();
        }
        // Sets the default Language of every WPF element to the current culture, so bindings
        // format numbers and dates by the user's regional settings rather than en-US.
        System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(typeof(System.Windows.FrameworkElement), new System.Windows.FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

        // A project id from settings is loaded last, once every importer has been activated.
        if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.StartupProjectId))
        {
          window.LoadTreatmentFromId(Config.ApplicationSettings.StartupProjectId);
        }
      }

      /// <summary>
      /// Ensures a database is configured and reachable, returning true only when startup may
      /// continue. Without stored SQL settings it builds defaults in one of two places: the
      /// application's db folder, or the data storage path when that setting is enabled. With
      /// stored settings it only checks access to a SQLite file. In every case Hibernate must have
      /// initialized.
      /// </summary>
      private bool SetupDatabase()
      {
        if (Config.ApplicationSettings.SQLSettings == null)
        {
          var dirDataStorage = Config.ApplicationSettings.DataStoragePath + @"\" + SQLSettings.DefaultDBFileName;
          var dirDBTemplate = Config.ApplicationSettings.AppDir + @"\db\" + SQLSettings.DefaultDBFileName;
          var oldDirDBTemplate = Config.ApplicationSettings.AppDir + @"\db\" + @"DentalDB_V3_default.sqlite";
          // Database in the application folder: a template stored under the older fixed file name
          // is renamed to the current default name if no file with the default name exists yet.
          if (!Config.ApplicationSettings.UserCADDataDirAsDBLocation)
          {
            if (!File.Exists(dirDBTemplate))
            {
              if (File.Exists(oldDirDBTemplate))
              {
                try
                {
                  File.Move(oldDirDBTemplate, dirDBTemplate);
                }
                catch (Exception ex)
                {
                  SolverenMessageBox.Show(string.Format(ConfigBase.Translation["CouldNotMoveDBTemplateFile"], oldDirDBTemplate, dirDBTemplate, ex.Message));
                  return false;
                }
              }
            }
            Config.ApplicationSettings.SQLSettings = SQLSettings.CreateDefaultSettings(Config.ApplicationSettings.AppDir + @"\db\");
          }
          else
          {
            // Database in the data storage path: if no database file is there yet, the directory
            // is created and a file is copied in. A file with the default name in the
            // application's db folder is preferred over one with the older name. With neither
            // present, the user is told and setup fails.
            Config.ApplicationSettings.SQLSettings = SQLSettings.CreateDefaultSettings(Config.ApplicationSettings.DataStoragePath);
            //Initial copy from old / template database
            if (!File.Exists(dirDataStorage))
            {
              if (!Directory.Exists(Config.ApplicationSettings.DataStoragePath))
              {
                try
                {
                  Directory.CreateDirectory(Config.ApplicationSettings.DataStoragePath);
                }
                catch (Exception ex)
                {
                  SolverenMessageBox.Show(string.Format(ConfigBase.Translation["CouldNotCreateDirectory"], Config.ApplicationSettings.DataStoragePath, ex.Message));
                  return false;
                }
              }
              var oldDataBaseExists = File.Exists(dirDBTemplate);
              var templateDataBaseExists = File.Exists(oldDirDBTemplate);
              if (oldDataBaseExists)
              {
                try
                {
                  File.Copy(dirDBTemplate, dirDataStorage);
                }
                catch (Exception ex)
                {
                  SolverenMessageBox.Show(string.Format(ConfigBase.Translation["DentalDB.DBLocationUpdate.Failed"], ex.Message));
                  return false;
                }
                SolverenMessageBox.Show(string.Format(ConfigBase.Translation["DentalDB.DBLocationUpdate"], Config.ApplicationSettings.DataStoragePath), ConfigBase.Translation["DentalDB.DBLocationUpdate.Header"], MessageBoxButton.OK, MessageBoxImage.Information);
              }
              else if (templateDataBaseExists)
              {
                try
                {
                  File.Copy(oldDirDBTemplate, dirDataStorage);
                }
                catch (Exception ex)
                {
                  SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.DBLocationCreation.Failed"] + Environment.NewLine + ex.Message);
                  return false;
                }
                SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.DBLocationCreation"], ConfigBase.Translation["DentalDB.DBLocationCreation.Header"], MessageBoxButton.OK);
              }
              else
              {
                SolverenMessageBox.Show(string.Format(ConfigBase.Translation["DentalDB.DBLocationCreation.NoTemplate"], new object[] { oldDirDBTemplate }), "", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
              }
            }
          }
        }
        else
        {
          var sqlsettings = Config.ApplicationSettings.SQLSettings;

          if ("NHibernate.Dialect.SQLiteDialect".Equals(sqlsettings.SQLDialect, StringComparison.InvariantCultureIgnoreCase))
          {
            // Group 2 captures the path from "Data Source=" up to the semicolon or the end, for
            // example "C:\\db\\x.sqlite" from "Data Source=C:\\db\\x.sqlite;" or "Data Source=C:\\db\\x.sqlite".
            Regex regex = new Regex(@"(Data Source=)((.*?/|.*?\\)?([^\./|^\.\\]+)(?:\.([^\\;]*)|))(?:;|$)");

            // Without a match the connection string is used as is and no access check is made.
            var match = regex.Match(sqlsettings.ConnectionString);
            if (match.Success)
            {
              var path = match.Groups[2].Value;
              if (!Config.VerifyAccessRightsSQLiteDB(path))
              {
                Current.Shutdown();
                return false;
              }
            }
          }
        }
        if (!DentalDB.DataAccess.HibernateUtil.Instance.IsInitialized)
        {
          SolverenMessageBox.Show(DataAccess.HibernateUtil.Instance.LastError, "ERROR", MessageBoxButton.OK, MessageBoxImage.Stop);
          Current.Shutdown();
          return false;
        }
        // Returns false after successful setup so that OnStartup shuts the application down.
        if (CommandLineOptions.RecreateDatabase)
        {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Copies the SQLite database file into a temp folder before a destructive cleanup. The
      /// return value decides whether the cleanup runs. It is false for invalid settings, a
      /// non-SQLite driver, a null data source, a missing file or any copy error; a copy error also
      /// shows a message.
      /// </summary>
      private bool BackupSqliteFile(string postfix)
      {
        if (!Config.ApplicationSettings.SQLSettings.IsValidSettings())
        {
          return false;
        }

        if (Config.ApplicationSettings.SQLSettings.DriverClass.ToLowerInvariant().IndexOf("sqlite") > 0)
        {
          var fileName = Config.ApplicationSettings.SQLSettings.DataSourceString;
          if (fileName == null)
          {
            return false;
          }
          try
          {
            if (File.Exists(fileName))
            {
              // One backup folder per second, named by local time; the postfix names the copy, so
              // the backups before both cleanups of one start keep apart.
              var tempDir = System.IO.Path.GetTempPath() + @"\DB_Sqlite_backup\" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
              if (!Directory.Exists(tempDir))
              {
                Directory.CreateDirectory(tempDir);
              }
              // For postfix "CleanupTreatmentTree" and file "x.sqlite" the copy is named
              // "CleanupTreatmentTree_x.sqlite". An existing copy of that name is overwritten.
              File.Copy(fileName, Path.Combine(tempDir, postfix + "_" + Path.GetFileName(fileName)), true);
              return true;
            }
          }
          catch (Exception ex)
          {
            SolverenMessageBox.Show("BackupSqliteFileFailed" + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions());
          }
        }

        return false;
      }

      /// <summary>
      /// Deletes orphaned rows top-down in one transaction. Each statement relies on the ones
      /// before it: rows left without a treatment are removed first, then rows whose ToothWork has
      /// just gone, then subtype rows whose base parameter is gone, then dependents of removed
      /// textual parameters. Reordering them would leave orphans behind. Errors are shown in a
      /// message box and startup continues.
      /// </summary>
      private void CleanupTreatments()
      {
        NHibernate.ISession session = DataAccess.HibernateUtil.Instance.GetSession();
        NHibernate.ITransaction lastTransaction = null;
        try
        {
          lastTransaction = session.BeginTransaction();
          session.CreateSQLQuery("delete FROM TreatmentValuedParameters where treatment_id not in (select treatment_id from treatment) or treatment_id is null").ExecuteUpdate();
          session.CreateSQLQuery("delete FROM ToothWork where treatment_id not in (select treatment_id from treatment) or treatment_id is null").ExecuteUpdate();
          session.CreateSQLQuery("delete FROM ValuedMaterialParameters where toothWork_id not in (select id from ToothWork) or toothWork_id is null").ExecuteUpdate();
          // Parameter rows without a ToothWork are kept as long as they carry a custom_wd_id.
          session.CreateSQLQuery("delete FROM ToothWorkParameters where toothWork_id not in (select id from ToothWork) or (toothWork_id is null and custom_wd_id is null)").ExecuteUpdate();
          session.CreateSQLQuery("delete FROM NumericToothWorkParameter where id not in (select id from ToothWorkParameters)").ExecuteUpdate();
          session.CreateSQLQuery("delete FROM TextualToothWorkParameter where id not in (select id from ToothWorkParameters)").ExecuteUpdate();
          session.CreateSQLQuery("delete FROM DependentToothWorkParameters where parent_param_id not in (select id from TextualToothWorkParameter)").ExecuteUpdate();
          lastTransaction.Commit();
        }
        catch (Exception ex)
        {
          SolverenMessageBox.Show(ex.GetExceptionMessageIncludingInnerExceptions());
        }
        finally
        {
          DataAccess.HibernateUtil.Instance.CloseSession();
        }
      }

      /// <summary>
      /// Keeps only the newest row, the one with the highest id, for each pair of treatment_id and
      /// ParamSN. For ids 5 and 9 sharing both values, row 5 is deleted. Rows with a null
      /// treatment_id never appear in the subquery, so they are deleted as well.
      /// </summary>
      private void CleanupTreatmentParameters()
      {
        NHibernate.ISession session = DataAccess.HibernateUtil.Instance.GetSession();
        NHibernate.ITransaction lastTransaction = null;
        try
        {
          lastTransaction = session.BeginTransaction();

          session.CreateSQLQuery(
            "delete from TreatmentValuedParameters where  id not in " +
            "( select  max(id) as id  from TreatmentValuedParameters  " +
            "where treatment_id is not null group by treatment_id, ParamSN  order by id)"
            ).ExecuteUpdate();

          lastTransaction.Commit();
        }
        catch (Exception ex)
        {
          SolverenMessageBox.Show(ex.GetExceptionMessageIncludingInnerExceptions());
        }
        finally
        {
          DataAccess.HibernateUtil.Instance.CloseSession();
        }
      }

      /// <summary>
      /// Activates the main window of this application, bringing it to the foreground, and making it the focussed application.
      /// </summary>
      public void Activate()
      {
        if (this.MainWindow != null)
        {
          this.MainWindow.WindowState = System.Windows.WindowState.Normal;
          this.MainWindow.Activate();
        }
      }

      /// <summary>
      /// Does nothing until the main window exists and is a DentalDBMain.
      /// </summary>
      public void ImportFromPath(string dentalProjectFileName, bool loadWhenImported)
      {
        var dentalDbMain = this.MainWindow as DentalDBMain;
        if (dentalDbMain != null)
        {
          dentalDbMain.ForceDentalProjectImport(dentalProjectFileName, loadWhenImported);
        }
      }

      /// <summary>
      /// Acts only when the data storage path lies on a drive-letter root such as "D:\". UNC paths
      /// are skipped. An exception while checking the drive also suppresses the dialog. If the
      /// drive is missing, the user picks a folder, which is stored as the new DataStoragePath
      /// through the settings mechanism. Cancelling returns false and changes nothing.
      /// </summary>
      private bool SelectAlternativeDriveIfDriveNotExists()
      {
        var rootDir = Directory.GetDirectoryRoot(Config.ApplicationSettings.DataStoragePath);
        if (Regex.IsMatch(rootDir,@"^[a-zA-Z]:\\$"))
        {
          bool? dirExists = false;
          try { dirExists = Directory.Exists(rootDir); }
          catch
          {
            dirExists = null;
          }
          if ((dirExists != null && dirExists == false))
          {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;
            dlg.Description = String.Format(ConfigBase.Translation["SelectAlternativeFolderForConstructionData"], rootDir, Config.ApplicationSettings.DataStoragePath);
            var dlgResult = dlg.ShowDialog();
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
              Setting.ApplicationSettingsDefault = Config.ApplicationSettings;

              var setting = Setting.FromIOPathDirectory("DataStoragePath");
              setting.WasModifiedByUser = true;
              setting.CurrentValue = dlg.SelectedPath;

              var restartRequired = false;
              Setting.ApplySettings(new[] { setting }.ToList(), ref restartRequired);
            }
            else
            {
              return false;
            }
          }
        }
        return true;
      }
    }

    /// <summary>
    /// This class checks to make sure that only one instance of 
    /// this application is running at a time.
    /// </summary>
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
      /// <summary>
      /// Matches "/ForceDentalProjectImport=" or "/ForceDentalProjectImportAndLoad=" at the start
      /// of an argument; the named group is non-empty only for the AndLoad form.
      /// </summary>
      static Regex  _forceLoadRegex = new Regex("^/ForceDentalProjectImport(?<loadRequired>AndLoad)?=", RegexOptions.IgnoreCase);
      /// <summary>
      /// Captures everything after "/StartUpProjectId=" provided it contains no whitespace up to
      /// the end of the argument.
      /// </summary>
      private readonly Regex _projectIdRegex = new Regex("^/StartUpProjectId=(\\S*)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

      private SingleInstanceApplication app;

      public SingleInstanceManager()
      {
        // With single instance enabled, a second launch does not run its own startup. Its command
        // line is passed to OnStartupNextInstance in the already running process.
        this.IsSingleInstance = true;
      }

      /// <summary>
      /// Runs only in the first process. Constructing the WPF application makes it
      /// Application.Current, so the next line affects it. app.Run blocks until the WPF application
      /// shuts down. Returning false then keeps the base class from starting its own message loop.
      /// </summary>
      protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
      {
        // First time app is launched
        app = new SingleInstanceApplication();
        System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        ErrorReporting.OnApplicationStartup();
        ErrorReporting.AddMetaData("EngineBuildString", Programm.EngineBuildString);
        ErrorReporting.AddMetaData("BuildInfo", BuildInfo.BuildSystemString);
        ErrorReporting.AddMetaData("CompiledID", "6");
        ErrorReporting.AddMetaData("AppType", "DentalDB");

        DAccessSynchronizer.InitMutexOnce(app);

        // Without a debugger, unhandled UI exceptions are reported and swallowed; with a debugger
        // they break as usual.
        if (!Debugger.IsAttached)
        {
          app.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        app.Exit += app_Exit;
        app.Run();

        return false;
      }

      void app_Exit(object sender, ExitEventArgs e)
      {
        // Cleanup on WPF exit. The upload helper is disposed only if it was ever created.
        WpfFTP.FTP.Destroy();

        if (Config.ApplicationSettings.ShowDentalShareUploadButton)
        {
          if (Config.ApplicationSettings.DentalShareUploadButton.IsConfigFilePresent())
          {
            if (DentalShareHelper.IsInstanceCreated)
            {
              DentalShareHelper.Instance.Dispose();
            }
          }
        }

        DAccessSynchronizer.ApplicationShutdownInfo();
      }

      void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
      {
        // Marking the exception handled keeps the application running. If reporting itself throws,
        // both exceptions are shown in a plain message box instead.
        e.Handled = true;
        try
        {
          DentalConfig.ErrorReporting.HandleException(e.Exception, false);
        }
        catch (Exception ex)
        {
          string strEx = "";
          if (e != null)
            strEx += e + ":" + e.Exception.StackTrace;
          DentalConfig.SolverenMessageBox.Show(DentalConfig.ErrorReporting.ErrorOccured + "\n\n" + ex + " : " + strEx, DentalConfig.ErrorReporting.ErrorReportHeader);
        }
      }

      /// <summary>
      /// This is called when application is activated by the OS because another instance was started
      /// </summary>
      /// <param name="eventArgs"></param>
      protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
      {
        // Runs in the first process with the second launch's arguments. An import argument takes
        // priority; a project id is loaded only when no import was requested and the main window
        // exists.
        base.OnStartupNextInstance(eventArgs);

        // Bring window to foreground
        app.Activate();

        bool load;
        string import = ExtractDentalProjectToImportFromCommandLine(eventArgs.CommandLine, out load);

        if (import != null)
        {
          app.ImportFromPath(import, load);
          return;
        }

        string startupProjectId = GetStartupProjectIdFromCommandLine(eventArgs.CommandLine);

        var dentalDbMain = app.MainWindow as DentalDBMain;
        if (!string.IsNullOrEmpty(startupProjectId) && dentalDbMain != null)
        {
          dentalDbMain.LoadTreatmentFromId(startupProjectId);
        }
      }

      /// <summary>
      /// Returns the id from the first argument such as "/StartUpProjectId=abc", giving "abc", or
      /// an empty string when no argument matches.
      /// </summary>
      private string GetStartupProjectIdFromCommandLine(IEnumerable<string> commandLine)
      {
        foreach (var line in commandLine)
        {
          var m = this._projectIdRegex.Match(line);

          if (m.Success && m.Groups.Count > 1)
          {
            return m.Groups[1].Value;
          }
        }

        return string.Empty;
      }
      

      /// <summary>
      /// For "/ForceDentalProjectImportAndLoad=C:\p.zip" it returns "C:\p.zip" with load set to
      /// true. Only the first matching argument is used. Everything after its first "=" is
      /// returned, and an empty value gives null.
      /// </summary>
      string ExtractDentalProjectToImportFromCommandLine(IList<string> commandLine, out bool load)
      {
        load = false;

          string argument = commandLine.FirstOrDefault(arg => _forceLoadRegex.IsMatch(arg));

          if (argument == null)
              return null;

          Match match = _forceLoadRegex.Match(argument);
          Group group = match.Groups["loadRequired"];
          if (group != null && group.Length > 0)
              load = true;

          var pos = argument.IndexOf("=");
          if (pos + 1 >= argument.Length)
              return null;

          return argument.Substring(pos + 1);
      }
    }
  }



  /// <summary>
  /// Picks the list template per treatment: a ClientId equal to int.MaxValue selects the multi-die
  /// template, and any other value selects the patient template.
  /// </summary>
  public class TreatmentTemplateSelector : DataTemplateSelector
  {
    public DataTemplate MultiDieTemplate
    {
      get;
      set;
    }

    public DataTemplate PatientTemplate
    {
      get;
      set;
    }


    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      var treatment = (TreatmentDescription)item;
      // A null item gives no template; the cast above throws if the item is not a
      // TreatmentDescription.
      if (treatment == null)
      {
        return null;
      }
      if (treatment.ClientId == int.MaxValue)
      {
        return MultiDieTemplate;
      }
      else
      {
        return PatientTemplate;
      }
    }
  }
}
