/*
 * Holds the options for one dental project import, filled in only through static factory methods
 * that each set a different mix of save, background, silent-override, lab-lookup and project-type
 * rules. IsDentalProjectTypeSupported tests a type against the chosen SupportedTypes flags.
 * ImportInfo and InteractionQuerier are set together by the automatic and DentalShare factories,
 * and together they enable non-blocking interaction through QueueForInteraction. The DentalShare
 * factory also looks up or creates a laboratory named after the sender and binds it into
 * LookupLabDelegate.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DentalDB.DataAccess;
using DentalDB.DataAccess.Model;
using DentalDB.Persister.Loader;
using DentalDB.Import.Common;
using DentalDB.DentalObjects;

namespace DentalDB.Controllers
{
    internal class ImportTreatmentSettings
    {
        public string DentalProjectUri
        {
            get;private set;
        }
        public bool SaveOnImport
        {
            get;private set;
        }
        public bool RunInBackground
        {
            get;private set;
        }

        public ImportInfo ImportInfo
        {
            get;
            private set;
        }

        public bool OverrideSilenty
        {
            get;
            set;
        }


        public bool ForcePatientNameUpdate
        {
            get;
            set;
        }

        public bool ForcePatientDateOfBirthUpdate
        {
            get;
            set;
        }


        /// <summary>
        /// True only when both are set, which happens through CreateAutomaticImport or
        /// CreateForDentalShare when they are given a non-null querier.
        /// </summary>
        public bool UseNonBlockingInteraction
        {
            get {
                return InteractionQuerier != null && ImportInfo != null;
            }
        }

        /// <summary>
        /// Stays Standard for Create and CreateForDentalShare, is widened to All by CreateAutoSave
        /// and CreateForceImport, and is narrowed to Lite by CreateAutomaticImport.
        /// </summary>
        private DentalProjectType SupportedTypes = DentalProjectType.Standard;
        private Action<ImportInfo> InteractionQuerier
        {
            get;
            set;
        }

        /// <summary>
        /// Every flag bit in type2Test must be present in SupportedTypes, so a combined value
        /// passes only if all of its parts are supported.
        /// </summary>
        public bool IsDentalProjectTypeSupported(DentalProjectType type2Test)
        {
            return (SupportedTypes & type2Test) == type2Test;
        }

        public bool EnforceShowOnImportFinished
        {
            get;private set;
        }

        private DentalProjectType? _enforcedProjectType = null;
        public DentalProjectType? EnforcedProjectType
        {
            get
            {
                return _enforcedProjectType;
            }
            set {
                // Null passes this check because lifted comparisons with null are false, so
                // assigning null clears the enforced type.
                if(value == DentalProjectType.All || value == DentalProjectType.None)
                {
                    throw new ArgumentException("No composed types  or unknown type allowed");
                }
                _enforcedProjectType = value;
            }
        }

        public ImportMode ImportMode
        {
            get;
            private set;
        }

        public bool SkipImportSourceUpdate
        {
            get;
            private set;
        }

        public Func<DentalProjectImportInfos, Laboratory> LookupLabDelegate
        {
            get;
            set;
        }

        /// <summary>
        /// A private constructor means settings can only come from the factory methods below.
        /// </summary>
        private ImportTreatmentSettings() { }

        public void QueueForInteraction()
        {
            // Call this only when UseNonBlockingInteraction is true. Create, CreateAutoSave and
            // CreateForceImport leave the querier null, and Invoke would then throw.
            InteractionQuerier.Invoke(ImportInfo);
        }

        /// <summary>
        /// Only the URI is set here. The flags stay false, ImportMode keeps its default, and only
        /// Standard projects are supported.
        /// </summary>
        public static ImportTreatmentSettings Create(string dentalProjectUri)
        {
            ImportTreatmentSettings settings = new ImportTreatmentSettings();
            settings.DentalProjectUri = dentalProjectUri;
            return settings;
        }

        public static ImportTreatmentSettings CreateAutoSave(string dentalProjectUri)
        {
            ImportTreatmentSettings settings = new ImportTreatmentSettings();
            settings.DentalProjectUri = dentalProjectUri;
            settings.SupportedTypes = DentalProjectType.All;
            settings.SaveOnImport = true;
            settings.ImportMode = ImportMode.Manual;
            return settings;
        }

        /// <summary>
        /// The lambda reads model.DefaultLaboratory each time it is invoked, so it returns the
        /// model's default laboratory at lookup time rather than at creation time.
        /// </summary>
        public static ImportTreatmentSettings CreateForceImport(string dentalProjectUri, LabModel model, bool showWhenImported)
        {
            ImportTreatmentSettings settings = new ImportTreatmentSettings();
            settings.DentalProjectUri = dentalProjectUri;
            settings.SaveOnImport = true;
            settings.RunInBackground = true;
            settings.OverrideSilenty = true;
            settings.SkipImportSourceUpdate = true;
            settings.EnforceShowOnImportFinished = showWhenImported;
            settings.SupportedTypes = DentalProjectType.All;
            settings.LookupLabDelegate = (DentalProjectImportInfos projectInfo) => {
                return model.DefaultLaboratory;
            };
            settings.ImportMode = ImportMode.Manual;
            return settings;
        }

        public static ImportTreatmentSettings CreateAutomaticImport(string dentalProjectUri, LabModel model, Action<ImportInfo> interactionQuerier)
        {
            ImportTreatmentSettings settings = new ImportTreatmentSettings();
            settings.DentalProjectUri = dentalProjectUri;
            settings.SaveOnImport = true;
            settings.RunInBackground = true;
            settings.OverrideSilenty = false;
            settings.SkipImportSourceUpdate = true;
            settings.SupportedTypes = DentalProjectType.Lite;
            settings.ImportMode = ImportMode.Automatic;
            // Both values come from the URI. For a path such as "cases\A17.xml", OriginProjectPath
            // is "cases" and ProjectId is "A17".
            ImportInfo info = new ImportInfo() { OriginProjectPath = Path.GetDirectoryName(dentalProjectUri), ProjectId = Path.GetFileNameWithoutExtension(dentalProjectUri) };
            settings.ImportInfo = info;
            settings.LookupLabDelegate = (DentalProjectImportInfos projectInfo) => {
                return model.DefaultLaboratory;
            };
            settings.InteractionQuerier = interactionQuerier;
            return settings;
        }


        /// <summary>
        /// Unlike the other background factories, this one leaves SupportedTypes at Standard, keeps
        /// ImportMode at its default and does not skip the import source update.
        /// </summary>
        public static ImportTreatmentSettings CreateForDentalShare(string dentalProjectUri, TreatmentController.DentalShareImportInfo dentalShareInfo, bool overrideSilently, LabModel model, Action<ImportInfo> interactionQuerier)
        {
            ImportTreatmentSettings settings = new ImportTreatmentSettings();
            settings.DentalProjectUri = dentalProjectUri;
            settings.SaveOnImport = true;
            settings.RunInBackground = true;
            settings.OverrideSilenty = overrideSilently;
            settings.ImportInfo = dentalShareInfo;
            settings.InteractionQuerier = interactionQuerier;

            // A UserName of "u" and a Domain of "d" give the laboratory name "u@d".
            string labName = dentalShareInfo.UserName + "@" + dentalShareInfo.Domain;
            IList<Laboratory> labsWithGivenName = DAOFactory.LaboratoryDAO.FindByName(labName);
            Laboratory lab2Use = null;
            // With no laboratory of that name, one is created through the model. Any non-empty
            // message from AddLaboratory counts as failure and is thrown before any settings are
            // returned.
            if (labsWithGivenName.Count == 0)
            {
                Laboratory lab = new Laboratory();
                lab.LaboratoryName = labName;
                string msg = "";
                model.AddLaboratory(lab, out msg);
                if (!String.IsNullOrEmpty(msg))
                {
                    throw new Exception(msg);
                }
                lab2Use = lab;
            }
            else if (labsWithGivenName.Count == 1)
            {
                lab2Use = labsWithGivenName[0];
            }
            // When more than one laboratory shares the name, lab2Use stays null and
            // LookupLabDelegate is left unset.
            if (lab2Use != null)
            {
                settings.LookupLabDelegate = (DentalProjectImportInfos projectInfo) => {
                    return lab2Use;
                };
            }
            return settings;
        }
    }
}
