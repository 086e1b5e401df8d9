using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// An order (job) of a practice for a patient: its tooth works, treatment parameters and custom
    /// info values. Its data folder is <c>DataStoragePath\StoragePath()</c>, its project
    /// <c>StorageName()</c>.
    /// </summary>
    public class Treatment
    {
        private const long UnreadFlag = 1;
        private const long CompletenessWarningFlag = 2;

        public Treatment()
        {
            Date = DateTime.Now;
            ToothList = new List<ToothWork>();
            TreatmentParameterList = new List<ValuedTextualTreatmentParameter>();
            CustomInfoFieldList = new List<ValuedJobCustomInfoField>();
        }

        /// <summary>
        /// Id of the stored row; 0 before the first save.
        /// </summary>
        public long RecordId { get; set; }

        public Guid? ProjectGUID { get; set; }

        public DateTime Date { get; set; }

        public long TrayNo { get; set; }

        public Practice Practice { get; set; }

        public Patient Patient { get; set; }

        public Technician Technician { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// 1 hides the order in the list, 0 shows it.
        /// </summary>
        public int Moonlighting { get; set; }

        /// <summary>
        /// Bits: 1 unread, 2 show the completeness warning.
        /// </summary>
        public long Flags { get; set; }

        /// <summary>
        /// Lock of the user editing the order ("machine\user$..."), empty when free.
        /// </summary>
        public string LockedBy { get; set; }

        public string ImportedFromPath { get; set; }

        public string ImportedOrderId { get; set; }

        public string ImportedPluginId { get; set; }

        public string DentalshareStatus { get; set; }

        /// <summary>
        /// The material configuration the order was made with.
        /// </summary>
        public WorkParamsInfo WorkParamsInfo { get; set; }

        public string WorkParamsSHA { get; set; }

        public string WorkParamsSignature { get; set; }

        public string WorkParamsSHARaw
        {
            get { return WorkParamsSHA; }
        }

        public string WorkParamsSignatureRaw
        {
            get { return WorkParamsSignature; }
        }

        public IList<ToothWork> ToothList { get; set; }

        public IList<ValuedTextualTreatmentParameter> TreatmentParameterList { get; set; }

        public IList<ValuedJobCustomInfoField> CustomInfoFieldList { get; set; }

        /// <summary>
        /// Set once the order is stored or loaded unchanged.
        /// </summary>
        public bool TreatmentSaved { get; set; }

        public bool EnforceHandleAsLocal { get; set; }

        public bool ProhibitUsageOfMaterialIconsFromDisk { get; set; }

        /// <summary>
        /// Orders received through DentalShare are shown read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return IsImportedFromDentalShare; }
        }

        public bool IsUnread
        {
            get { return (Flags & UnreadFlag) != 0; }
            set { Flags = value ? Flags | UnreadFlag : Flags & ~UnreadFlag; }
        }

        public bool ShowCompletenessWarning
        {
            get { return (Flags & CompletenessWarningFlag) != 0; }
            set { Flags = value ? Flags | CompletenessWarningFlag : Flags & ~CompletenessWarningFlag; }
        }

        public bool IsImported
        {
            get { return !string.IsNullOrEmpty(ImportedFromPath); }
        }

        public bool IsImportedFromDentalShare
        {
            get { return IsImported && Practice != null && Practice.Laboratory != null && Practice.Laboratory.IsDentalShareLab(); }
        }

        public bool IsLocallyImported
        {
            get { return IsImported && !IsImportedFromDentalShare; }
        }

        /// <summary>
        /// Multi-die orders keep their dies as tooth ids above 100.
        /// </summary>
        public bool IsMultiDieTreatment
        {
            get { return ToothList.Any(tw => ToothNumber(tw) > 100); }
        }

        /// <summary>
        /// Every tooth id is a number, and teeth and multi-die dies are not mixed.
        /// </summary>
        public bool IsToothDataValid
        {
            get { return ToothList.All(tw => ToothNumber(tw) > 0) && (ToothList.All(tw => ToothNumber(tw) > 100) || ToothList.All(tw => ToothNumber(tw) < 100)); }
        }

        public string TraceId
        {
            get { return RecordId + (ProjectGUID.HasValue ? "/" + ProjectGUID.Value : ""); }
        }

        public string ProjectUniqueId
        {
            get { return ProjectGUID.HasValue ? ProjectGUID.Value.ToString() : ""; }
        }

        public string CaseId
        {
            get { return GetProjectId(); }
        }

        public string PatientName
        {
            get { return Patient == null ? "" : Patient.FirstName + " " + Patient.LastName; }
        }

        public string PracticeName
        {
            get { return Practice == null ? "" : Practice.PracticeName; }
        }

        public string TechnicianName
        {
            get { return Technician == null ? "" : Technician.FirstName + " " + Technician.LastName; }
        }

        public string DateString
        {
            get { return Date.ToShortDateString(); }
        }

        public static bool IsLocked(string lockedBy)
        {
            return !string.IsNullOrEmpty(lockedBy);
        }

        /// <summary>
        /// Project name of an order: its date and tray number.
        /// </summary>
        public static string GetStorageName(DateTime date, long trayNo)
        {
            return date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + "_" + trayNo;
        }

        public string StorageName()
        {
            return GetStorageName(Date, TrayNo);
        }

        /// <summary>
        /// The data folder relative to <c>DataStoragePath</c>.
        /// </summary>
        public string StoragePath()
        {
            return StorageName();
        }

        public static string StoragePath(Treatment treatment)
        {
            return treatment.StoragePath();
        }

        public string GetProjectId()
        {
            return StorageName();
        }

        public string GetProjectAbsolutePath()
        {
            return Path.Combine(Config.ApplicationSettings.DataStoragePath, StoragePath());
        }

        public string GetProjectFullName()
        {
            return Path.Combine(GetProjectAbsolutePath(), StorageName() + ".dentalProject");
        }

        /// <summary>
        /// The name of the order's original folder (the upload's sub-folder): the folder it was
        /// imported from, else its own project folder.
        /// </summary>
        public string GetProjectOriginalDirectory()
        {
            return IsImported ? Path.GetFileName(Path.GetDirectoryName(ImportedFromPath)) : StoragePath();
        }

        /// <summary>
        /// Resolves the stored short names (work types, materials, parameters and values, custom
        /// info fields) against the order's material configuration; names it lacks stay unresolved.
        /// </summary>
        public void UpdateWorkParams()
        {
            Base.WorkParameters.DAO.DAOFactory factory = WorkParamsInfo == null ? null : Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(WorkParamsInfo);
            if (factory == null)
            {
                return;
            }
            foreach (ToothWork toothWork in ToothList)
            {
                toothWork.WorkType = factory.WorkTypeDAO.GetItem(toothWork.WorkTypeString);
                toothWork.Material = factory.MaterialDAO.GetItem(toothWork.MaterialString);
                WorkDefinition definition = toothWork.WorkType == null || toothWork.Material == null ? null : toothWork.WorkType.GetWorkDefinition(toothWork.Material);
                foreach (TextualToothWorkParameter parameter in toothWork.TextualParameters)
                {
                    var workTypeParameter = definition == null ? null : definition.TextualParams.FirstOrDefault(p => p.ShortName == parameter.ParameterString);
                    parameter.TextParameter = workTypeParameter == null ? null : workTypeParameter.Parameter;
                    string value = parameter.ValueString;
                    parameter.Value = parameter.TextParameter == null ? null : parameter.TextParameter.FindValueById(value);
                    parameter.ValueString = value;
                }
                foreach (NumericToothWorkParameter parameter in toothWork.NumericParameters)
                {
                    var workTypeParameter = definition == null ? null : definition.NumericParams.FirstOrDefault(p => p.ShortName == parameter.ParameterString);
                    parameter.NumParameter = workTypeParameter == null ? null : workTypeParameter.Parameter;
                }
                foreach (ValuedTextualMaterialParameter parameter in toothWork.MaterialParameterList.OfType<ValuedTextualMaterialParameter>())
                {
                    parameter.Parameter = toothWork.Material == null ? null : toothWork.Material.MaterialParameters.FirstOrDefault(p => p.ShortName == parameter.ShortName);
                    string value = parameter.ValueString;
                    parameter.Value = parameter.Parameter == null ? null : parameter.Parameter.FindValueById(value);
                    parameter.ValueString = value;
                }
            }
            foreach (ValuedTextualTreatmentParameter parameter in TreatmentParameterList)
            {
                parameter.Parameter = factory.TreatmentParameterDAO.GetItem(parameter.ParameterString);
                string value = parameter.ValueString;
                parameter.Value = parameter.Parameter == null ? null : parameter.Parameter.ParameterValueList.FirstOrDefault(v => v.ShortName == value);
                parameter.ValueString = value;
            }
            foreach (ValuedJobCustomInfoField field in CustomInfoFieldList)
            {
                field.Field = factory.JobCustomInfoFieldDAO.GetItem(field.FieldId);
            }
        }

        public bool ContainsToothWork(string toothId)
        {
            return GetToothWork(toothId) != null;
        }

        public ToothWork GetToothWork(string toothId)
        {
            return toothId == null ? null : ToothList.FirstOrDefault(tw => tw.ToothId == toothId);
        }

        public void AddToothWork(ToothWork toothWork)
        {
            ToothList.Add(toothWork);
        }

        /// <summary>
        /// Puts the work in place of the work on the same tooth (or adds it).
        /// </summary>
        public void ReplaceToothWork(ToothWork toothWork)
        {
            RemoveToothWork(toothWork.ToothId);
            ToothList.Add(toothWork);
        }

        public void RemoveToothWork(string toothId)
        {
            ToothWork toothWork = GetToothWork(toothId);
            if (toothWork != null)
            {
                ToothList.Remove(toothWork);
            }
        }

        public void ClearToothWorkList()
        {
            ToothList.Clear();
        }

        /// <summary>
        /// The bridges: runs of neighbouring teeth of one jaw joined by mesial connectors (a
        /// connector joins a tooth to its neighbour towards the middle of the jaw). Upper runs are
        /// listed from the patient's right (18) to left, lower runs from the left (38) to right, the
        /// order BridgeInfo expects.
        /// </summary>
        public List<ToothBridge> GetBridgesInTreatment()
        {
            List<ToothBridge> bridges = new List<ToothBridge>();
            foreach (bool upper in new[] { true, false })
            {
                List<ToothWork> run = new List<ToothWork>();
                ToothWork[] jaw = new ToothWork[16];
                foreach (ToothWork toothWork in ToothList.Where(t => Utils.TeethNumberingHelper.IsUpperTooth(t.ToothId) == upper && Utils.TeethNumberingHelper.IndexOfTooth(t.ToothId) >= 0))
                {
                    jaw[Utils.TeethNumberingHelper.IndexOfTooth(toothWork.ToothId)] = toothWork;
                }
                for (int i = 0; i < jaw.Length; i++)
                {
                    if (jaw[i] != null)
                    {
                        run.Add(jaw[i]);
                    }
                    // Positions 0-7 are the right side (mesial neighbour i + 1), 8-15 the left (i - 1).
                    bool joinedToNext = i + 1 < jaw.Length && jaw[i] != null && jaw[i + 1] != null
                        && ((i < 8 && jaw[i].MesialConnector) || (i + 1 >= 8 && jaw[i + 1].MesialConnector));
                    if (!joinedToNext)
                    {
                        if (run.Count > 1)
                        {
                            bridges.Add(new ToothBridge(upper ? run : Enumerable.Reverse(run)));
                        }
                        run = new List<ToothWork>();
                    }
                }
            }
            return bridges;
        }

        /// <summary>
        /// The bridge the tooth is in; for a tooth in no bridge null, or with
        /// <paramref name="includeLooseTooth"/> a bridge of that tooth alone.
        /// </summary>
        public ToothBridge GetTeethInBridge(string toothId, bool includeLooseTooth)
        {
            ToothBridge bridge = GetBridgesInTreatment().FirstOrDefault(b => b.ToothIdList.Contains(toothId));
            if (bridge == null && includeLooseTooth && ContainsToothWork(toothId))
            {
                bridge = new ToothBridge(new[] { GetToothWork(toothId) });
            }
            return bridge;
        }

        public bool IsToothInBridge(string toothId)
        {
            return GetTeethInBridge(toothId, false) != null;
        }

        /// <summary>
        /// The tooth works in no bridge.
        /// </summary>
        public IEnumerable<ToothWork> GetLooseTeeth()
        {
            List<string> inBridges = GetBridgesInTreatment().SelectMany(b => b.ToothIdList).ToList();
            return ToothList.Where(t => !inBridges.Contains(t.ToothId)).ToList();
        }

        /// <summary>
        /// Whether both the upper (teeth 1x, 2x) and the lower jaw (3x, 4x) have works.
        /// </summary>
        public bool WorkInBothJaw()
        {
            var jaws = ToothList.Select(ToothNumber).Where(n => n > 0 && n < 100).Select(n => n / 10 <= 2).Distinct();
            return jaws.Count() == 2;
        }

        public bool ContainsTreatmentParam(string shortName)
        {
            return GetTreatmentParam(shortName) != null;
        }

        public ValuedTextualTreatmentParameter GetTreatmentParam(string shortName)
        {
            return TreatmentParameterList.FirstOrDefault(p => p.ShortName == shortName);
        }

        public bool HasUnSetTreatmentParams()
        {
            return !ValuedTextualTreatmentParameter.AllTextualTreatmentParameterValuesSet(TreatmentParameterList);
        }

        public bool ContainsCustomInfoField(string shortName)
        {
            return CustomInfoFieldList.Any(f => f.FieldId == shortName);
        }

        /// <summary>
        /// A deep copy of the same stored order (same RecordId); its tooth works, parameters and
        /// values are new rows when it is saved.
        /// </summary>
        public object Clone()
        {
            var copy = (Treatment)MemberwiseClone();
            copy.ToothList = ToothList.Select(tw => (ToothWork)tw.Clone()).ToList();
            copy.TreatmentParameterList = TreatmentParameterList.Select(p => p.CloneParameter()).ToList();
            copy.CustomInfoFieldList = CustomInfoFieldList.Select(f => f.CloneField()).ToList();
            return copy;
        }

        /// <summary>
        /// Same practice, patient, technician, tray number, tooth works, parameter and custom info
        /// values; date and notes may differ.
        /// </summary>
        public bool IsSameExceptDateAndNotes(Treatment other)
        {
            return other != null && TrayNo == other.TrayNo && Equals(Practice, other.Practice)
                && Equals(Patient == null ? null : Patient.Id, other.Patient == null ? null : other.Patient.Id)
                && Equals(Technician == null ? null : Technician.Id, other.Technician == null ? null : other.Technician.Id)
                && ToothList.Count == other.ToothList.Count && ToothList.All(tw => tw.IsSameToothWork(other.GetToothWork(tw.ToothId)))
                && ValuedTextualTreatmentParameter.IsSameParameters(TreatmentParameterList, other.TreatmentParameterList)
                && CustomInfoFieldList.Count == other.CustomInfoFieldList.Count
                && CustomInfoFieldList.All(f => other.CustomInfoFieldList.Any(o => o.FieldId == f.FieldId && o.Value == f.Value));
        }

        public override bool Equals(object obj)
        {
            var other = obj as Treatment;
            return other != null && IsSameExceptDateAndNotes(other) && Date == other.Date && Notes == other.Notes;
        }

        public override int GetHashCode()
        {
            return TrayNo.GetHashCode();
        }

        private static int ToothNumber(ToothWork toothWork)
        {
            int number;
            return int.TryParse(toothWork.ToothId, out number) ? number : -1;
        }
    }
}
