/*
 * Loads an order into the treatment controller and its view, and keeps the order's watchers and
 * change tracking in step with it. SetCurrentTreatment is the central path: it rejects orders with
 * invalid tooth data, closes open tooth-work dialogs, releases the previous order's watches,
 * clones a working copy, applies the enforced antagonist setting, fills the view from the copy,
 * re-attaches the view's event handlers and starts the conversation and project-folder watches for
 * saved orders. The original object and the working copy are kept side by side. The
 * change-tracking collections survive only when the same order is set again. The remaining members
 * are the project-watcher callback, custom-field presetting, view-bound flags and forwarders for
 * parameter changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Xps.Packaging;
using DentalDB.DentalObjects;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.Views;
using DentalDB.DentalObjects.Controllers;
using DentalDB.Views.Interfaces;
using DentalConfig;
using DentalDB.Utils;
using DentalDB.Import.Common;
using Itenso.Windows.Controls.ListViewLayout;
using DBDentalShareConnector;
using System.Windows.Threading;
using System.Data;
using DentalDB.ToothWorkSelection.Controllers;
using DentalDB.ToothWorkSelection.Views;
using DentalDB.Import.iTero;
using DentalDB.Import.iTero.Model;
using DentalDB.Utils.Duplicate;
using DentalDB.Utils.Filter.WorkTypeParameter;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Utils.Caching;
using DentalDB.ThreeM;
using DentalDB.Trios;
using DentalDB.E4D;
using PdfSharp;
using System.Collections.Concurrent;
using System.Windows.Shapes;
using System.Diagnostics.CodeAnalysis;
using DBDentalShareConnector.Model;
using DentalDB.DentalObjects.Model.Treatment;
using DentalDB.DentalObjects.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent;
using GalaSoft.MvvmLight.Command;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, DentalDB.Import.Common.ITreatmentPresenter, IJobCustomInfoFieldHistoryProvider, DentalConfig.FileFilters.IFilterCustomFunctionHandlerFactory
    {
        /// <summary>
        /// Short name of the treatment parameter that SetCurrentTreatment matches
        /// case-insensitively when the settings enforce an intraoral-scanner antagonist type.
        /// </summary>
        public const string ANTAGONIST_MARKER = "AntagonistType";

        private const char lockDelimiter = '$';

        private ITreatmentView _treatmentView;
        private LabModel _model;
        /// <summary>
        /// The order object as it was set; it is not replaced by the view's values.
        /// </summary>
        private Treatment _currentTreatment;
        /// <summary>
        /// Clone of _currentTreatment from which the view is filled, so the two objects can differ
        /// while the order is open; null when no order is set.
        /// </summary>
        private Treatment _workingCopy;
        /// <summary>
        /// Replaced on each load of a saved order when project-folder watching is enabled; its
        /// ProjectUpdated event feeds _networkShareDentalshareWatcher_ProjectUpdated.
        /// </summary>
        private LocalDentalshareWatcher _networkShareDentalshareWatcher;

        #region Track Changes

        /// <summary>
        /// Change-tracking collections, cleared by ClearModificationsLists whenever a different
        /// order is loaded, but kept when the same order is set again.
        /// </summary>
        private IDictionary<string, object> _changedValues = new Dictionary<string, object>();
        private HashSet<string> _changedTreatmentValues = new HashSet<string>();
        private HashSet<string> _changedCustomInfoValues = new HashSet<string>();

        #endregion

        private bool _launchButtonsEnabled;
        private bool _isImplantPlanningFileAvailable;
        private bool _enableWatchForImplantPlanningFiles;
        private bool _isDentalShareConversationCreationFailedListenenerAttached;

        private bool _isDentalshareSetUp;

        private AProjectFileWatcher<ProjectArrivedEventArgs> _iteroWatcher;
        private DuplicateFilterGroupDescription _duplicateFilterGroups;


        #region implant converter
        private iTeroProject iTeroProject;
        private iTero2DentalProjectConverter iTeroConverter;
        private ThreeM2DentalProjectConverter threeMProjectConverter;
        private Trios2DentalProjectConverter _triosProjectConverter;
        private E4D2DentalProjectConverter _e4dProjectConverter;
        #endregion

        private TreatmentListView _loadTreatmentView;

        private Window ToothWorkDialogWindow;
        private ToothWork _lastToothWork;
        private Action _pendingAction;
        private Action _pendingFollowUpAction;
        private WorkParamsLastAction lastToothWorkAction;
        private WorkFlowStep _currWorkFlowStep;
        private TreatmentMaterialParameterCache _materialParamCache;
        private WorkTypeParameterFilterDefinition _toolTipFilterDefinition;

        #region Properties

        /// <summary>
        /// Storage path, name and practice of a saved, non-imported order as they were at load
        /// time; all three are null for unsaved or imported orders.
        /// </summary>
        protected string OldStorageTreatmentPath { get; set; }

        protected string OldStorageTreamentName { get; set; }

        protected Practice OldPractice { get; set; }

        private bool IsCADDataFileFilterInitialized { get; set; }

        #endregion

        /// <summary>
        /// The setter passes no enforced new marker, so whether the order is new is judged only by
        /// RecordId being 0.
        /// </summary>
        public Treatment CurrentTreatment
        {
            get { return _currentTreatment; }
            set
            {
                SetCurrentTreatment(value, false, false);
            }
        }

        /// <summary>
        /// True only when the setting allows the icon folder and either no order is loaded or the
        /// loaded order does not prohibit disk icons; for example, setting on with an order that
        /// prohibits them gives false.
        /// </summary>
        public bool AllowFallbackForMaterialImageToIconsFolder
        {
            get
            {
                return Config.ApplicationSettings.AllowFallbackToMaterialIconsFromFolder
                    && ((_currentTreatment == null) || (!_currentTreatment.ProhibitUsageOfMaterialIconsFromDisk));
            }
        }

        /// <summary>
        /// Makes value the current order; useEnforcedNewMarker lets the caller decide with
        /// newMarkerValue whether the order counts as new instead of testing RecordId 0. A null
        /// value clears the order and the view's conversations but leaves the production mode
        /// unchanged.
        /// </summary>
        private void SetCurrentTreatment(Treatment value, bool useEnforcedNewMarker, bool newMarkerValue)
        {
            // check for corrupt tooth list:
            if (value != null && value.ToothList != null && value.ToothList.Count > 0 && !value.IsToothDataValid)
            {
                SolverenMessageBox.Show("Invalid data in treatment found. Send the file to your distributor!");
                // Returning here leaves the previous order, its working copy, its dialogs, its
                // watches and the view untouched.
                return;
            }
            // The same order object, or a saved order reloaded with the same RecordId, counts as
            // the same order (two unsaved orders both have RecordId 0). Its pending change
            // tracking and its conversation watch are kept across the reload.
            bool sameTreatment = value != null && _currentTreatment != null && (ReferenceEquals(_currentTreatment, value) || (_currentTreatment.RecordId == value.RecordId && value.RecordId != 0));
            // Iterates over a snapshot array, so closing a form does not run over the dictionary
            // itself; the dictionary is emptied afterwards.
            foreach (var form in _toothWorkFormList.Values.ToArray())
            {
                form.Close();
            }

            _toothWorkFormList.Clear();

            // Watches belong to the outgoing order and are released only when a different order
            // (or null) is set. For a reload of the same record they are kept.
            if (!sameTreatment && _currentTreatment != null)
            {
                if (Config.ApplicationSettings.DentalShareWatchProjectDirForUpdates)
                {
                    var watcher = _networkShareDentalshareWatcher;
                    if (watcher != null)
                    {
                        watcher.ProjectUpdated -= _networkShareDentalshareWatcher_ProjectUpdated;
                        watcher.Stop();
                        watcher = null;
                    }
                }

                // The project watch is keyed by the order's GUID, taken with GetValueOrDefault
                // because ProjectGUID is nullable.
                ConversationManager.Instance.ReleaseProjectWatch(_currentTreatment.ProjectGUID.GetValueOrDefault());
            }

            if (value != null)
            {

                // The production mode follows the order: with teeth it is MultiDie or Normal from
                // IsMultiDieTreatment. An order without teeth whose practice has PracticeId
                // int.MaxValue forces MultiDie. Any other order without teeth keeps the previous
                // mode.
                if (value.ToothList != null && value.ToothList.Count > 0)
                {
                    CurrentProductionMode = (value.IsMultiDieTreatment) ? ProductionModes.MultiDie : ProductionModes.Normal;
                    _treatmentView.ProductionMode = CurrentProductionMode;
                }
                else if (value.Practice != null && value.Practice.PracticeId == int.MaxValue)
                {
                    CurrentProductionMode = ProductionModes.MultiDie;
                    _treatmentView.ProductionMode = CurrentProductionMode;
                }
            }
            _currentTreatment = value;

            // The working copy and implant-planning watch path are reset first, so a null value
            // leaves both empty.
            _workingCopy = null;
            _implantPlanningFileSystemWatcher.Path = null;
            if (value != null)
            {
                // Newness decides persistence flags and defaults below. For example, without an
                // enforced marker, RecordId 0 gives cloneIsNew true, so parameters get IsPersisted
                // false and the enforced antagonist value is written into ValueString.
                bool cloneIsNew = useEnforcedNewMarker ? newMarkerValue : _currentTreatment.RecordId == 0;

                // create a working copy
                _workingCopy = (Treatment)value.Clone();

                // ensure all items have a WPI if they didn't get one 
                if(cloneIsNew && _currentTreatment.WorkParamsInfo == null)
                {
                    // The clone was made before this point, so the same default instance is
                    // assigned to both objects and each recomputes its work parameters.
                    var defaultWpi = WorkParamsInfo.GetDefaultCopy();
                    _currentTreatment.WorkParamsInfo = defaultWpi;
                    _currentTreatment.UpdateWorkParams();
                    _workingCopy.WorkParamsInfo = defaultWpi;
                    _workingCopy.UpdateWorkParams();
                }

                // Both parameter lists get the same treatment because the clone was taken before
                // this step. EnforcedValueString is always set when enforcement is on, but
                // ValueString is overwritten only for new orders, so saved orders keep their
                // stored antagonist value.
                foreach (var tparPair in _currentTreatment.TreatmentParameterList)
                {
                    tparPair.IsPersisted = !cloneIsNew;
                    if (Config.ApplicationSettings.IsIntraoralScannerAntagonistTypeEnforced && ANTAGONIST_MARKER.Equals(tparPair.ShortName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        tparPair.EnforcedValueString = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
                        if (cloneIsNew)
                        {
                            tparPair.ValueString = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
                        }
                    }
                }

                foreach (var tparPair in _workingCopy.TreatmentParameterList)
                {
                    tparPair.IsPersisted = !cloneIsNew;
                    if (Config.ApplicationSettings.IsIntraoralScannerAntagonistTypeEnforced && ANTAGONIST_MARKER.Equals(tparPair.ShortName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        tparPair.EnforcedValueString = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
                        if (cloneIsNew)
                        {
                            tparPair.ValueString = Config.ApplicationSettings.EnforcedIntraoralScannerAntagonistType;
                        }
                    }
                }

                // The implant-planning folder is watched only for saved orders and only while
                // EnableWatchForImplantPlanningFiles is on at load time.
                if (!cloneIsNew && EnableWatchForImplantPlanningFiles)
                {
                    _implantPlanningFileSystemWatcher.Path = _currentTreatment.GetProjectAbsolutePath();
                }
            }

            // The storage location is recorded from the freshly cloned copy, before any edit
            // reaches it, and only for saved orders that were not imported.
            if (_workingCopy != null
                && !_workingCopy.IsImported
               && _workingCopy.RecordId != 0)
            {
                OldStorageTreatmentPath = _workingCopy.StoragePath();
                OldStorageTreamentName = _workingCopy.StorageName();
                OldPractice = _workingCopy.Practice;
            }
            else
            {
                OldStorageTreatmentPath = null;
                OldStorageTreamentName = null;
                OldPractice = null;
            }

            // Every load restarts the workflow at customer selection; SuggestWorkFlowStep at the
            // end may move it on.
            CurrentWorkFlowStep = WorkFlowStep.SelectCustomer;
            
            if (value != null)
            {
                // Handlers are detached before the view is filled so events raised while it is
                // filled do not reach them. Re-attaching afterwards also keeps exactly one
                // subscription each, however often an order is set.
                _treatmentView.TreatmentTextualParameterValueChanged -= TreatmentView_TreatmentTextualParameterValueChanged;
                _treatmentView.PropertyChanged -= TreatmentView_PropertyChanged;
                _treatmentView.ConnectorClicked -= _treatmentView_ConnectorClicked;
                _treatmentView.CustomInfoFieldValueChanged -= _treatmentView_CustomInfoFieldValueChanged;
                _treatmentView.ClearToothWork();
                _treatmentView.IsTreatmentLocallyImported = _workingCopy.IsLocallyImported;
                _treatmentView.IsTreatmentDentalShareImported = _workingCopy.IsImportedFromDentalShare;
                _treatmentView.Date = _workingCopy.Date;
                _treatmentView.Practice = _workingCopy.Practice;
                _treatmentView.Patient = _workingCopy.Patient;
                _treatmentView.Technician = _workingCopy.Technician;
                _treatmentView.TrayNo = _workingCopy.TrayNo;
                _treatmentView.Notes = _workingCopy.Notes;                
                _treatmentView.ProjectUniqueId = _workingCopy.ProjectUniqueId;
                _treatmentView.WorkParamsInfo = _workingCopy.WorkParamsInfo;

                _treatmentView.SetToothWorkList(_workingCopy.ToothList);
                _treatmentView.SetTextualTreatmentParameters(_workingCopy.TreatmentParameterList, _workingCopy.WorkInBothJaw());

                // The history manager is updated before the preset, which asks this controller, as
                // history provider, for last-used values.
                UpdateHistoryManager(this.CurrentWorkParamsInfo, _workingCopy.CustomInfoFieldList);
                PresetCustomInfoFieldList(_workingCopy, this);

                // The fields are passed to the view after presetting, so it shows the preset
                // values.
                _treatmentView.SetCustomInfoFields(_workingCopy.CustomInfoFieldList, this);

                _treatmentView.TreatmentTextualParameterValueChanged += TreatmentView_TreatmentTextualParameterValueChanged;
                _treatmentView.CustomInfoFieldValueChanged += _treatmentView_CustomInfoFieldValueChanged;
                _treatmentView.PropertyChanged += TreatmentView_PropertyChanged;
                _treatmentView.ConnectorClicked += _treatmentView_ConnectorClicked;

                // Conversations and the project-folder watcher exist only for saved orders; an
                // unsaved order shows no conversations.
                if (_workingCopy.RecordId != 0)
                {
                    UpdateDentalshareConversations(_workingCopy);

                    if (Config.ApplicationSettings.DentalShareWatchProjectDirForUpdates)
                    {
                        // A new watcher is created on every call for a saved order. When the same
                        // record is set again, the earlier watcher was not stopped above, so it is
                        // stopped here.
                        if (_networkShareDentalshareWatcher != null)
                        {
                            _networkShareDentalshareWatcher.ProjectUpdated -= _networkShareDentalshareWatcher_ProjectUpdated;
                            _networkShareDentalshareWatcher.Stop();
                        }
                        _networkShareDentalshareWatcher = new LocalDentalshareWatcher(_workingCopy.GetProjectAbsolutePath());
                        _networkShareDentalshareWatcher.ProjectUpdated += _networkShareDentalshareWatcher_ProjectUpdated;
                        _networkShareDentalshareWatcher.Start();
                    }
                }
                else
                {
                    _treatmentView.SetDentalshareConversations(null);
                }
            }
            else
            {
                _treatmentView.SetDentalshareConversations(null);
            }

            // Pending edits are discarded only when the order changed; reloading the same order
            // keeps them.
            if (!sameTreatment)
            {
                ClearModificationsLists();
            }

            SuggestWorkFlowStep(_treatmentView);
        }

        /// <summary>
        /// Handles a project update from the watcher. A call from another thread is posted to the
        /// UI dispatcher with BeginInvoke and returns at once. Nothing happens when the application
        /// or dispatcher is gone or shutting down, the metadata does not load, or no order is
        /// current. The conversation is added for whichever order is current when the posted call
        /// runs.
        /// </summary>
        private void _networkShareDentalshareWatcher_ProjectUpdated(string transferMetadataFile)
        {
            var app = Application.Current;
            if (app == null)
            {
                return;
            }
            var dispatcher = app.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return;
            }
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action<string>(_networkShareDentalshareWatcher_ProjectUpdated), transferMetadataFile);
                return;
            }
            var transferInfo = DentalshareTransferMetadata.Load(transferMetadataFile);
            if (transferInfo == null)
            {
                return;
            }

            Treatment treatment = CurrentTreatment;
            if (treatment == null)
            {
                return;
            }
            ConversationManager.Instance.AddOrCreateConversation(transferInfo, treatment.GetProjectAbsolutePath(), treatment.GetProjectId(), false);
        }

        /// <summary>
        /// For unsaved orders only, each custom field that keeps history and uses the last entered
        /// value as default gets that value. A null last value leaves the field's current value in
        /// place.
        /// </summary>
        private static void PresetCustomInfoFieldList(Treatment treatment, IJobCustomInfoFieldHistoryProvider historyProvider)
        {
            if (treatment == null)
            {
                return;
            }

            var list = treatment.CustomInfoFieldList;
            if (list != null && historyProvider != null && treatment.RecordId == 0)
            {
                foreach (var vcfi in list)
                {
                    var cfi = vcfi.Field;
                    if (cfi != null && cfi.KeepHistory && cfi.UseLastEnteredAsDefaultValue)
                    {
                        var val = historyProvider.GetLastUsedValue(vcfi.Field);
                        if (val != null)
                        {
                            vcfi.Value = val;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads Practice.Laboratory without null checks; SetCurrentTreatment calls it only for
        /// saved orders. The lab name is passed only for a dentalshare lab, otherwise null.
        /// </summary>
        private void UpdateDentalshareConversations(Treatment treatment)
        {
            var projectPath = treatment.GetProjectAbsolutePath();
            bool isDentalShareLab = treatment.Practice.Laboratory.IsDentalShareLab();
            string dentalShareLabName = isDentalShareLab ? treatment.Practice.Laboratory.LaboratoryName : null;
            _treatmentView.SetDentalshareConversations(
                ConversationManager.Instance.GetConversations(treatment.ProjectGUID.GetValueOrDefault(),
                        projectPath, treatment.GetProjectId(), dentalShareLabName));
        }

        /// <summary>
        /// Empties all six change-tracking collections, including the textual parameter caches, so
        /// no edits carry over to another order.
        /// </summary>
        private void ClearModificationsLists()
        {
            _changedValues.Clear();
            _changedTreatmentValues.Clear();
            _changedCustomInfoValues.Clear();
            _uncommittedChangesTextual.Clear();
            _uncommittedChangesDependentTextual.Clear();
            _projectTextualParameterCache.Clear();
        }

        /// <summary>
        /// Enabling pushes the order's project path and id to the view, disabling clears them. With
        /// no order loaded the view is left alone, but the flag is still stored and the change
        /// raised.
        /// </summary>
        public bool CanClickLaunchButton
        {
            get
            {
                return _launchButtonsEnabled;
            }
            set
            {
                if (_currentTreatment != null)
                {
                    if (value)
                    {
                        _treatmentView.SetProjectFileSystemInfo(_currentTreatment.GetProjectAbsolutePath(), _currentTreatment.GetProjectId());
                    }
                    else
                    {
                        _treatmentView.SetProjectFileSystemInfo(null, null);
                    }
                }

                _launchButtonsEnabled = value;
                OnPropertyChanged("CanClickLaunchButton");
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bound controls update when a planning file appears or
        /// disappears.
        /// </summary>
        public bool IsImplantPlanningFileAvailable
        {
            get
            {
                return _isImplantPlanningFileAvailable;
            }
            set
            {
                _isImplantPlanningFileAvailable = value;
                OnPropertyChanged("IsImplantPlanningFileAvailable");
            }
        }

        /// <summary>
        /// Raises no change notification; SetCurrentTreatment reads it, so a new value takes effect
        /// at the next order load.
        /// </summary>
        public bool EnableWatchForImplantPlanningFiles
        {
            get
            {
                return _enableWatchForImplantPlanningFiles;
            }
            set
            {
                _enableWatchForImplantPlanningFiles = value;
            }
        }

        /// <summary>
        /// Forwards a numeric parameter change to the tooth-work form notification with the same
        /// arguments.
        /// </summary>
        public void NotifyNumericParameterValueChanged(Practice practice, DentalDB.Base.WorkParameters.Model.WorkType wt, DentalDB.Base.WorkParameters.Model.Materials.Material m, string numParamShortName, double newValue, double defaultValue)
        {
            NotifyToothWorkForm(practice, wt, m, numParamShortName, newValue, defaultValue);
        }

        /// <summary>
        /// Forwards a textual parameter change to the textual tooth-work form notification.
        /// </summary>
        public void NotifyTextualParameterValueChanged(Practice practice, DentalDB.Base.WorkParameters.Model.WorkType wt, DentalDB.Base.WorkParameters.Model.Materials.Material m, TextualParameter parameter, ParamTextValue newValue, ParamTextValue defaultValue)
        {
            NotifyToothWorkFormTextual(practice, wt, m, parameter, newValue, defaultValue);
        }

        /// <summary>
        /// Forwards a dependent textual parameter change, with its base value, to the matching
        /// tooth-work form notification.
        /// </summary>
        public void NotifyDependentTextualParameterValueChanged(Practice practice, DentalDB.Base.WorkParameters.Model.WorkType workType, DentalDB.Base.WorkParameters.Model.Materials.Material material, DependentTextualParameter textParam, ParamTextValue baseValue, string newValue, string defaultValue)
        {
            NotifyToothWorkFormDependentTextual(practice, workType, material, textParam, baseValue, newValue, defaultValue);
        }
    }
}
