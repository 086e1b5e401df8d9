using DentalConfig;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.TreatmentParameters;
using DentalDB.Properties;
using DentalDB.Utils;
using MultiDiePlugin.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DentalDB.ViewModels
{
    /// <summary>
    /// Data behind the printed order sheet; a plain case lists all 32 positions, a multi-die case
    /// one row per die in die order.
    /// </summary>
    public class TreatmentPrintModel
    {
        private DentalDB.DataAccess.Model.Treatment.Treatment _treatment2Print = null;
        private IMultiDie _multiDie = null;
        private List<ToothWorkPrintModel> _toothList = null;
        private List<BridgeInfo> _BridgesList = null;
        /// <summary>
        /// Ctor used to print from the case Loading list
        /// </summary>
        /// <param name="t"></param>
        public TreatmentPrintModel(DentalDB.DataAccess.Model.Treatment.Treatment t) 
            : this(t, null)
        {
        }
        /// <summary>
        /// Ctor used for multidie printing
        /// </summary>
        /// <param name="t"></param>
        /// <param name="multiDie"></param>
        public TreatmentPrintModel(DentalDB.DataAccess.Model.Treatment.Treatment t, IMultiDie multiDie)
        {
            if(t == null)
                throw new ArgumentNullException();
            // A case with no tooth works cannot be printed, even when it is multi-die.
            if(t.ToothList == null || !t.ToothList.Any())
                throw new ArgumentException();
            // Die labels come from the multi-die instance, so it is mandatory for such cases.
            if(t.IsMultiDieTreatment && multiDie == null)
                throw new ArgumentException("MultidieTreatment with no multidie instance");
            this._treatment2Print = t;
            this._multiDie = multiDie;
            this._toothList = _treatment2Print.ToothList.Select(tw => new ToothWorkPrintModel(tw)).ToList();
            if(this._treatment2Print.IsMultiDieTreatment)
            {
                //Multidie ToothWorks have temporary Teeth nr identity as their Tooth Nr not the die nr, because we need Tooth ID uniqueness on the database server
                //So in this case as the MultidieTreatment should really be printed as a single Tworkitem Treatment with many dies, we must build the ToothWorkPrintModels from the Dies in the Multidie instance
                //to get a well ordered, by die nr, List<ToothWorkPrintModel>
                //Multidie ToothWorks are left with their temporary tooth nr to keep uniqueness in the DB server
                //Create ToothWorkPrintModel for all dies that match an already created tooth work
                Dictionary<ToothWorkPrintModel, int> idMapping = new Dictionary<ToothWorkPrintModel, int>();
                foreach (var tpm in _toothList)
                {
                    // Stored ids are die number plus 100, e.g. "103" is die 3; ids that do not
                    // parse as numbers throw.
                    int toothId = int.Parse(tpm.ToothId) - 100;
                    tpm.ToothIdLocalized = multiDie[toothId].Label;
                    idMapping[tpm] = toothId;
                }
                //Then the remaining dies that don't have a matching ToothWork, create a ToothWorkPrintModel without a ToothWork
                var fullRange = Enumerable.Range(1, this._multiDie.DieCount);
                // Dies without a tooth work still get a row so every die from 1 to DieCount
                // appears.
                var missingDieIds = fullRange.Except(this._treatment2Print.ToothList.Select(tw => int.Parse(tw.ToothId) - 100));
                foreach (var id in missingDieIds)
                {
                    ToothWorkPrintModel toothWithoutWork = new ToothWorkPrintModel((ToothWork)null);
                    toothWithoutWork.ToothIdLocalized = multiDie[id].Label;
                    idMapping[toothWithoutWork] = id;
                    this._toothList.Add(toothWithoutWork);
                }
                //Finally sort by die IDs
                this._toothList.Sort((ToothWorkPrintModel x, ToothWorkPrintModel y) => idMapping[x].CompareTo(idMapping[y]));
                //Last ToothWorkItem has to only print the footer (seal and image), but not print header
                var lastTooth = this._toothList.LastOrDefault();
                if (lastTooth != null)
                {
                    lastTooth.IsLast = true;
                }
            }
            else
            {
                //Create ToothWorkPrintModel that don't have an underlying ToothWork, just the tooth Number, as maybe only one or two from entirety of upper jar was ordered, in the print, all teeth should appear
                var extendedTeethNumbers = new List<int>();
                // Each quadrant holds eight positions, e.g. 11 to 18.
                extendedTeethNumbers.AddRange(Enumerable.Range(11, 8));
                extendedTeethNumbers.AddRange(Enumerable.Range(21, 8));
                extendedTeethNumbers.AddRange(Enumerable.Range(31, 8));
                extendedTeethNumbers.AddRange(Enumerable.Range(41, 8));
                // A tooth work with a non-numeric id throws here; ordered teeth are excluded so
                // each position appears once.
                var missingReplaceTeeth = extendedTeethNumbers.Except(this._treatment2Print.ToothList.Select(tw => int.Parse(tw.ToothId)));
                foreach (var tn in missingReplaceTeeth)
                {
                    ToothWorkPrintModel toothWithoutWork = new ToothWorkPrintModel(tn);
                    this._toothList.Add(toothWithoutWork);
                }
            }
        }
        /// <summary>
        /// Gets the dental DB TOOTH list.
        /// </summary>
        /// <value>
        /// The dental DB TOOTH list.
        /// </value>
        public IList<ToothWorkPrintModel> ToothList { get { return _toothList; } }
        /// <summary>
        /// Gets the quandrant1.
        /// </summary>
        /// <value>
        /// The quandrant1.
        /// </value>
        public IEnumerable<ToothWorkPrintModel> Quandrant1 { get { return GetTeethInQuadrant(1); } }
        /// <summary>
        /// Gets the quandrant2.
        /// </summary>
        /// <value>
        /// The quandrant2.
        /// </value>
        public IEnumerable<ToothWorkPrintModel> Quandrant2 { get { return GetTeethInQuadrant(2); } }
        /// <summary>
        /// Gets the quandrant3.
        /// </summary>
        /// <value>
        /// The quandrant3.
        /// </value>
        public IEnumerable<ToothWorkPrintModel> Quandrant3 { get { return GetTeethInQuadrant(3); } }
        /// <summary>
        /// Gets the quandrant4.
        /// </summary>
        /// <value>
        /// The quandrant4.
        /// </value>
        public IEnumerable<ToothWorkPrintModel> Quandrant4 { get { return GetTeethInQuadrant(4); } }
        /// <summary>
        /// Selects rows by the first digit of ToothId, so multi-die rows ("1xx") all fall into
        /// quadrant 1 and empty-id rows into none.
        /// </summary>
        private IEnumerable<ToothWorkPrintModel> GetTeethInQuadrant(int quandrant)
        {
            var res = this._toothList.Where(t => t.ToothId.StartsWith(quandrant + "")).ToList();
            // Quadrants 1 and 4 are sorted in descending order to run right to left; every id in
            // the quadrant must parse as a number.
            res.Sort((ToothWorkPrintModel t1, ToothWorkPrintModel t2) => (quandrant == 1 || quandrant == 4 ? -1 : 1) * dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(int.Parse(t1.ToothId)).CompareTo(dorlaNia.ToothServices.TOOTH_NUMBER_TO_EXTENDED(int.Parse(t2.ToothId))));
            return res;
        }
        /// <summary>
        /// Case name used for print.
        /// </summary>
        public string Project
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.GetProjectId();
            }
        }
        /// <summary>
        /// File name used for print.
        /// </summary>
        public string FileName
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.StorageName();
            }
        }
        /// <summary>
        /// Initial directory used for print dialog.
        /// </summary>
        public string InitialDirectory
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.GetProjectAbsolutePath();
            }
        }
        /// <summary>
        /// Patient name for print.
        /// </summary>
        public string Patient
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.PatientName;
            }
        }
        /// <summary>
        /// Patient Day of Birth for print.
        /// </summary>
        public DateTime? PatientDayOfBirth
        {
            get
            {
                if (this._treatment2Print != null && this._treatment2Print.Patient != null)
                {
                    return this._treatment2Print.Patient.DateOfBirth;
                }
                return null;
            }
        }
        /// <summary>
        /// Practice name used for print.
        /// </summary>
        public string Client
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                // The practice id is formatted by the configured pattern, e.g. "<id>, <practice
                // name>"; Practice must not be null.
                string clientName = string.Format("{0}, {1}", string.Format(Config.ApplicationSettings.ClientIdFormat, this._treatment2Print.Practice.Id.PracticeId), this._treatment2Print.PracticeName);
                if(this._treatment2Print.Practice.Laboratory.IsDentalShareLab())
                {
                    // Shared labs print the lab and practice names together in place of the id
                    // form.
                    clientName = ConfigBase.Translation.StringFormat("PrintView.Client.ComposedName", this._treatment2Print.Practice.Laboratory.LaboratoryName, this._treatment2Print.PracticeName);
                }
                return clientName;
            }
        }
        /// <summary>
        /// Technician name used for print.
        /// </summary>
        public string Technician
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;

                if (this._treatment2Print.Technician == null)
                    return string.Empty;
                return string.Format("{0}, {1}", string.Format(Config.ApplicationSettings.TechIdFormat, this._treatment2Print.Technician.TechnicianId), this._treatment2Print.TechnicianName);
            }
        }
        /// <summary>
        /// Date used for print.
        /// </summary>
        public string ProjectCreated
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.DateString;
            }
        }
        /// <summary>
        /// Laboratory name used for print.
        /// </summary>
        public string Laboratory
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return string.Format("{0}, {1}", string.Format(Config.ApplicationSettings.ClientIdFormat, this._treatment2Print.Practice.Id.LaboratoryId), this._treatment2Print.Practice.Laboratory.LaboratoryName);
            }
        }
        /// <summary>
        /// Gets a value indicating whether [show laboratory].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show laboratory]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLaboratory
        {
            get
            {
                if (this._treatment2Print == null)
                    return false;
                // A lab id of zero, or a shared lab already named in Client, hides the laboratory
                // line.
                return this._treatment2Print.Practice.Id.LaboratoryId != 0 && !this._treatment2Print.Practice.Laboratory.IsDentalShareLab();
            }
        }
        /// <summary>
        /// Gets a value indicating whether [show technician].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show technician]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowTechnician
        {
            get
            {
                return Config.ApplicationSettings.TechnicianSelectionEnabled;
            }
        }
        /// <summary>
        /// Unique identifier used for print.
        /// </summary>
        public string UniqueId
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.ProjectUniqueId;
            }
        }
        /// <summary>
        /// Case identifier used for print.
        /// </summary>
        public string CaseID
        {
            get
            {
                if (this._treatment2Print == null)
                    return string.Empty;
                return this._treatment2Print.CaseId;
            }
        }
        /// <summary>
        /// Gets the build nr.
        /// </summary>
        /// <value>
        /// The build nr.
        /// </value>
        public string BuildNr
        {
            get
            {
                return Config.ApplicationSettings.VendorProductVersion + " - " + ConfigBase.Translation["PrintView.Build"] + " " + Config.ApplicationSettings.EngineBuild;
            }
        }
        /// <summary>
        /// Gets the current date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public string Date
        {
            get
            {
                return DateTime.Now.ToString();
            }
        }
        /// <summary>
        /// Project notes.
        /// </summary>
        public string Notes
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Unlike most properties here, this and ScanType do not check for a missing
                // treatment.
                var customInfoFields = this._treatment2Print.CustomInfoFieldList;
                var notes = this._treatment2Print.Notes;
                bool anyCustomInfoField = (customInfoFields != null && customInfoFields.Any());
                if (anyCustomInfoField)
                {
                    foreach (var cf in customInfoFields)
                    {
                        // A null field value prints as an empty string after the colon.
                        sb.AppendFormat("{0}: {1}", cf.Description, cf.Value ?? "");
                        sb.AppendLine();
                    }
                }
                if (!string.IsNullOrEmpty(notes))
                {
                    // A blank line separates the custom fields from the free notes only when both
                    // are present.
                    if (anyCustomInfoField)
                    {
                        sb.AppendLine();
                    }
                    sb.AppendLine(notes);
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Gets the type of the scan.
        /// </summary>
        /// <value>
        /// The type of the scan.
        /// </value>
        public string ScanType
        {
            get
            {
                // The lookup ignores case; a null Value falls back to the raw text.
                var antagonistType = this._treatment2Print.TreatmentParameterList.FirstOrDefault(p => p.ShortName.Equals("AntagonistType", StringComparison.InvariantCultureIgnoreCase));
                if (antagonistType == null)
                    return string.Empty;
                if (antagonistType.Value == null)
                    return ConfigBase.Translation["PrintView.ScanType"] + ": " + antagonistType.ValueString;
                return ConfigBase.Translation["PrintView.ScanType"] + ": " + antagonistType.Value.Description;
            }
        }
        /// <summary>
        /// Gets the uses separate gingiva scan.
        /// </summary>
        /// <value>
        /// The uses separate gingiva scan.
        /// </value>
        public string UsesSeparateGingivaScan
        {
            get
            {
                if (!this.IsGingivaScanRequired)
                    return string.Empty;
                return ConfigBase.Translation["PrintView.UsesSeparateGingivaScan"];
            }
        }
        /// <summary>
        /// Gets the uses separate situ scan.
        /// </summary>
        /// <value>
        /// The uses separate situ scan.
        /// </value>
        public string UsesSeparateSituScan
        {
            get
            {
                if (!this.IsPreopScanRequired)
                    return string.Empty;
                return ConfigBase.Translation["PrintView.UsesSeparateSituScan"];
            }
        }
        /// <summary>
        /// Gets the uses separate waxup scan.
        /// </summary>
        /// <value>
        /// The uses separate waxup scan.
        /// </value>
        public string UsesSeparateWaxupScan
        {
            get
            {
                if (!this.IsWaxupScanRequired)
                    return string.Empty;
                return ConfigBase.Translation["PrintView.UsesSeparateWaxupScan"];
            }
        }
        /// <summary>
        /// Gets a value indicating whether [is gingiva scan required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is gingiva scan required]; otherwise, <c>false</c>.
        /// </value>
        public bool IsGingivaScanRequired
        {
            get
            {
                // Case-level flags are true when any row needs that scan; placeholder rows always
                // report false.
                return this.ToothList.Any(t => t.IsGingivaScanRequired);
            }
        }
        /// <summary>
        /// Gets a value indicating whether [is preop scan required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is preop scan required]; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreopScanRequired
        {
            get
            {
                return this.ToothList.Any(t => t.IsPreopScanRequired);
            }
        }
        /// <summary>
        /// Gets a value indicating whether [is waxup scan required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is waxup scan required]; otherwise, <c>false</c>.
        /// </value>
        public bool IsWaxupScanRequired
        {
            get
            {
                return this.ToothList.Any(t => t.IsWaxupScanRequired);
            }
        }
        /// <summary>
        /// Determines whether the tooth is at the end or the beginning of the jaw.
        /// </summary>
        /// <param name="id">Dental id.</param>
        /// <returns>
        ///   <c>true</c> if the specified id is the last tooth of a quadrant; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEndOrBeginOfJaw(string id)
        {
            if (id == null)
                return false;
            // Only the wisdom-tooth positions 18, 28, 38 and 48 count.
            return id.Equals("18") || id.Equals("28") || id.Equals("38") || id.Equals("48");
        }
        /// <summary>
        /// Determines whether [is jaw middle right quarter] [the specified identifier].
        /// </summary>
        /// <param name="id">The tooth identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is jaw middle right quarter] [the specified identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsJawMiddleRightQuarter(string id)
        {
            if (id == null)
                return false;
            return id.Equals("21") || id.Equals("31");
        }
        /// <summary>
        /// Determines whether [is jaw middle left quarter] [the specified identifier].
        /// </summary>
        /// <param name="id">The tooth identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is jaw middle left quarter] [the specified identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsJawMiddleLeftQuarter(string id)
        {
            if (id == null)
                return false;
            return id.Equals("11") || id.Equals("41");
        }
        /// <summary>
        /// Determines whether [is in the bridge] [the specified bridge nr].
        /// </summary>
        /// <param name="bridgeNr">The bridge nr.</param>
        /// <returns>
        ///   <c>true</c> if [is in the bridge] [the specified bridge nr]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInTheBridge(string bridgeNr)
        {
            var bl = BridgesList;
            if (bl == null)
                return false;
            // Matches bridge ids as strings, so "1" does not match "11".
            return bl.FirstOrDefault(x => x.ContainsID(bridgeNr)) != null;
        }
        /// <summary>
        /// Gets the bridges list.
        /// </summary>
        /// <value>
        /// The bridges list.
        /// </value>
        public List<BridgeInfo> BridgesList
        {
            get
            {
                if (this._treatment2Print == null)
                    return null;
                // Built once and cached; later changes to the treatment's bridges are not seen.
                if (this._BridgesList != null)
                    return this._BridgesList;
                this._BridgesList = new List<BridgeInfo>();
                foreach (var tb in this._treatment2Print.GetBridgesInTreatment())
                {
                    string bridgeIdAnatomic = tb.BridgeId;
                    // Bridge ids are colon-separated tooth ids, e.g. "13:12:11" gives three teeth.
                    var bridgeTeeth = bridgeIdAnatomic.Split(':');
                    // The first listed tooth must exist in ToothList; its material and shade
                    // become the bridge description, e.g. "Zirconia,A2".
                    var firstTooth = this.ToothList.FirstOrDefault(x => x.ToothId == bridgeTeeth[0]);
                    this._BridgesList.Add(new BridgeInfo(bridgeTeeth, TeethNumberingHelper.IsUpperTooth(bridgeTeeth[0]), bridgeTeeth.Length, firstTooth.Material + (string.IsNullOrEmpty(firstTooth.Color) ? string.Empty : "," + firstTooth.Color)));
                }
                return this._BridgesList;
            }
        }
    }
}
