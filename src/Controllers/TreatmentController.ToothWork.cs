/*
 * Handles the per-tooth work (restoration) part of the treatment controller: opening one editing
 * form per tooth or die, copying, repeating and clearing tooth work in the working copy, building
 * a new ToothWork from a work definition, and releasing the treatment's database lock. Clicks go
 * through ToothOrDieClicked, which registers each form in _toothWorkFormList; CloseToothWorkForm
 * removes it and records the form's last action. ProceedToothWorkModifications then replays that
 * action on a single tooth or a range. That replay depends on the shared fields
 * LastModifiedToothId, _lastToothWork and lastToothWorkAction, which CopyToothWork and
 * ClearToothWork also update. Parameter values come from the definition's defaults, overridden by
 * persisted and current custom definitions.
 */
using System;
using System.Collections.Generic;
using log4net;
using DentalConfig.FileFilters;
using DentalDB.Import.Common;
using DentalDB.Views.Interfaces;
using Itenso.Windows.Controls.ListViewLayout;
using System.Windows;
using System.Windows.Forms;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.ToothWorkSelection;
using WPFToothSelectionControlv2;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DentalObjects.Controllers;
using DentalDB.ToothWorkSelection.Views;
using System.Windows.Input;
using DentalConfig;
using DentalDB.ToothWorkSelection.Controllers;
using System.ComponentModel;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.Utils;

using MaterialParameter = DentalDB.Base.WorkParameters.Model.Materials.MaterialParameter;
using solverenScanManager;

namespace DentalDB.Controllers
{
    public partial class TreatmentController : AbstractController, IToothWorkSelectionController, ITreatmentPresenter,
        IJobCustomInfoFieldHistoryProvider, IFilterCustomFunctionHandlerFactory
    {
        internal void ReleaseLock()
        {
            // A RecordId of 0 marks a treatment that has no database row, so there is no lock to
            // clear.
            if (CurrentTreatment != null && CurrentTreatment.RecordId != 0)
            {
                var session = HibernateUtil.Instance.GetSession();
                NHibernate.ITransaction tran = null;
                try
                {
                    tran = session.BeginTransaction();
                    // The lock is released by writing an empty string into the lockedby column
                    // through a raw SQL update inside its own transaction.
                    var query = session.CreateSQLQuery("Update Treatment set lockedby=:lockedBy where treatment_id=:id");
                    query.SetString("lockedBy", "");
                    query.SetInt64("id", CurrentTreatment.RecordId);
                    query.ExecuteUpdate();
                    tran.Commit();

                }
                catch (Exception e)
                {
                    // On failure the transaction is rolled back if it was started, and the error
                    // is reported rather than rethrown. The finally block closes the session on
                    // both paths.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    DentalConfig.ErrorReporting.HandleException(e);
                }
                finally
                {
                    HibernateUtil.Instance.CloseSession();
                }
            }
        }

        /// <summary>
        /// Lock owner string stored in lockedby: the machine and user from LockName, then
        /// lockDelimiter, then uniqueId. GetLockName takes the text before the first delimiter back
        /// out of it.
        /// </summary>
        private string LockId
        {
            get
            {
                return LockName + lockDelimiter + uniqueId ;
            }
        }

        

        private string LockName
        {
            get
            {
                return Environment.MachineName + "\\" + Environment.UserName;
            }
        }

        /// <summary>
        /// Splits on lockDelimiter and keeps the first piece. For a value built by LockId this
        /// gives the LockName part. A value without the delimiter comes back whole, and an empty
        /// value comes back empty.
        /// </summary>
        internal string GetLockName(string lockedBy)
        {
            return lockedBy.Split(lockDelimiter)[0];
        }

        public void ToothClicked(WPFToothSelectionControlv2.ToothEventArgs e)
        {
            string toothId = e.ToothNumber.ToString();
            // The stored id is the raw tooth number, while the label passed on is the display form
            // from I18nProvider. Only tooth clicks raise RestorationSelectionDialogOpened;
            // DieClicked does not.
            ToothOrDieClicked(toothId, I18nProvider.GetToothNumberForDisplay(e.ToothNumber));
            OnRestorationSelectionDialogOpened();
        }

        public void DieClicked(MultiDiePlugin.Common.DieEventArgs e)
        {
            // Dies use the same path as teeth with fromMultidie set, so the form is put into
            // multi-die mode.
            ToothOrDieClicked(e.DieNumber.ToString(), e.DieLabel, true);
        }

        private void ToothOrDieClicked(string toothId, string toothLabel, bool fromMultidie = false)
        {
            // A form is already registered for this tooth or die, so none is opened. The tooth is
            // re-marked if its form is present. If marking throws, or the entry holds null, the
            // user gets the in-use message instead.
            if (_toothWorkFormList.ContainsKey(toothId))
            {
                var toothWP = _toothWorkFormList[toothId];
                if (toothWP != null)
                {
                    try
                    {
                        _treatmentView.MarkTooth(toothId);
                    }
                    catch
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Messages.ToothWork.InUse"]);
                    }
                }
                else
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Messages.ToothWork.InUse"]);
                }
                return;
            }

