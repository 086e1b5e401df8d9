/*
 * Sets up and runs two automatic scan-import pipelines on the treatment controller: TRIOS projects
 * (ScanImport03) and iTero projects (ScanImport01). Each Activate method reads the application
 * settings, gets a directory watcher from a factory and subscribes a ProjectArrived handler. The
 * handler queues the import on the WPF dispatcher. An import converts the scan project into a
 * Treatment and looks up a stored treatment with the same imported order id. It then either saves
 * the treatment or posts an ImportInfo to the matching notification controller, with a
 * ConflictResolveAction the user can run later to retry or confirm. During conversion the view's
 * PropertyChanged handler is detached and a finally block reattaches it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Utils;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Controllers;
using DentalDB.Import.Common;
using DentalDB.Import.iTero;
using DentalDB.Import.iTero.Model;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.Trios;
using DentalDB.Views;
using DentalDB.Views.Interfaces;
using DentalConfig.FileFilters;
using log4net;

namespace DentalDB.Controllers
{
	public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter,
		IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
	{
		/// <summary>
		/// Does nothing unless auto import is enabled. If both watch dirs name the same directory
		/// (compared ignoring case), differing import modes stop activation with a warning.
		/// Matching modes clear the second dir, so only one watcher is created. A watcher is then
		/// set up for each configured dir whose mode is not None.
		/// </summary>
		public void ActivateTriosImporter()
		{
			if (!Config.ApplicationSettings.ScanImport03AutoImportEnabled)
			{
				return;
			}

			string watchDir1 = Config.ApplicationSettings.ScanImport03WatchDir;
			string watchDir2 = Config.ApplicationSettings.ScanImport03WatchDir2;
			if (!string.IsNullOrEmpty(watchDir1) &&
			    !string.IsNullOrEmpty(watchDir2) &&
			    watchDir1.Equals(watchDir2, StringComparison.InvariantCultureIgnoreCase)
			) {
				if (Config.ApplicationSettings.ScanImport03WatchDirImportMode !=
				    Config.ApplicationSettings.ScanImport03WatchDir2ImportMode)
				{
					SolverenMessageBox.Show(
						ConfigBase.Translation["ScanImport03.AutomaticImportWatchDirectoriesPointsToSameDirectory"],
						ConfigBase.Translation["Warning"],
						MessageBoxButton.OK,
						MessageBoxImage.Warning
						);
					return;
				}
				else
				{
					//testing if Mode for both watchdirs are same and import process for source dir is working.
					// the user intent is clear. So dir2 configuration can be ignored
					Config.ApplicationSettings.ScanImport03WatchDir2 = null;
				}
			}

			// Assigned before either watcher is created or started.
			TriosNotificationController.Controller = this;
			// Example: WatchDir = C:\Scans, WatchDir2 = c:\scans, both modes equal: WatchDir2 was
			// set to null above, so only this block creates a watcher.
			if (
				Config.ApplicationSettings.ScanImport03AutoImportEnabled &&
				!string.IsNullOrEmpty(Config.ApplicationSettings.ScanImport03WatchDir) &&
				Config.ApplicationSettings.ScanImport03WatchDirImportMode !=
				ScanImport03ImportMode.None
			)
			{
				SetupTriosSystemWatcher(Config.ApplicationSettings.ScanImport03WatchDir,
					Config.ApplicationSettings.ScanImport03WatchDirImportMode);
			}

			// The null written above goes into the shared settings object, so
			// ScanImport03WatchDir2 also reads as null anywhere after this call.
			if (
				Config.ApplicationSettings.ScanImport03AutoImportEnabled &&
				!string.IsNullOrEmpty(Config.ApplicationSettings.ScanImport03WatchDir2) &&
				Config.ApplicationSettings.ScanImport03WatchDir2ImportMode !=
				ScanImport03ImportMode.None
			)
			{
				SetupTriosSystemWatcher(Config.ApplicationSettings.ScanImport03WatchDir2,
					Config.ApplicationSettings.ScanImport03WatchDir2ImportMode);
			}
		}

		/// <summary>
		/// Creates a device watcher for the given watchDir;
		///
		/// <code>
		/// ScanImport03_Inbox
		///     |
		///     +- 00006992
		///         |
		///         +- 00006992.3oxz
		///         +-flag.sync
		///     +- _InProgress_20200414_1010
		///         +-00006C01
		///         +-00006C01.3oxz
		///         +-flag.done
		/// </code>
		/// </summary>
		/// <param name="watchDir">directory to watch for new TRIOS scan files.</param>
		/// <param name="importMode">what import file type is expected.</param>
		private void SetupTriosSystemWatcher(string watchDir, ScanImport03ImportMode importMode)
		{
			// Kept local, so the TRIOS watcher is reachable only through its event subscription
			// and the factory.
			AProjectFileWatcher<ProjectArrivedEventArgs> watcher = null;
			try
			{
				watcher = TriosSystemWatcherFactory.Instance.GetTriosSystemWatcher(watchDir, importMode, _logSI03);
			}
			catch (Exception e)
			{
				// A failing factory call is logged and shown with the dir, the mode and all nested
				// exception messages. It ends setup for this dir only; the caller still tries the
				// second dir.
				_logSI03.Error("scanimport03 watcher initialization failed", e);
				SolverenMessageBox.Show(
					ConfigBase.Translation.StringFormat("ScanImport03.AutomaticImportSetupFailed", watchDir,
						importMode, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e)));
				return;
			}

			// The factory may return null, in which case nothing is subscribed or started.
			if (watcher != null)
			{
				// Removing before adding keeps the handler attached once if the factory hands back
				// a watcher that is already subscribed.
				watcher.ProjectArrived -= OnTriosProjectArrived;
				watcher.ProjectArrived += OnTriosProjectArrived;
				_logSI03.Info("Starting automatic project import...");
				watcher.Start();
				_logSI03.Info("automatic project import finished.");
			}
		}

		private void OnTriosProjectArrived(object sender, ProjectArrivedEventArgs e)
		{
			// BeginInvoke returns at once and runs the import later on the application's
			// dispatcher thread, where the model and view are used.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				new Action(() =>
				{
					ErrorReporting.AddSessionEvent("ScanImport03OProjectArrived(" + e.ProjectFileName + ")");
					// false means the converter gets no PracticeSelector. An ambiguous practice
					// then ends as a conflict entry whose retry passes true.
					ImportTriosProject(e.ProjectFileName, false);
				}));
		}

		/// <summary>
		/// Converts one TRIOS project and routes the result: conversion errors, failed status and
		/// differing duplicates become notification entries, and other successful results are
		/// saved.
		/// </summary>
		private void ImportTriosProject(string triosProjectFileName, bool immediatePracticeResolving)
		{
			_logSI03.DebugFormat("Processing project {0}, client resolving immediate={1}", triosProjectFileName,
				immediatePracticeResolving);
			Trios2DentalProjectConverter converter = null;
			if (immediatePracticeResolving)
			{
				converter = new Trios2DentalProjectConverter(triosProjectFileName,
					Config.ApplicationSettings.TriosMappingDB,
					PracticeSelector);
			}
			else
			{
				converter = new Trios2DentalProjectConverter(triosProjectFileName,
					Config.ApplicationSettings.TriosMappingDB);
			}

			ImportStatus importStatus = ImportStatus.None;
			string warnings = "";
			Treatment treatment = null;
			// The default lab is the one with LaboratoryId 0. Without it the import stops before
			// converting, writes only a trace line and posts no entry.
			var defaultLab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
			if (defaultLab == null)
			{
				Trace.WriteLine("could not find default lab");
				return;
			}

			ImportInfo importInfo = new ImportInfo();
			try
			{
				converter.RemoveDirectSourceOnConvert = true;
				// Detached so TreatmentView_PropertyChanged is not called while Convert runs. The
				// finally block reattaches it on every exit, including the return inside the
				// catch.
				_treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
				treatment = converter.Convert(_model, defaultLab, ref importStatus, ref warnings, _logSI03);
			}
			catch (TriosImportException e)
			{
				_logSI03.ErrorFormat("Failed to convert project {0}: {1}", triosProjectFileName, e);
				// Null-conditional, because conversion can fail before the project is read;
				// ProjectId is then null.
				importInfo.ProjectId = converter.TriosProject?.InnerOrder?.RestorationOrder?.OrderInfo?.ThreeShapeOrderNo;
				importInfo.OriginProjectPath = converter.TriosProjectDir;
				if (e is TriosImportNonUniquePracticeException)
				{
					importInfo.Error = ConfigBase.Translation["DentalDB.Import.NonUniqueClient"];
					// Running this entry re-enters the import with immediate resolving, so the new
					// converter gets PracticeSelector.
					importInfo.ConflictResolveAction = () =>
					{
						ImportTriosProject(triosProjectFileName, true);
					};
					importInfo.ImportState = ImportState.Conflict;
					TriosNotificationController.AddProject(importInfo);
				}
				else if (e is TriosImportScanDataFormatDetectionError)
				{
					importInfo.ImportState = ImportState.Error;
					importInfo.Error = ConfigBase.Translation.StringFormat(
						"ScanImport03.ScanDataFormatCouldNotBeDetected",
						converter.TriosProjectDir);
					TriosNotificationController.AddProject(importInfo);
				}
				else
				{
					importInfo.ImportState = ImportState.Error;
					importInfo.Error = ConfigBase.Translation.StringFormat(
						"ScanImport03.GenericImportError",
						converter.TriosProjectFileName,
						DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
					TriosNotificationController.AddProject(importInfo);
				}

				return;
			}
			finally
			{
				_treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
			}

			_logSI03.DebugFormat("Import status for project {0}: {1}", triosProjectFileName, importStatus);
			//conversion error
			if (importStatus == ImportStatus.Failed)
			{
				// A Failed status carries its reason in warnings, which becomes the entry's error
				// text.
				_logSI03.ErrorFormat("Could not impor project {0}: {1}", triosProjectFileName, warnings);
				importInfo.ImportState = ImportState.Error;
				importInfo.Error = warnings;
				TriosNotificationController.AddProject(importInfo);
				return;
			}

			// A user cancel posts no entry.
			if (importStatus == ImportStatus.UserCancel)
			{
				return;
			}

			// Any other status, such as None, falls out of the method without an entry.
			if (importStatus == ImportStatus.Warning || importStatus == ImportStatus.Succeeded)
			{
				// No null checks here, since a Warning or Succeeded conversion has read the
				// project.
				importInfo.ProjectId = converter.TriosProject.InnerOrder.RestorationOrder.OrderInfo.ThreeShapeOrderNo;
				importInfo.ProjectPath = converter.TriosProjectDir;
				var existingTreatment =
					DAOFactory.TreatmentDAO.GetTreatmentByImportedOrderId(treatment.ImportedOrderId);
				// The treatment takes the stored record's id, or 0 when no treatment has this
				// imported order id.
				treatment.RecordId = existingTreatment?.RecordId ?? 0;

				// sameExceptDateAndNotes is true only when a stored job exists and differs from the
				// import in nothing but work date and notes. Without a stored job it is false.
				var sameExceptDateAndNotes = existingTreatment?.IsSameExceptDateAndNotes(treatment) ?? false;

				//project already exists
				if (existingTreatment != null &&
				    !existingTreatment.IsSameExceptDateAndNotes(treatment))
				{
					// A stored job with real differences is not saved yet. Confirming the entry
					// saves the same treatment and converter objects that the closure captured.
					importInfo.ImportState = ImportState.Warning;
					importInfo.ProjectState = ProjectState.Duplicate;
					importInfo.ConflictResolveAction = () =>
					{
						ScanImport03_SaveTreatmentAndImportData(treatment, converter, warnings);
					};
					TriosNotificationController.AddProject(importInfo);
				}
				else //no import project exists or differences are negligible (work date and note.)
				{
					// Unlike the iTero path, a stored job that differs only in date and notes is
					// saved again, with the warnings blanked. A new order keeps its warnings.
					importInfo.Error = sameExceptDateAndNotes ? "" : warnings;
					ScanImport03_SaveTreatmentAndImportData(treatment, converter, importInfo.Error);
				}
			}
		}

		/// <summary>
		/// Runs in order: create a missing patient, save the job, copy the scan files into job
		/// storage, move the source folder to backup. Each failure posts an error or partial entry
		/// and returns, so a later step runs only after every earlier one has succeeded.
		/// </summary>
		private void ScanImport03_SaveTreatmentAndImportData(Treatment treatment,
			Trios2DentalProjectConverter converter, string parseWarnings)
		{
			// A new ImportInfo, separate from the one built in ImportTriosProject.
			ImportInfo importInfo = new ImportInfo();
			importInfo.ProjectId = converter.TriosProject.InnerOrder.RestorationOrder.OrderInfo.ThreeShapeOrderNo;
			importInfo.OriginProjectPath = converter.TriosProjectDir;
			importInfo.Error = parseWarnings;
			
			Patient patient = treatment.Patient;
			// A patient with PatientId 0 is created under the treatment's practice, and the
			// created patient replaces the one on the treatment.
			if (patient != null && patient.PatientId == 0)
			{
				patient = _model.AddPatient(treatment.Practice, patient.FirstName, patient.LastName,
					out string message);

				if (patient == null)
				{
					message = message ?? "";
					// Adds a flag to the message, e.g. "treatment.Practice==null True", when
					// AddPatient returned null.
					message += "treatment.Practice==null " + (treatment.Practice == null);
					importInfo.Error =
						ConfigBase.Translation.StringFormat("ScanImport03.PatientCreationFailed", message);
					importInfo.ImportState = ImportState.Error;
					TriosNotificationController.AddProject(importInfo);
					return;
				}

				treatment.Patient = patient;
			}

			// The file saver wraps a DB saver. Its result and error text decide whether the import
			// goes on.
			TreatmentSaver treatmentSaver = new FileTreatmentSaver(new DBTreatmentSaver());
			string saveError = "";
			// Both flags are set before Save, so the stored job is saved with them set.
			treatment.ShowCompletenessWarning = true;
			treatment.IsUnread = true;
			bool saveSuccess = treatmentSaver.Save(treatment, out saveError);
			if (!saveSuccess)
			{
				importInfo.Error = ConfigBase.Translation.StringFormat("ScanImport03.JobCreationFailed", saveError);
				importInfo.ImportState = ImportState.Error;
				TriosNotificationController.AddProject(importInfo);
				return;
			}

			importInfo.ProjectState = ProjectState.Normal;
			// Read after Save, so it holds the id Save left on the treatment.
			importInfo.TreatmentId = treatment.RecordId;
			
			string treatmentStoragePath =
				Path.Combine(Config.ApplicationSettings.DataStoragePath, treatment.StoragePath());
			// Example: DataStoragePath D:\Data, StoragePath() "a\b", StorageName() "X" gives
			// D:\Data\a\b\X.dentalProject.
			string dentalProjectFileName = Path.Combine(treatmentStoragePath, treatment.StorageName() + ".dentalProject");

			string transferErrors = "";
			List<string> transferedFiles = new List<string>();
			converter.CopyTriosProjectFilesToDentalProject(dentalProjectFileName, ref transferErrors,
				ref transferedFiles);
			// Any non-empty error text counts as a failed transfer, even when some files were
			// copied. The copied list is recorded either way.
			bool transferFailed = !string.IsNullOrEmpty(transferErrors);
			importInfo.TransferedFiles = transferedFiles;
			importInfo.ProjectPath = treatmentStoragePath;
			if (transferFailed)
			{
				importInfo.ImportState = ImportState.PartiallyImported;
				importInfo.Error = transferErrors;
				// The retry reruns the whole import with immediate practice resolving.
				importInfo.ConflictResolveAction = () =>
				{
					ImportTriosProject(converter.TriosProjectFileName, true);
				};
				TriosNotificationController.AddProject(importInfo);
				return;
			}

			// Backup target is the backup directory plus the TRIOS project id.
			string destDir = Path.Combine(Config.ApplicationSettings.ScanImport03BackupDirForImportedProjects,
				converter.TriosProjectId);
			ScanImport03_BackProjectOrEnqueueOnFail(converter.TriosProjectDir, destDir, importInfo);
		}

		/// <summary>
		/// Moves the source project into backup and always posts the given entry, marked Normal on
		/// success or PartiallyImported with a retry on failure.
		/// </summary>
		private void ScanImport03_BackProjectOrEnqueueOnFail(string sourceFolder, string destFolder,
			ImportInfo tImportInfo)
		{
			string msg = null;
			bool success = false;
			try
			{
				// ReplaceExisting overwrites an existing target, and CopyAllowed lets the move
				// fall back to copy-and-delete, e.g. across volumes.
				Alphaleonis.Win32.Filesystem.Directory.Move(sourceFolder, destFolder,
					Alphaleonis.Win32.Filesystem.MoveOptions.ReplaceExisting |
					Alphaleonis.Win32.Filesystem.MoveOptions.CopyAllowed);
				success = true;
			}
			catch (Exception e)
			{
				msg = ConfigBase.Translation.StringFormat("ScanImport03.OriginalDataBackupFailed",
					sourceFolder, destFolder, DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
			}

			if (!success)
			{
				tImportInfo.ImportState = ImportState.PartiallyImported;
				tImportInfo.Error = msg;
				// The retry calls this method again with the same folders and the same ImportInfo,
				// so only the backup step is repeated.
				tImportInfo.ConflictResolveAction = () =>
				{
					ScanImport03_BackProjectOrEnqueueOnFail(sourceFolder, destFolder, tImportInfo);
				};
			}
			else
			{
				tImportInfo.ImportState = ImportState.Normal;
				// Cleared so an entry that was earlier in a failed state offers no retry once the
				// move succeeds.
				tImportInfo.ConflictResolveAction = null;
			}

			TriosNotificationController.AddProject(tImportInfo);
		}

		#region Itero Controls

		/// <summary>
		/// Returns with a log line when disabled. Unlike TRIOS, only an empty watch dir prevents
		/// setup; the import mode is passed on unchecked.
		/// </summary>
		public void ActivateIteroImporter()
		{
			if (!Config.ApplicationSettings.ScanImport01AutoImportEnabled)
			{
				_logSI01.Info("ScanImport01 is not enabled");
				return;
			}

			IteroNotificationController.Controller = this;

			if (!string.IsNullOrEmpty(Config.ApplicationSettings.ScanImport01WatchDir))
			{
				SetupIteroSystemWatcher();
			}
		}

		private void SetupIteroSystemWatcher()
		{
			var path = Config.ApplicationSettings.ScanImport01WatchDir;
			var mode = Config.ApplicationSettings.ScanImport01WatchDirImportMode;
			try
			{
				_logSI01.InfoFormat("creating ScanImport01 watcher for watch dir '{0}', using import mode {1}", path, mode);
				// Stored in _iteroWatcher, unlike the TRIOS watcher, which stays local.
				_iteroWatcher = IteroSystemWatcherFactory.Instance.GetSystemWatcher(path, mode);
			}
			catch (Exception ex)
			{
				_logSI01.Error("An error occurred creating ScanImport01 watcher", ex);
				SolverenMessageBox.Show(
					ConfigBase.Translation.StringFormat("ScanImport01.AutomaticImportSetupFailed", path,
						mode, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)));
				return;
			}

			// As for TRIOS: a null watcher means no subscription, and removing the handler before
			// adding it keeps one subscription.
			if (_iteroWatcher != null)
			{
				_iteroWatcher.ProjectArrived -= OnIteroProjectArrived;
				_iteroWatcher.ProjectArrived += OnIteroProjectArrived;
				_logSI01.Info("Starting automatic project import...");
				_iteroWatcher.Start();
				_logSI01.Info("automatic project import finished.");
			}
		}

		private void OnIteroProjectArrivedCore(ProjectArrivedEventArgs e)
		{
			_logSI01.DebugFormat("queueing itero project for import: {0}", e.ProjectFileName);
			// Background priority runs the import after pending dispatcher work of higher
			// priority. autoImport is passed as true.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
				new Action(() =>
					{
						ErrorReporting.AddSessionEvent("ScanImport01ProjectArrived(" + e.ProjectFileName + ")");
						ImportIteroProject(e.ProjectFileName,false, true);
					}
				)
			);
		}

		/// <summary>
		/// Builds the state object: PracticeSelector is always set, PracticeCreator only when
		/// resolving immediately.
		/// </summary>
		private void ImportIteroProject(string fileName, bool immediatePracticeResolving = false, bool autoImport = false)
		{
			_logSI01.DebugFormat("importing {0} (immediatePracticeResolving={1}, autoImport={2}", fileName, immediatePracticeResolving, autoImport);
			var stateObject = new ImportStateObjectInfo();
			stateObject.PracticeSelectorDel = PracticeSelector;

			if (immediatePracticeResolving)
			{
				stateObject.PracticeCreatorDel = PracticeCreator;
			}

			stateObject.ImmediatePracticeResolving = immediatePracticeResolving;
			stateObject.AutoImport = autoImport;
			ImportIteroProject(fileName, stateObject);
		}

		/// <summary>
		/// Imports one iTero project with the given state. That state object can be changed here
		/// and reused by a conflict retry.
		/// </summary>
		private void ImportIteroProject(string fileName, ImportStateObjectInfo stateObject)
		{
			ImportInfo importInfo = new ImportInfo();
			// Keeps the path that triggered the import. Retries use it, so in zipped mode they
			// unzip again.
			importInfo.ImportProjectOriginalFullTriggerFileName = fileName;
			// In ZippedFile mode the zip path becomes OriginProjectPath and fileName is replaced
			// by the unzip result. An unzip error posts an entry and stops.
			if (Config.ApplicationSettings.ScanImport01WatchDirImportMode ==
			    ScanImport01ImportMode.ZippedFile)
			{
				try
				{
					importInfo.OriginProjectPath = fileName;
					fileName = iTero2DentalProjectConverter.UnzipIteroProject(fileName);
				}
				catch (Exception e)
				{
					_logSI01.ErrorFormat("Error unzipping Project {0}: {1}", fileName, e);
					importInfo.ImportState = ImportState.Error;
					importInfo.Error = ConfigBase.Translation.StringFormat("ScanImport01.GenericImportError", fileName,
						DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
					IteroNotificationController.AddProject(importInfo);
					return;
				}
			}

			Treatment treatment = null;
			_logSI01.DebugFormat("Creating converter instance for file {0}", fileName);
			iTero2DentalProjectConverter iTeroConverter = new iTero2DentalProjectConverter(fileName,
				Config.ApplicationSettings.iTeroMappingDB,
				stateObject.PracticeSelectorDel, stateObject.PracticeCreatorDel);
			// Work parameters come from the controller's working copy.
			iTeroConverter.EnforcedWorkParamsInfo = _workingCopy.WorkParamsInfo;
			var defaultLab = _model.LabList.FirstOrDefault(l => l.LaboratoryId == 0);
			if (defaultLab == null)
			{
				// A missing default lab (id 0) is only logged. No entry is posted.
				_logSI01.ErrorFormat("could not find default lab with id {0}", 0);
				return;
			}

			ImportStatus importStatus = ImportStatus.None;
			string warnings = "";
			try
			{
				_treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
				treatment = iTeroConverter.Convert(_model, defaultLab, ref importStatus, ref warnings,
					stateObject.PostponeInteraction);
			}
			catch (IteroImportNonUniquePracticeException e)
			{
				ErrorReporting.AddSessionEvent($"ImportIteroProjectNonUniquePracticeException({fileName})");
				importInfo.ImportState = ImportState.Conflict;
				// For a non-unique practice the state object is changed for the retry. The
				// selector is told the practice name and a translated hint, a creator is always
				// set, and interaction is no longer postponed.
				stateObject.ImmediatePracticeResolving = true;
				stateObject.PracticeSelectorDel = (l, lm) =>
				{
					return PracticeSelector(l, lm, e.PracticeName,
						ConfigBase.Translation["ScanImportCommon.NonUniquePractice"]);
				};
				stateObject.PracticeCreatorDel = (l, lm, n, advice) => PracticeCreator(l, lm, n, advice);
				stateObject.PostponeInteraction = false;
				// The retry reuses this changed state object and the original trigger file name.
				importInfo.ConflictResolveAction = () => { ImportIteroProject(importInfo.ImportProjectOriginalFullTriggerFileName, stateObject); };
				importInfo.ProjectId = e.CaseId;
				IteroNotificationController.AddProject(importInfo);
				return;
			}
			catch (Exception e)
			{
				ErrorReporting.AddSessionEvent($"ImportIteroProjectException({fileName}, e={e.Message})");
				importInfo.ImportState = ImportState.Error;
				importInfo.Error = ConfigBase.Translation.StringFormat("ScanImport01.GenericImportError", fileName,
					DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
				_logSI01.ErrorFormat("Error importing project {0}.\r\nError {1}", fileName, e);
				IteroNotificationController.AddProject(importInfo);
				return;
			}
			finally
			{
				_treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
			}

			// With a treatment, the status only decides what is logged: Warning logs the draft
			// message, Succeeded logs any warnings.
			if (treatment != null)
			{
				string iTeroWarning = "";
				switch (importStatus)
				{
					case ImportStatus.Warning:
						iTeroWarning = $"Treatment draft was created from i-Tero file {fileName}. " +
						               $"Some data may not be proceeded and therefore are missing in project:\n{warnings}";
						_logSI01.Warn(iTeroWarning);
						break;
					case ImportStatus.Succeeded:
						break;
				}
				
				if(importStatus == ImportStatus.Succeeded && !string.IsNullOrEmpty(warnings))
				{
					_logSI01.Warn(warnings);
				}
			}
			else
			{
				string iTeroWarning = "";
				switch (importStatus)
				{
					// Without a treatment, a user cancel logs at info level and any other status
					// logs an error. Neither posts an entry.
					case ImportStatus.UserCancel:
						_logSI01.InfoFormat("project conversion aborted for  project {0} by user", fileName);
						return;
					default:
						iTeroWarning = $"An error occurred while creating a project from an iTero project.\r\n" +
						               $"Error details: {warnings}";
						_logSI01.ErrorFormat("project conversion failed for project {0} with message {1}",
							fileName, iTeroWarning ?? "empty");
						return;
				}
			}

			ErrorReporting.AddSessionEvent("Treatment automatically imported using scanimport01");
			// Completed before the duplicate lookup, so the comparison sees the completed data.
			CompleteImportedTreatmentData(treatment);
			importInfo.ProjectId = iTeroConverter.iTeroProject.TreatmentData.CaseId;
			// Filled from the converter only when zipped mode has not already set the zip path.
			if (string.IsNullOrEmpty(importInfo.OriginProjectPath))
			{
				importInfo.OriginProjectPath = iTeroConverter.iTeroProject.ProjectPath;
			}

			var existingTreatment = DAOFactory.TreatmentDAO.GetTreatmentByImportedOrderId(treatment.ImportedOrderId);
			treatment.RecordId = existingTreatment?.RecordId ?? 0;

			var sameExceptDateAndNotes = existingTreatment?.IsSameExceptDateAndNotes(treatment) ?? false;
			// A differing stored job is queued for overwrite confirmation. The retry saves with
			// this same ImportInfo and the autoImport flag.
			if (existingTreatment != null && !existingTreatment.IsSameExceptDateAndNotes(treatment))
			{
				ErrorReporting.AddSessionEvent($"ImportIteroProjectOverwriteExisting({fileName})");
				_logSI01.InfoFormat("ScanImport01 project {0} already exists. Enqueuing for overwrite confirmation",
					iTeroConverter.iTeroProject.ProjectPath);
				importInfo.ImportState = ImportState.Warning;
				importInfo.ConflictResolveAction = () =>
				{
					ScanImport01_SaveTreatmentAndImportData(iTeroConverter, treatment, importInfo,
						stateObject.AutoImport);
				};
				importInfo.ProjectState = ProjectState.Duplicate;
				IteroNotificationController.AddProject(importInfo);
				return;
			}

			// Unlike TRIOS, a stored job that differs only in date and notes drops the import with
			// a log line and no entry.
			if (existingTreatment != null && existingTreatment.IsSameExceptDateAndNotes(treatment))
			{
				ErrorReporting.AddSessionEvent($"ImportIteroProjectIgnoredDueToIsSameExceptDateAndNotes({fileName})");
				_logSI01.InfoFormat("Treatment {0} already exists, aborting import", iTeroConverter.iTeroProject.ProjectPath);
				return;
			}

			ScanImport01_SaveTreatmentAndImportData(iTeroConverter, treatment, importInfo, stateObject.AutoImport);
		}

		#endregion
	}
}
