/*
 * Imports a reduced dental project file as a treatment and carries it through a chain of steps,
 * each calling the next only on success: Run loads the file, ApplyClientInfos resolves the
 * practice, ApplyPatientInfos resolves the patient, ApplyCustomerSpecificParameterValues adjusts
 * numeric tooth parameters, CheckTreatmentExists decides on overwriting, StoreInDBAndFile saves,
 * and MoveProjectData copies the project folder and reports success. All steps share the loaded
 * treatment in _treatment and the settings object. A failing step ends the chain. It either writes
 * an Error state to ImportInfo and queues it when UseNonBlockingInteraction is set, or shows a
 * modal message box otherwise. In non-blocking mode, questions for the user are queued as a
 * Conflict whose ConflictResolveAction later resumes the chain at the matching step, so the import
 * may finish long after Run has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DentalDB.DataAccess;
using DentalDB.DataAccess.DAO;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DentalObjects;
using DentalDB.DentalObjects.Utils;
using DentalDB.Import.Common;
using DentalDB.Persister.Loader;
using DentalDB.Views;
using DentalConfig;
using DentalConfig.Utils;
using log4net;
using ConfigBase = DentalConfig.ConfigBase;

namespace DentalDB.Controllers
{
    internal class TreatmentCreatorFromReducedDentalProject
    {
        /// <summary>
        /// Static logger shared by every instance, so all import steps of all projects write under
        /// this one named logger.
        /// </summary>
        private static readonly ILog _logDPAI = LogManager.GetLogger("DentalProjectAutoImport");

        /// <summary>
        /// Carries the project path and the mode flags, plus the ImportInfo record that each
        /// failure, conflict or success fills in before QueueForInteraction is called.
        /// </summary>
        private ImportTreatmentSettings _settings;
        /// <summary>
        /// Only handed to the loader as RecipientWorkParamsInfo.
        /// </summary>
        private WorkParamsInfo _wpInfo;
        /// <summary>
        /// Supplies the default laboratory and the chairside practice, and creates new practices
        /// and patients.
        /// </summary>
        private LabModel _labModel;
        private Treatment _treatment;
        /// <summary>
        /// Set by CheckTreatmentExists and read at the end of MoveProjectData to report the project
        /// as Updated rather than Normal.
        /// </summary>
        private bool _treatmentExists;
        /// <summary>
        /// May be null, in which case the finished treatment is not handed to any presenter.
        /// </summary>
        private ITreatmentPresenter _treatmentPresenter;

        #region accessors
        /// <summary>
        /// Null until Run has loaded a project; after that its Practice, Patient and RecordId are
        /// filled in as the chain advances.
        /// </summary>
        public Treatment Treatment
        {
            get { return _treatment; }
        }
        #endregion
        /// <summary>
        /// Only stores its arguments; nothing is loaded or checked until Run is called.
        /// </summary>
        public TreatmentCreatorFromReducedDentalProject(ImportTreatmentSettings settings, WorkParamsInfo wpInfo, LabModel labModel, ITreatmentPresenter treatmentPresenter)
        {
            _settings = settings;
            _wpInfo = wpInfo;
            _labModel = labModel;
            _treatmentPresenter = treatmentPresenter;
        }

        /// <summary>
        /// Collects warnings that the loader adds through its ref parameter, plus the text of any
        /// load exception. After a failed load it becomes the error text; after a successful load a
        /// non-empty value is shown as a notification.
        /// </summary>
        private String _importWarnings = "";
        /// <summary>
        /// Entry point of the chain. Nothing is returned: outcomes surface only through ImportInfo,
        /// dialogs, the TreatmentCreatedSuccesfully event and the presenter.
        /// </summary>
        public void Run()
        {
            OpResult<Treatment> resOp = GetDataAsTreatment();

            if (!resOp.Success)
            {
                // In non-blocking mode the error is recorded on ImportInfo and queued instead of
                // opening a modal box; the same two-way pattern ends every failing step below.
                if (_settings.UseNonBlockingInteraction)
                {
                    _settings.ImportInfo.ImportState = ImportState.Error;
                    _settings.ImportInfo.Error = resOp.GetErrorMessage();
                    _settings.QueueForInteraction();
                }
                else
                {
                    SolverenMessageBox.Show(resOp.GetErrorMessage(), ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }
            _treatment = resOp.Result;
            // Passing null means no practice is preselected, so client resolution starts from the
            // project's own practice info.
            ApplyClientInfos(null);
        }
 
        /// <summary>
        /// Exceptions from the loader are caught and folded into _importWarnings, so a failure
        /// reaches the caller as an error result rather than as an exception.
        /// </summary>
        private OpResult<Treatment> GetDataAsTreatment()
        {
            Treatment treatment = null;
            DentalProjectReducedLoader loader = new DentalProjectReducedLoader();
            loader.RecipientWorkParamsInfo = _wpInfo;
            //ignore empty tooth list project duplicated because of splitting (adjacent teeth) or something went wrong
            loader.IgnoreEmptyToothList = true;
            string projectUri = _settings.DentalProjectUri;
            try
            {
                // The loader may append to _importWarnings even when it returns a treatment, which
                // is why the text is checked again below.
                treatment = loader.LoadTreatment(projectUri, ref _importWarnings);
            }
            catch (Exception e)
            {
                _importWarnings = _importWarnings + Environment.NewLine + DentalObjects.Utils.Utils.ExpandExceptionMessage(e);
                _logDPAI.ErrorFormat("An error occurred parsing project {0}. {1}", projectUri, e);
            }

            // A null treatment covers both a thrown exception and the loader returning nothing;
            // the error text is the translated header followed by the collected warnings.
            if (null == treatment)
            {
                string sErrHeader = DentalConfig.ConfigBase.Translation["DentalDB.Import.Error.ImportErrorHeader"];
                return OpResult.FromError<Treatment>(sErrHeader + Environment.NewLine + _importWarnings);
            }
            else if (!String.IsNullOrEmpty(_importWarnings))
            {
                // Warnings for a usable project are shown only when not running in the background;
                // either way the load still succeeds.
                if (!_settings.RunInBackground)
                {
                    DentalGUIHelper.SolverenNotification.Show(_importWarnings, "Information",
                        MessageBoxImage.Warning,
                        true); //auto close
                }
            }
            treatment.EnforceHandleAsLocal = true;

            return OpResult.FromSuccess<Treatment>(treatment);
        }

        /// <summary>
        /// Decides which practice the treatment belongs to. A non-null practice2Use skips all
        /// lookup; conflict actions use this to re-enter after the user picks or confirms a
        /// practice. With null, clinician mode always takes the chairside practice. Otherwise the
        /// project's practice info decides between the chairside fallback, a name search and an id
        /// lookup. Each path that ends with a practice continues to ApplyPatientInfos; failures and
        /// pending conflicts return early.
        /// </summary>
        private void ApplyClientInfos(Practice practice2Use)
        {
            //find or create client
            string message = null;

            if (null == practice2Use)
            {
                // get that practice, first we need to check if clientinfo is specified
                _logDPAI.DebugFormat("Client info not provided in the project {0}", _treatment.ProjectGUID);
                // The default laboratory scopes both the name search and the id lookup below.
                Laboratory lab = _labModel.DefaultLaboratory;
                //if clientinfo is not specified - use the chairside client
                if (Config.ApplicationSettings.IsClincianMode)
                {
                    _logDPAI.Info("Clinician version detected. Using clinician (chairside) client");
                    // for clinician version chairside client id is the default client id
                    practice2Use = _labModel.ChairSidePractice;
                }
                else
                {
                    // The project names no practice: fall back to the chairside practice if one is
                    // configured, otherwise abort the import.
                    if (_treatment.Practice == null)
                    {
                        // DentalDB Full version
                        _logDPAI.Debug("DentalDB full version. No client info specified.");
                        if (_labModel.ChairSidePractice != null)
                        {
                            _logDPAI.Info("DentalDB full version. Using client with ChairsideClientId.");
                            practice2Use = _labModel.ChairSidePractice;
                        }
                        else
                        {
                            _logDPAI.Error("DentalDB full version. No client info specified and ChairsideClientId is not set. Aborting import.");
                            message =
                                ConfigBase.Translation.StringFormat("ScanImportDP.ClientNotDefinedAndCannotBeAutoset",
                                        GetProjectIdForDisplay());

                            if (_settings.UseNonBlockingInteraction)
                            {
                                _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                                _settings.ImportInfo.ImportState = ImportState.Error;
                                _settings.ImportInfo.Error = message;
                                _settings.QueueForInteraction();
                            }
                            else
                            {
                                SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            return;
                        }
                    }
                    else
                    {
                        _logDPAI.Info("DentalDB full version. Client info found.");
                        // DentalDB Full version
                        // check if client is known
                        if (_treatment.Practice.PracticeId == -1)
                        {
                            _logDPAI.DebugFormat(
                                "DentalDB full version. Client info does not contain client id. Checking if client with name {0} already exists.",
                                _treatment.Practice.PracticeName);
                            IList<Practice> loPracticeList = DAOFactory.PracticeDAO.FindByName(lab,
                                _treatment.Practice.PracticeName);
                            // Zero matches create a new practice, one match is reused, and two or
                            // more need a choice by the user.
                            switch (loPracticeList.Count)
                            {
                                case 0: // we just need to add a new client
                                    _logDPAI.Debug("DentalDB full version. Creating new client");
                                    practice2Use = new Practice();
                                    practice2Use.PracticeName = _treatment.Practice.PracticeName;
                                    practice2Use.EMail = _treatment.Practice.EMail;
                                    practice2Use.PracticeId = 0; //no id was specified - this will be a new one
                                    string sErrorMsg = "";
                                    // AddPractice reports failure only through its out message, so
                                    // a non-empty message aborts the import.
                                    _labModel.AddPractice(lab, practice2Use, out sErrorMsg);
                                    if (!String.IsNullOrEmpty(sErrorMsg))
                                    {
                                        _logDPAI.ErrorFormat(
                                            "An error occurred while creating client with name {0}. Error: {1}",
                                            _treatment.Practice.PracticeName, sErrorMsg);
                                        message =
                                            ConfigBase.Translation.StringFormat("ScanImportDP.ClientAddFailed",
                                                _treatment.Practice.PracticeName, GetProjectIdForDisplay(), sErrorMsg);

                                        if (_settings.UseNonBlockingInteraction)
                                        {
                                            _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                                            _settings.ImportInfo.ImportState = ImportState.Error;
                                            _settings.ImportInfo.Error = message;
                                            _settings.QueueForInteraction();
                                        }
                                        else
                                        {
                                            SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                                        }
                                        return;
                                    }
                                    break;
                                case 1: // match found - nothing else to do
                                    _logDPAI.Debug("DentalDB full version. Single match for client found.");
                                    practice2Use = loPracticeList[0];
                                    break;
                                // In non-blocking mode the choice is deferred. The import is
                                // queued as a Conflict whose action opens the selection window
                                // and, if a practice is picked, restarts this method with it.
                                // practice2Use stays null in that branch, so the null check below
                                // ends the current chain.
                                default: // more than one match
                                    _logDPAI.Debug("DentalDB full version. Multiple matches for client found.");
                                    {
                                        if (_settings.UseNonBlockingInteraction)
                                        {
                                            _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                                            _settings.ImportInfo.ImportState = ImportState.Conflict;
                                            _settings.ImportInfo.Error = message;
                                            _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                                            _settings.ImportInfo.ConflictResolveAction = new Action(delegate
                                            {
                                                // Runs later, when the queued conflict is resolved;
                                                // a cancelled selection leaves the chain stopped.
                                                Practice resolvedPractice = PracticeSelector(lab, _labModel, _treatment.Practice.PracticeName);
                                                if (resolvedPractice != null)
                                                {
                                                    ApplyClientInfos(resolvedPractice);
                                                }
                                            });
                                            _settings.QueueForInteraction();
                                        }
                                        else 
                                        {
                                            // Blocking mode opens the selection dialog right away;
                                            // a cancelled dialog yields null.
                                            practice2Use = PracticeSelector(lab, _labModel, _treatment.Practice.PracticeName); 
                                        }

                                        
                                        if (practice2Use == null)
                                        {
                                            // operator cancelled select box, aborting
                                            return;
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // client id specified - lookup client id, if not found make new, but specify ClientId
                            _logDPAI.DebugFormat(
                                "DentalDB full version. Looking up client with id {0}",
                                _treatment.Practice.PracticeId);
                            // The lookup key combines the default laboratory's id with the
                            // practice id taken from the project.
                            Practice tmp4check =
                                DAOFactory.PracticeDAO.GetItem(
                                    new PracticeIdentifier(lab.LaboratoryId, _treatment.Practice.PracticeId));
                            // Unknown id: a new practice is created that keeps the project's id,
                            // whereas the name path sets the id to 0.
                            if (tmp4check == null)
                            {
                                _logDPAI.DebugFormat(
                                    "DentalDB full version. No client with id {0} found. Creating new one...",
                                    _treatment.Practice.PracticeId);
                                practice2Use = new Practice();
                                practice2Use.PracticeName = _treatment.Practice.PracticeName;
                                practice2Use.EMail = _treatment.Practice.EMail;
                                practice2Use.PracticeId = _treatment.Practice.PracticeId;
                                string sErrorMsg = "";
                                _labModel.AddPractice(lab, practice2Use, out sErrorMsg);
                                if (!String.IsNullOrEmpty(sErrorMsg))
                                {
                                    _logDPAI.ErrorFormat(
                                        "An error occurred while creating client with name {0}, client id {1}. Error: {2}",
                                        _treatment.Practice.PracticeName, _treatment.Practice.PracticeId, sErrorMsg);
                                    message =
                                        ConfigBase.Translation.StringFormat("ScanImportDP.ClientAddFailed",
                                                _treatment.Practice.PracticeName, GetProjectIdForDisplay(), sErrorMsg);

                                    if (_settings.UseNonBlockingInteraction)
                                    {
                                        _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                                        _settings.ImportInfo.ImportState = ImportState.Error;
                                        _settings.ImportInfo.Error = message;
                                        _settings.QueueForInteraction();
                                    }
                                    else
                                    {
                                        SolverenMessageBox.Show(message, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                                    }
                                    return;

                                }
                            }
                            else
                            {
                                _logDPAI.Debug("DentalDB full version. Matching client found.");
                                // The stored practice is used as it is; only a name difference
                                // leads to a question.
                                practice2Use = tmp4check;
                                // if names does not match
                                if (String.Equals(tmp4check.PracticeName, _treatment.Practice.PracticeName) == false)
                                {
                                    _logDPAI.DebugFormat("DentalDB full version. Client name mismatch: {0} vs {1}.",
                                                        tmp4check.PracticeName,
                                                        _treatment.Practice.PracticeName);
                                    // Query if name should be overridden and name changed or ignore
                                    if (_settings.UseNonBlockingInteraction)
                                    {
                                        _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                                        _settings.ImportInfo.ImportState = ImportState.Conflict;
                                        // The deferred action asks the same question later. For
                                        // answers 0 and 1 it re-enters ApplyClientInfos with the
                                        // possibly renamed practice, which skips all lookup.
                                        _settings.ImportInfo.ConflictResolveAction = new Action(delegate
                                        {
                                            int replaceClientNameVar =
                                                QueryClientNameOverwriteAndUpdateNameIfRequired(
                                                    practice2Use);
                                            // user cancelled operation
                                            if (replaceClientNameVar > 1)
                                            {
                                                return;
                                            }
                                            ApplyClientInfos(practice2Use);
                                        });
                                        _settings.QueueForInteraction();
                                        // Returning here keeps the chain from continuing before
                                        // the user has answered the queued conflict.
                                        return;
                                    }
                                    else
                                    {
                                        // Blocking mode asks right away; answers 0 and 1 fall
                                        // through to assign the practice and continue.
                                        int replaceClientNameVar = QueryClientNameOverwriteAndUpdateNameIfRequired(
                                            practice2Use);
                                        // user cancelled operation
                                        if (replaceClientNameVar > 1)
                                        {
                                            return;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            // whatever client we have here we assign it to the treatment data structure
            _treatment.Practice = practice2Use;

            // and proceed to looking up/creating patient
            ApplyPatientInfos();
        }

        /// <summary>
        /// Replaces the project's patient with the first patient of the resolved practice whose
        /// first and last names both match; date of birth is not compared. If there is no match, no
        /// practice or no patient list, a new patient is added from the project's names and birth
        /// date. A failed add ends the import; otherwise the chain continues with the custom
        /// parameter values.
        /// </summary>
        private void ApplyPatientInfos()
        {
            //find or create patient
            Patient tmpPat = _treatment.Patient;
            // Null and empty names count as equal here. For example, a stored patient with a null
            // FirstName matches a project patient whose FirstName is "" when the last names are
            // equal.
            Patient tmp4check = _treatment.Practice == null || _treatment.Practice.PatientList == null
                ? null
                : _treatment.Practice.PatientList.FirstOrDefault(
                    pat => StringEqualsIgnoreEmpty(pat.FirstName, tmpPat.FirstName) && StringEqualsIgnoreEmpty(pat.LastName, tmpPat.LastName));
            if (tmp4check != null)
            {
                _logDPAI.DebugFormat("Found patient in database. Last name: {0}. First name: {1}", tmpPat.LastName,
                                     tmpPat.FirstName);
                _treatment.Patient = tmp4check;
            }
            else
            {
                _logDPAI.DebugFormat("Patient not found in database. Adding patient. Last name: {0}. First name: {1}",
                                     tmpPat.LastName, tmpPat.FirstName);
                // create patient
                string sErrorMsg = null;
                // AddPatient signals failure only through its out message; its return value
                // already replaces the treatment's patient before that message is checked.
                _treatment.Patient = _labModel.AddPatient(_treatment.Practice, tmpPat.FirstName, tmpPat.LastName,
                                                          tmpPat.DateOfBirth, out sErrorMsg);
                if (!String.IsNullOrEmpty(sErrorMsg))
                {
                    sErrorMsg = ConfigBase.Translation.StringFormat("ScanImportDP.PatientAddFailed", tmpPat.LastName, tmpPat.FirstName,
                                        GetProjectIdForDisplay(), sErrorMsg);
                    _logDPAI.Error(sErrorMsg);
                    if(_settings.UseNonBlockingInteraction)
                    {
                        _logDPAI.ErrorFormat(sErrorMsg);
                        _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                        _settings.ImportInfo.ImportState = ImportState.Error;
                        _settings.ImportInfo.Error = sErrorMsg;
                        _settings.QueueForInteraction();
                    }
                    else
                    {
                        SolverenMessageBox.Show(sErrorMsg);
                    }
                    return;
                }

            }
            ApplyCustomerSpecificParameterValues();
        }
        /// <summary>
        /// For each tooth work, fetches the practice's custom work definition for that work type
        /// and material. A numeric parameter is changed only when the definition has a same-named
        /// parameter with a ranged definition; it then takes the custom value clamped to that
        /// range. All other parameters keep their project value. Afterwards the chain continues
        /// with the duplicate check.
        /// </summary>
        private void ApplyCustomerSpecificParameterValues()
        { // apply customer specific values to the parameter values in the treatment
            _logDPAI.DebugFormat("Applying customer-specific parameter values for client", _treatment.Practice.PracticeId);

            ICustomWorkDefinitionDAO dao = DAOFactory.CustomWorkDefinitionDAO;
            foreach (ToothWork tw in _treatment.ToothList)
            {
                _logDPAI.DebugFormat("Applying customer-specific parameter values for tooth {0}, wt={1}, m={2}", tw.ToothId, tw.WorkTypeString, tw.MaterialString);

                // The definition is looked up per tooth, so two teeth with different work types or
                // materials can receive different overrides.
                CustomWorkDefinition customDef = dao.GetCustomWorkDefinition(tw.WorkTypeString, tw.MaterialString, _treatment.Practice);

                // apply the values specified in the selected parameter set
                foreach (NumericToothWorkParameter ntwpar in tw.NumericParameters)
                {
                    // Starts from the project's own value, so it is written back unchanged when no
                    // ranged override applies.
                    double v = (double)ntwpar.Value;

                    // apply as overrides to the parameters from the parameter set. This means that the value
                    // from the parameter set will always have the priority if a parameter with the same name
                    // exists there

                    if (customDef != null)
                    {
                        NumericToothWorkParameter overriddenPar = DentalDB.DataAccess.Model.Treatment.CustomWorkDefinition.FindNumericParameter(ntwpar.ShortName, customDef.ParamList);
                        if (overriddenPar != null)
                        {
                            //apply the value
                            if (overriddenPar.NumParameter is DentalDB.Base.WorkParameters.Model.Treatment.Parameters.NumericParameterRanged)
                            {
                                DentalDB.Base.WorkParameters.Model.Treatment.Parameters.NumericParameterRanged rangedParameter =
                                  (DentalDB.Base.WorkParameters.Model.Treatment.Parameters.NumericParameterRanged)overriddenPar.NumParameter;

                                // Example: with MinValue 0.02, MaxValue 0.2 and a custom value
                                // 0.3, Min(0.2, Max(0.3, 0.02)) gives 0.2; a custom value of 0.01
                                // gives 0.02.
                                v = Math.Min(rangedParameter.MaxValue, Math.Max((double)overriddenPar.Value, rangedParameter.MinValue));
                            }
                        }
                    }

                    ntwpar.Value = v;
                }

            }


            // Further check that the same treatment does not already exist
            CheckTreatmentExists();
        }

        /// <summary>
        /// Looks up a stored treatment with the same project GUID and rejects multi-die projects
        /// when multi-die is disabled. If a stored treatment exists, it decides whether to
        /// overwrite it, which is done by copying the stored RecordId onto the new treatment before
        /// saving.
        /// </summary>
        private void CheckTreatmentExists()
        {
            long treatmentId = 0;

            _treatmentExists = false;
            Treatment treatmentInDB = DAOFactory.TreatmentDAO.GetTreatmentByProjectGUID(_treatment.ProjectGUID.Value);
            String messageContent = null;
            _treatmentExists = treatmentInDB != null;
            if (treatmentInDB != null)
            {
                // Kept in a local so the deferred conflict action can still apply it after this
                // method has returned.
                treatmentId = treatmentInDB.RecordId;

            }
            // The multi-die check runs before the overwrite question, so such projects are
            // rejected even when a stored version exists; it applies only when the tooth data is
            // valid.
            if (_treatment.IsToothDataValid && _treatment.IsMultiDieTreatment && !Config.ApplicationSettings.MultiDieEnabled)
            {
                messageContent = ConfigBase.Translation.StringFormat("ScanImportDP.MultidieProjectButMultidieDisabled",
                                GetProjectIdForDisplay());

                if (_settings.UseNonBlockingInteraction)
                {
                    _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                    _settings.ImportInfo.ImportState = ImportState.Error;
                    _settings.ImportInfo.Error = messageContent;
                    _settings.QueueForInteraction();
                }
                else{
                    SolverenMessageBox.Show(messageContent, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }
            if (_treatmentExists && treatmentInDB != null)
            {
                _logDPAI.DebugFormat("Found treatment in database with id {0}", _treatment.ProjectGUID.Value);
                // treatment already exists
                // confirm overriding if not notification
                if (treatmentInDB.IsSameExceptDateAndNotes(_treatment) == false && _settings.OverrideSilenty == false)
                {
                    if (_settings.UseNonBlockingInteraction)
                    {
                        _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                        _settings.ImportInfo.ImportState = ImportState.Conflict;
                        _settings.ImportInfo.Error = messageContent;
                        // Silent override is switched on before queuing. The queued action then
                        // saves directly and does not pass through this check again.
                        _settings.OverrideSilenty = true;
                        _settings.ImportInfo.ConflictResolveAction = new Action(delegate
                            {
                                // Runs when the user later accepts the overwrite: it stamps the
                                // stored RecordId and goes straight to saving.
                                _treatment.RecordId = treatmentId;
                                StoreInDBAndFile();
                            });
                        _settings.QueueForInteraction();
                        return;
                    }
                    else
                    {
                        // The default answer is No, and any answer other than Yes ends the import
                        // without saving.
                        MessageBoxResult queryResult = SolverenMessageBox.Show(ConfigBase.Translation["DentalDB.Import.Error.EntryAlreadyExists"],
                                         ConfigBase.Translation["Warning.Title"], MessageBoxButton.YesNo, MessageBoxImage.Warning,
                                         MessageBoxResult.No);
                        if (queryResult != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        _treatment.RecordId = treatmentId; //combined info: this endure that we are going to override the right treatment version
                    }
                }
                else 
                {
                    _treatment.RecordId = treatmentId; //combined info: this endure that we are going to override the right treatment version
                }
            }
            // then save it in the local format
            StoreInDBAndFile();
        }

        /// <summary>
        /// Saves the treatment to the database, rewrites ImportedFromPath as a path combined with
        /// the treatment's storage folder, saves to the database again, and then writes the
        /// treatment through the file saver. Only the second database save stores the combined
        /// path; if ImportedFromPath is already rooted, Path.Combine returns it unchanged. Each
        /// failure is reported and stops the chain.
        /// </summary>
        private void StoreInDBAndFile()
        {
            // first store it in the database
            String errMsg = null;
            // The variable is reused for the file saver below; both savers report failure through
            // a false return plus an out message.
            TreatmentSaver treatmentSaver = new DBTreatmentSaver();

            _logDPAI.DebugFormat("First pass: storing treatment in dentaldb {0}", _treatment.ProjectGUID.Value);
            if (!treatmentSaver.Save(_treatment, out errMsg))
            {
                _logDPAI.ErrorFormat("First pass: error storing treatment in dentaldb {0}. error {1}", _treatment.ProjectGUID.Value, errMsg);
                errMsg = ConfigBase.Translation.StringFormat("DentalDB.ErrorStoringJobToDB", errMsg);
                if (_settings.UseNonBlockingInteraction)
                {
                    _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                    _settings.ImportInfo.ImportState = ImportState.Error;
                    _settings.ImportInfo.Error = errMsg;
                    _settings.QueueForInteraction();
                }
                else
                {
                    SolverenMessageBox.Show(errMsg, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }

            // second pass - save DI path
            _treatment.ImportedFromPath = Path.Combine(Treatment.StoragePath(_treatment), _treatment.ImportedFromPath);

            _logDPAI.DebugFormat("Second pass: storing treatment in dentaldb {0}", _treatment.ProjectGUID.Value);
            if (!treatmentSaver.Save(_treatment, out errMsg))
            {
                _logDPAI.ErrorFormat("An error occurred storing imported project {0} - {1}",
                                               _treatment.ProjectGUID.Value, errMsg);
                errMsg = ConfigBase.Translation.StringFormat("DentalDB.ErrorStoringJobToDB", errMsg);
                if (_settings.UseNonBlockingInteraction)
                {
                    _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                    _settings.ImportInfo.ImportState = ImportState.Error;
                    _settings.ImportInfo.Error = errMsg;
                    _settings.QueueForInteraction();
                }
                else
                {
                    SolverenMessageBox.Show(errMsg, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }

            //and as a dentalproject
            treatmentSaver = new FileTreatmentSaver();

            _logDPAI.DebugFormat("Storing treatment as dentalproject {0}", _treatment.ProjectGUID.Value);
            if (!treatmentSaver.Save(_treatment, out errMsg))
            {
                _logDPAI.ErrorFormat("An error occurred storing imported project {0} - {1}",
                                               _treatment.ProjectGUID.Value, errMsg);
                errMsg = ConfigBase.Translation.StringFormat("DentalDB.ErrorStoringJobToDB", errMsg);
                if (_settings.UseNonBlockingInteraction)
                {
                    _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                    _settings.ImportInfo.ImportState = ImportState.Error;
                    _settings.ImportInfo.Error = errMsg;
                    _settings.QueueForInteraction();
                }
                else
                {
                    SolverenMessageBox.Show(errMsg, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }

            // Reached only after all three saves have succeeded.
            _treatment.TreatmentSaved = true;
            //copy project folder to identified local folder
            MoveProjectData(0);
        }

        /// <summary>
        /// Copies the project's source folder into the treatment's project folder, skipping the
        /// project file itself, and then copies that file there with an extra .orig suffix. On any
        /// exception it retries every 2 seconds: timesFailed counts failed attempts, so the 11th
        /// failure (the first try plus 10 retries) reports an error. On success it fills ImportInfo
        /// in non-blocking mode, raises the created event and passes the treatment to the
        /// presenter.
        /// </summary>
        private void MoveProjectData(int timesFailed)
        {
            string targetPath = null;
            string srcDir = null;
            try
            {
                string dentalProjectPath = _settings.DentalProjectUri;
                srcDir = Path.GetDirectoryName(dentalProjectPath);
                targetPath = _treatment.GetProjectAbsolutePath(); //will be automatically created by FileUtil.CopyFolder
                //skip (ignore) the (src) project file
                FileUtil.CopyFolder(srcDir, targetPath, true, new HashSet<String> { dentalProjectPath });
                // Example: a project file named case42.proj is written as case42.proj.orig in the
                // target folder, overwriting any earlier copy.
                string origDentalProjectPath = Path.Combine(targetPath, Path.GetFileName(dentalProjectPath));

                File.Copy(dentalProjectPath, origDentalProjectPath + ".orig", true);
            }
            catch (Exception e)
            {
                _logDPAI.ErrorFormat("An error occurred copying treatment data. Source directory: {0}. Target directory: {1}. try {2}. Error: {3}",
                                     srcDir, targetPath, timesFailed + 1, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));

                timesFailed++;
                if (timesFailed > 10)
                {
                    string msg = ConfigBase.Translation.StringFormat("ScanImportDP.ErrorMovingProjectFiles", GetProjectIdForDisplay(), e.Message);
                    if (_settings.UseNonBlockingInteraction)
                    {
                        _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                        _settings.ImportInfo.ImportState = ImportState.Error;
                        _settings.ImportInfo.Error = msg;
                        _settings.QueueForInteraction();
                    }
                    else
                    {
                        SolverenMessageBox.Show(msg, ConfigBase.Translation["Error.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    return;
                }

                // wait and retry
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                timer.Start();
                timer.Tick += delegate
                    {
                        timer.Stop();
                        MoveProjectData(timesFailed);
                    };

                return;
            }

            if (_settings.UseNonBlockingInteraction)
            {
                // Updated marks a project that replaced a stored treatment; Normal marks a new
                // one.
                _settings.ImportInfo.ProjectState = _treatmentExists ? ProjectState.Updated : ProjectState.Normal;
                _settings.ImportInfo.OriginProjectPath = _settings.DentalProjectUri;
                _settings.ImportInfo.ProjectPath = targetPath;
                _settings.ImportInfo.TreatmentId = _treatment.RecordId;
                _settings.ImportInfo.ProjectId = GetProjectIdForDisplay();
                // Lists only the files directly in the target folder, not those in subfolders.
                _settings.ImportInfo.TransferedFiles = Directory.GetFiles(targetPath, "*.*").ToList();
                _settings.ImportInfo.ImportState = ImportState.Normal;
                _settings.QueueForInteraction();
            }

            // if we are here everything went ok 
            OnTreatmentCreatedSuccesfully();

            // set the treatment into its presenter
            if (_treatmentPresenter != null)
            {
                // The event has already fired by the time the presenter receives the treatment.
                _treatmentPresenter.SetTreatment(_treatment);
            }
        }

        // this represents dialog selection behaviour when during project import we have one client
        // but the name is different from the name in the client record
        // This function returns 0 if user wants to keep the name, 1 if user wants to use the file
        // name and 2 if operation should be cancelled
        private int QueryClientNameOverwriteAndUpdateNameIfRequired(Practice practice2Use)
        {
            // The first placeholder gets the stored practice name and the second gets the name
            // from the project.
            string sDialog = ConfigBase.Translation.StringFormat("ScanImportDP.ClientNameMismatch",
                                     practice2Use.PracticeName, _treatment.Practice.PracticeName);
            string[] options = new[]{    
                                     "ScanImportDP.ClientNameMismatch.UseExistingName",
                                     "ScanImportDP.ClientNameMismatch.UseNameFromImportedProject",
                                     "ScanImportDP.ClientNameMismatch.Cancel",
                                 };
            // The answer is the index of the chosen option key. Only answer 1 changes anything
            // here, by copying the project's name onto the passed practice object.
            int replaceClientName = MultiMessageBox.Show(sDialog, options);

            if (replaceClientName == 1) // use name from project file
            {
                practice2Use.PracticeName = _treatment.Practice.PracticeName;
            }

            return replaceClientName;
        }

        /// <summary>
        /// Used in every user-facing message; for example, a project path ending in case42.proj
        /// gives case42.
        /// </summary>
        private string GetProjectIdForDisplay()
        {
            return Path.GetFileNameWithoutExtension(_settings.DentalProjectUri);
        }


        // Treatment Created Event
        public event Action<ImportTreatmentSettings> TreatmentCreatedSuccesfully;
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed in between
        /// cannot cause a call on null.
        /// </summary>
        private void OnTreatmentCreatedSuccesfully()
        {
            var ev = TreatmentCreatedSuccesfully;
            if (ev != null)
            {
                ev(_settings);
            }
        }

        /// <summary>
        /// Resolves the notification controller that ImportManager holds under the importer id
        /// ScanImportDP.
        /// </summary>
        private IImportNotificationController DentalProjectNotificationController
        {
            get
            {
                return GetInstance("ScanImportDP");
            }
        }

        private IImportNotificationController GetInstance(string importerId)
        {
            return ImportManager.GetNotificationController(importerId);
        }

        // this function returns the selected client, or null
        private Practice PracticeSelector(Laboratory lab, LabModel labModel, String practiceNameFilter)
        {
            // The window is owned by the main window, which is activated first. ShowDialog returns
            // true only on confirmation, so closing or cancelling gives null.
            PracticeSelectionWindow selWin = new PracticeSelectionWindow(lab, labModel, practiceNameFilter, null);
            selWin.Owner = Application.Current.MainWindow;
            Application.Current.MainWindow.Activate();
            if (selWin.ShowDialog() == true)
            {
                return selWin.SelectedPractice;
            }

            return null;
        }

        /// <summary>
        /// Treats null and empty as equal; all other strings are compared ordinally and
        /// case-sensitively, so "Anna" and "anna" differ.
        /// </summary>
        private static bool StringEqualsIgnoreEmpty(string s1, string s2)
        {
            if (s1 == s2)
            {
                return true;
            }

            if (String.IsNullOrEmpty(s1) && String.IsNullOrEmpty(s2))
            {
                return true;
            }

            return String.Equals(s1, s2);
        }
    }
}