            //close opened other dialogs
            List<ToothWorkParams> list = new List<ToothWorkParams>(_toothWorkFormList.Values);
            // The values are copied to a list first because the dictionary must not change while
            // its own Values are being enumerated. CloseToothWorkForm removes entries from it.
            foreach (var item in list)
            {
                item.Close();
            }

            ToothWork workItem;
            ToothWorkParams toothWorkLaunch;

            // Existing work opens in the form with the working copy's read-only flag, but
            // AllowEditingWhenReadOnly still lets it be edited. A tooth without work gets a blank
            // form and is marked in the view right away.
            if (_workingCopy != null && _workingCopy.ContainsToothWork(toothId))
            {
                workItem = _workingCopy.GetToothWork(toothId);
                toothWorkLaunch = new ToothWorkParams(_workingCopy.WorkParamsInfo, _treatmentView.Practice, workItem,toothLabel, _workingCopy.IsReadOnly)
                {
                    AllowEditingWhenReadOnly = true
                };
            }
            else
            {
                toothWorkLaunch = new ToothWorkParams(_workingCopy.WorkParamsInfo, _treatmentView.Practice, toothId, toothLabel);
                _treatmentView.MarkTooth(toothId);
            }

            toothWorkLaunch.IsMultidieMode = fromMultidie;
            toothWorkLaunch.Controller = this;
            // The form is registered before the window is shown, so
            // IsRestorationSelectionDialogOpen is already true while it opens. A second click on
            // the same id takes the early-return branch above.
            _toothWorkFormList.Add(toothId, toothWorkLaunch);
            // Shown modeless (ShowAsDialog false) and transparent, without hiding the main view.
            // The returned window can be null, hence the check before subscribing.
            ToothWorkDialogWindow = SetDialog(toothWorkLaunch, false, false, true);
            if (ToothWorkDialogWindow != null)
            {
                ToothWorkDialogWindow.Closed += ToothWorkDialogWindow_Closed;
                DentalGUIHelper.MaximizeBehavior.SetStayMaximized(ToothWorkDialogWindow, true);
            }
        }

        /// <summary>
        /// Unsubscribes and drops the reference, so the handler does not keep the closed window
        /// alive and a later window is not mixed up with it.
        /// </summary>
        private void ToothWorkDialogWindow_Closed(object sender, EventArgs e)
        {
            if (ToothWorkDialogWindow != null)
            {
                ToothWorkDialogWindow.Closed -= ToothWorkDialogWindow_Closed;
                ToothWorkDialogWindow = null;
            }
        }

        private System.Windows.Window SetDialog(IDentalToolWindowConfirmOrRequestClosing dialog,
            bool HideMainView = false, bool ShowAsDialog = true,
            bool MakeTransparent = false)
        {
            return DialogHelper.ShowDialog(dialog,_treatmentView,HideMainView, ShowAsDialog, MakeTransparent);
        }

        /// <summary>
        /// Assigning through this property never suppresses the repeat hint; CopyToothWork calls
        /// SetLastToothWork directly with suppressHint true instead.
        /// </summary>
        private ToothWork LastToothWork
        {
            get
            {
                return _lastToothWork;
            }
            set
            {
                SetLastToothWork(value, false);
            }
        }

        void SetLastToothWork(ToothWork lastToothWork, bool suppressHint)
        {
            // The hint appears only when the new work repeats the previous work type and material.
            // It is skipped when suppressed or when Control or Shift is the modifier held.
            if (_lastToothWork != null && lastToothWork != null &&
                _lastToothWork.WorkTypeString == lastToothWork.WorkTypeString &&
                _lastToothWork.MaterialString == lastToothWork.MaterialString
                && !suppressHint &&
                Keyboard.Modifiers != ModifierKeys.Control &&
                Keyboard.Modifiers != ModifierKeys.Shift)
            {
                DentalGUIHelper.SolverenNotification.Show("UsePreviousToothDefinitionTip", "HotkeyTip");
            }

            _lastToothWork = lastToothWork;
            
            // A null value clears the last work but leaves LastModifiedToothId unchanged.
            if (_lastToothWork != null)
            {
                LastModifiedToothId = _lastToothWork.ToothId;
            }
        }

        private string LastModifiedToothId { get; set; }

        /// <summary>
        /// Replays the last form action from LastModifiedToothId. With SINGLE only the clicked
        /// tooth is affected. With RANGE it covers the teeth Jaw.TeethRange gives between the two
        /// ids, without the source tooth. Any other range value leaves the list empty, so nothing
        /// happens.
        /// </summary>
        internal void ProceedToothWorkModifications(string toothId, TreatmentController.CopyRange cpRange)
        {
            // Without a last modified tooth there is no source to repeat from.
            if (LastModifiedToothId == null)
            {
                return;
            }

            List<string> teeth = new List<string>();

            if (cpRange == CopyRange.SINGLE)
            {
                teeth.Add(toothId);
            }
            else if (cpRange == CopyRange.RANGE)
            {
                teeth = ToothWorkSelection.Jaw.TeethRange(LastModifiedToothId, toothId);
                // The source tooth is removed so its own work is not overwritten by a copy of
                // itself.
                teeth.Remove(LastModifiedToothId);
            }

            foreach (var v in teeth)
            {
                switch(lastToothWorkAction)
                {
                    case WorkParamsLastAction.makeWork:
                        if (LastToothWork != null)
                        {
                            // Each target gets its own clone. The mesial connector and old-work
                            // flag are reset because they describe the source tooth's situation,
                            // and the id is pointed at the target tooth.
                            ToothWork tw = (ToothWork)LastToothWork.Clone();
                            tw.MesialConnector = false;
                            tw.IsOldWork = false;
                            tw.ToothId = v;
                            ToothWorkSelected(tw);
                        }
                    break;
                    case WorkParamsLastAction.clearTooth:
                        ClearToothWork(v);
                    break;
                    // Any other action resets the repeat state. Later iterations still run but hit
                    // the same case.
                    default:
                        LastModifiedToothId = null;
                        LastToothWork = null;
                    break;
                }
            }
        }

        public bool TreatmentContainsWorkForTooth(string toothId)
        {
            return _workingCopy.ContainsToothWork(toothId);
        }

        protected internal ToothWork ToothWorkForTooth(int ToothId)
        {
            return _workingCopy.GetToothWork(ToothId.ToString());
        }
        protected internal ToothWork ToothWorkForTooth(string toothId)
        {
            return _workingCopy.GetToothWork(toothId);
        }

        internal void ClearToothWork(int toothId)
        {
            ClearToothWork(toothId.ToString());
        }

        public void ClearToothWork(string toothId)
        {
            if (_workingCopy.ContainsToothWork(toothId))
            {
                LastModifiedToothId = toothId;
                _treatmentView.ClearToothWork(toothId);
                _workingCopy.RemoveToothWork(toothId);
                // The launch button stays enabled only while the current treatment still lists
                // teeth and has no unsaved changes. The workflow hint and the both-jaws flag are
                // recomputed after the removal.
                CanClickLaunchButton = _currentTreatment.ToothList.Count > 0 && !TreatmentHasUnsavedChanges();
                SuggestWorkFlowStep(_treatmentView);
                _treatmentView.BothJawsHasReconstructions = _workingCopy.WorkInBothJaw();
            }
        }

        public bool IsRestorationSelectionDialogOpen
        {
            // True while any tooth form is registered; CloseToothWorkForm is what removes entries.
            get { return _toothWorkFormList.Count > 0; }
        }

        public event Action RestorationSelectionDialogOpened;
        public event Action RestorationSelectionDialogClosed;

        protected void OnRestorationSelectionDialogOpened()
        {
            if (RestorationSelectionDialogOpened != null)
            {
                RestorationSelectionDialogOpened();
            }
        }
        protected void OnRestorationSelectionDialogClosed()
        {
            if (RestorationSelectionDialogClosed != null)
            {
                RestorationSelectionDialogClosed();
            }
        }

        /// <summary>
        /// Returns whether anything changed. Drag and drop is refused on a read-only working copy,
        /// while other callers may still copy. lastToothWorkAction is only updated on a true
        /// result.
        /// </summary>
        public bool CopyToothWork(string toothIdFrom, string toothIdTo, bool isDragDrop)
        {
            if (isDragDrop && _workingCopy.IsReadOnly)
            {
                return false;
            }

            ToothWork fromWork = ToothWorkForTooth(toothIdFrom);
            ToothWork toWork = ToothWorkForTooth(toothIdTo);

            // An empty source means the target is cleared. Dropping an empty tooth on an empty
            // tooth changes nothing and returns false.
            if (fromWork == null)
            {
                if (toWork == null)
                {
                    return false;
                }
                else
                {
                    ClearToothWork(toothIdTo);
                }
                lastToothWorkAction = WorkParamsLastAction.clearTooth;
                return true;
            }
            else
            {
                if (toWork != null)
                {
                    //workaround to avoid overwriting the tooth with itself
                    if (Object.ReferenceEquals(toWork, fromWork) ||
                        string.Equals(toWork.ToothId, fromWork.ToothId))
                    {
                        return false;
                    }
                }

                //do not directly use fromWork because changes on a copy
                ToothWork twCopy = (ToothWork)fromWork.Clone();
                twCopy.MesialConnector = false;
                twCopy.IsOldWork = false;
                twCopy.ToothId = toothIdTo;
                ToothWorkSelected(twCopy, true);

                toWork = ToothWorkForTooth(toothIdTo);
                SetLastToothWork(toWork, true);
                LastModifiedToothId = toothIdTo; //contraintuitive!?
                lastToothWorkAction = WorkParamsLastAction.makeWork;
                _lastToothWork = toWork;
            }
            return true;
        }

        /// <summary>
        /// The action recorded here is what ProceedToothWorkModifications later replays. The form
        /// is unregistered, the closed event fires, and focus returns to the main window.
        /// </summary>
        public void CloseToothWorkForm(string toothId, WorkParamsLastAction action)
        {
            lastToothWorkAction = action;
            _treatmentView.UnmarkTooth(toothId);
            _toothWorkFormList.Remove(toothId);
            OnRestorationSelectionDialogClosed();
            
            System.Windows.Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Precedence is the definition default, then the persisted custom definition, then the
        /// current custom definition, each replacing the result only when its value differs from
        /// the default. Example: default 0.5, persisted 0.6, current 0.7 gives 0.7. If the current
        /// value equals the default 0.5, the persisted 0.6 stands.
        /// </summary>
        public double? GetValueForNumParam(NumericWorkTypeParameter wdParam, WorkDefinition wd, Practice practice)
        {
            CustomWorkDefinition cwd = null;
            UsePersistedCWDCacheOf(practice);
            // Persisted definitions are cached per WorkDefinition after the first DAO query. A
            // null result is cached as well, so a missing definition is not queried again.
            if(!_persistedCWDCache.ContainsKey(wd))
            {
                _persistedCWDCache[wd] = DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition(wd.WorkType.ShortName, wd.Material.ShortName, practice);
            }
            cwd = _persistedCWDCache[wd];
            CustomWorkDefinition custom = GetCustomDefinition(practice, wd.WorkType, wd.Material);
            double? res = wdParam.Value;

            #region Old custom work Values

            if (cwd != null)
            {
                AToothWorkParameter pers = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, cwd.ParamList);
                if (pers != null)
                {
                    if (!wdParam.Value.Equals((double?)pers.Value))
                    {
                        res = (double?)pers.Value;
                    }
                }
            }

            #endregion

            #region Actual Custom Work Values

            if (custom != null)
            {
                AToothWorkParameter p = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, custom.ParamList);

                if (p != null && !p.Value.Equals(wdParam.Value))
                {
                    res = (double?)p.Value;
                }
            }

            #endregion
            return res;
        }

        /// <summary>
        /// Same precedence and caching as the numeric overload, for enumerated numeric parameters
        /// whose default is read through wdParam.Value.Value.
        /// </summary>
        public double? GetValueForNumParam(NumericEnumWorkTypeParameter wdParam, WorkDefinition wd, Practice practice)
        {
            CustomWorkDefinition cwd = null;
            UsePersistedCWDCacheOf(practice);
            if (!_persistedCWDCache.ContainsKey(wd))
            {
                _persistedCWDCache[wd] = DAOFactory.CustomWorkDefinitionDAO.GetCustomWorkDefinition(wd.WorkType.ShortName, wd.Material.ShortName, practice);
            }
            cwd = _persistedCWDCache[wd];
            CustomWorkDefinition custom = GetCustomDefinition(practice, wd.WorkType, wd.Material);
            double? res = wdParam.Value.Value;

            #region Old custom work Values

            if (cwd != null)
            {
                var p = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, cwd.ParamList);
                if (p != null && !wdParam.Value.Equals((double?)p.Value))
                {
                    res = (double?)p.Value;
                }
            }

            #endregion

            #region Actual Custom Work Values

            if (custom != null)
            {
                AToothWorkParameter p = CustomWorkDefinition.FindNumericParameter(wdParam.ShortName, custom.ParamList);
                if (p != null && !p.Value.Equals(wdParam.Value.Value))
                {
                    res = (double?)p.Value;
                }
            }

            #endregion
            return res;
        }

        /// <summary>
        /// A current custom value that differs from the default wins. An uncommitted client change
        /// for the same parameter then overrides both.
        /// </summary>
        public ParamTextValue GetValueForTextParam(TextualWorkTypeParameter wdParam, WorkDefinition wd, Practice p)
        {
            CustomWorkDefinition custom = GetCustomDefinition(p, wd.WorkType, wd.Material);
            ParamTextValue res = wdParam.Value;
            
            #region Custom

            if (custom != null)
            {
                AToothWorkParameter dcwP = null;

                dcwP = CustomWorkDefinition.FindTextualParameter(wdParam.ShortName, custom.ParamList);
                if (dcwP != null && !dcwP.Value.Equals(wdParam.Value))
                {
                    res = dcwP.Value as ParamTextValue;
                }

            }

            #endregion

            #region Custom Before J.1.010
            // Key form: work type short name, material short name and parameter short name joined
            // by "$$". With A, B and C the key is "A$$B$$C".
            string propName = wd.WorkType.ShortName + "$$" + wd.Material.ShortName + "$$" + wdParam.ShortName;
            if (GetUncommittedDefaultClientChangesTextual(p).ContainsKey(propName))
            {
                res = GetUncommittedDefaultClientChangesTextual(p)[propName];
            }
            #endregion

            return res;
        }

        private Base.WorkParameters.DAO.DAOFactory CurrentWorkParamsDAOFactory
        {
            get
            {
                // A new factory is created on every access from the working copy's current
                // WorkParamsInfo, so it follows that info if the working copy's info changes.
                return Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(_workingCopy.WorkParamsInfo);
            }
        }

        private void AskAndUpdateWorkParamsIfRequiredCore(DataAccess.Model.Treatment.Treatment treatment, WorkParamsInfo wpInfo)
        {
            // Index 0 is the first button, Update. Any other answer leaves the treatment and its
            // work parameters as they are.
            int choice = MultiMessageBox.Show("DentalDB.Treatment.MaterialConfiguration.OldVersion", new string[] { "DentalDB.Treatment.MaterialConfiguration.OldVersion.Update", "DentalDB.Treatment.MaterialConfiguration.OldVersion.Cancel" });
            if (choice == 0)
            {
                //Update to newer version
                MaterialConfigurationSwitcher switchMC = new MaterialConfigurationSwitcher();
                WorkParamsInfo newWPInfo = switchMC.SwitchMaterialConfiguration(treatment,(IDieIdToDieDisplayIdConverter)_treatmentView, wpInfo);
                // A null result from the switcher means nothing is saved and CurrentTreatment is
                // not replaced.
                if (newWPInfo != null)
                {
                    DBTreatmentSaver persitsTS = new DBTreatmentSaver();
                    FileTreatmentSaver filesTS = new FileTreatmentSaver(persitsTS);
                    //Save the treatment content:
                    WorkParamsInfo workParamsInfo = treatment.WorkParamsInfo;
                    if (workParamsInfo != null)
                    {
                        // The treatment gets a clone of its own WorkParamsInfo before
                        // UpdateWorkParams, so the update works on a separate instance.
                        treatment.WorkParamsInfo = (WorkParamsInfo)workParamsInfo.Clone();
                        treatment.UpdateWorkParams();
                    }

                    // Saved through a file saver built around a database saver, then made the
                    // current treatment.
                    SaveTreatment(treatment, false, filesTS);

                    CurrentTreatment = treatment;
                }
            }
        }

        /// <summary>
        /// Builds a ToothWork for one tooth holding every numeric, enumerated numeric and textual
        /// parameter of the definition. Each value is resolved by the GetValueFor methods above.
        /// Each material parameter is added with its default value.
        /// </summary>
        private ToothWork CreateToothWorkFromWorkDefinition(string toothId, WorkDefinition wd, Practice practice)
        {
            if (toothId == null)
            {
                throw new NullReferenceException("invalid toothId");
            }

            if (wd == null)
            {
                throw new NullReferenceException("invalid wd");
            }

            if (practice == null)
            {
                throw new NullReferenceException("invalid practice");
            }
                
            ToothWork res = new ToothWork();
            // The work type and material short names become the work's identity strings, so both
            // must be present before any parameters are read.
            if (wd.WorkType == null)
            {
                throw new NullReferenceException("invalid wd.WorkType");
            }

            if (wd.Material == null)
            {
                throw new NullReferenceException("invalid wd.Material");
            }
            res.WorkTypeString = wd.WorkType.ShortName;
            res.MaterialString = wd.Material.ShortName;
            res.ToothId = toothId;

            #region Numeric params
            try
            {
                foreach (NumericWorkTypeParameter p in wd.GetNumericParams(false))
                {
                    NumericToothWorkParameter wp = new NumericToothWorkParameter();
                    wp.ParameterString = p.ShortName;
                    wp.Value = GetValueForNumParam(p, wd, practice);
                    res.AddItem(wp);
                }
            }
            catch (Exception e)
            {
                // Failures in either numeric loop are wrapped in a new exception with the original
                // as inner exception. The textual loop below is not wrapped.
                throw new Exception("CreateToothWorkFromWorkDefinition error 2", e);
            }

            #endregion

            #region Numeric-enumerative params
            try
            {
                foreach (NumericEnumWorkTypeParameter p in wd.GetNumericEnumParams(false))
                {
                    NumericToothWorkParameter wp = new NumericToothWorkParameter();
                    wp.ParameterString = p.ShortName;
                    wp.Value = GetValueForNumParam(p, wd, practice);
                    res.AddItem(wp);
                }
            }
            catch (Exception e)
            {
                throw new Exception("CreateToothWorkFromWorkDefinition error 2", e);
            }

            #endregion

            ParamTextValue workValue;
            TextParamController textParamFunctions;
            Window windowForRender;
            #region Textual params
            foreach (TextualWorkTypeParameter p in wd.GetTextualParams(false))
            {
                workValue = GetValueForTextParam(p, wd, practice);
                textParamFunctions = new TextParamController(CurrentWorkParamsDAOFactory, p, wd, workValue);

                // The TextParamController is hosted in a hidden, zero-size window placed far off
                // screen, then shown and closed straight away. Only after that are its
                // CurrentValue and DependentParameterValues read. The flags keep the window from
                // taking focus or appearing in the taskbar.
                windowForRender = new Window();
                windowForRender.Content = textParamFunctions;
                windowForRender.Visibility = Visibility.Hidden;
                windowForRender.ShowInTaskbar = false;
                windowForRender.ShowActivated = false;
                windowForRender.WindowStyle = WindowStyle.None;
                windowForRender.Width = 0;
                windowForRender.Height = 0;
                windowForRender.Top = -10000;
                windowForRender.Show();
                windowForRender.Close();
                TextualToothWorkParameter tp = null;
                tp = new TextualToothWorkParameter
                {
                    TextParameter = p.Parameter,
                    Value = textParamFunctions.CurrentValue,
                    DependentParameterList = new List<TextualDependentToothWorkParameter>()
                };
                // Each dependent value becomes a child of this textual parameter, linked back
                // through ParentParameter.
                foreach (KeyValuePair<string, string> kvp in textParamFunctions.DependentParameterValues)
                {
                    string keyVal = kvp.Key;
                    string paramVal = kvp.Value;
                    var dependentWP = new TextualDependentToothWorkParameter()
                    {
                        ParentParameter = tp,
                        DependentParameterString = keyVal,
                        DependentParamValueString = paramVal
                    };
                    
                    tp.AddDependentParameter(dependentWP);
                }
                res.AddItem(tp);

            }
            #endregion

            foreach (MaterialParameter mp in wd.Material.MaterialParameters)
            {
                res.MaterialParameterList.Add(new ValuedTextualMaterialParameter { Parameter = mp, Value = mp.DefaultValue });
            }

            return res;
        }

        /// <summary>
        /// Plain selection passes false; CopyToothWork passes true for copied work.
        /// </summary>
        public void ToothWorkSelected(ToothWork tw)
        {
            ToothWorkSelected(tw, false);
        }
    }
}
