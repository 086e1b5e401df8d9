/*
 * Holds one order-list row of a treatment as plain properties, and raises PropertyChanged only for
 * the values a list view changes in place: Moonlighting, Flags (with the IsUnread view of it) and
 * IsLoaded. The full constructor fills every column value at once. The remaining read-only
 * properties recompute display strings and storage paths from the stored columns each time they
 * are read, so they follow any later property change without notifications.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// A row of the order list, read by query from the Treatment table (no tooth works).
    /// </summary>
    public class TreatmentDescription : INotifyPropertyChanged
    {
        /// <summary>
        /// Bit 0 of Flags; IsUnread reads and writes only this bit and leaves the other bits as
        /// they are.
        /// </summary>
        private const long UnreadFlag = 1;

        private int _moonlighting;
        private long _flags;
        private bool _isLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public TreatmentDescription()
        {
        }

        /// <summary>
        /// Writes _moonlighting and _flags straight to the fields, so building a row raises no
        /// change notifications; practiceId and practiceName land in ClientId and ClientName, and
        /// PatientDayOfBirth is not set here and stays null.
        /// </summary>
        public TreatmentDescription(long recordId, DateTime date, long trayNo, int laboratoryId, string laboratoryName,
            int practiceId, string practiceName, string country, int patientId, string patientFirstName, string patientLastName,
            int technicianId, string technicianFirstName, string technicianLastName, string notes, int moonlighting, long flags,
            string importedFromPath, Guid? projectGUID, string dentalshareStatus)
        {
            RecordId = recordId;
            Date = date;
            TrayNo = trayNo;
            LaboratoryId = laboratoryId;
            LaboratoryName = laboratoryName;
            ClientId = practiceId;
            ClientName = practiceName;
            Country = country;
            PatientId = patientId;
            PatientFirstName = patientFirstName;
            PatientLastName = patientLastName;
            TechnicianId = technicianId;
            TechnicianFirstName = technicianFirstName;
            TechnicianLastName = technicianLastName;
            Notes = notes;
            _moonlighting = moonlighting;
            _flags = flags;
            ImportedFromPath = importedFromPath;
            ProjectGUID = projectGUID;
            DentalshareStatus = dentalshareStatus;
        }

        public long RecordId { get; set; }

        public DateTime Date { get; set; }

        public long TrayNo { get; set; }

        public int LaboratoryId { get; set; }

        public string LaboratoryName { get; set; }

        public int ClientId { get; set; }

        public string ClientName { get; set; }

        public string Country { get; set; }

        public int PatientId { get; set; }

        public string PatientFirstName { get; set; }

        public string PatientLastName { get; set; }

        public DateTime? PatientDayOfBirth { get; set; }

        public int? TechnicianId { get; set; }

        public string TechnicianFirstName { get; set; }

        public string TechnicianLastName { get; set; }

        public string Notes { get; set; }

        public string ImportedFromPath { get; set; }

        public Guid? ProjectGUID { get; set; }

        public string DentalshareStatus { get; set; }

        /// <summary>
        /// 1 hides the row, 0 shows it.
        /// </summary>
        public int Moonlighting
        {
            get { return _moonlighting; }
            set { _moonlighting = value; OnPropertyChanged("Moonlighting"); }
        }

        public long Flags
        {
            get { return _flags; }
            // IsUnread is announced as well, because its value is computed from Flags.
            set { _flags = value; OnPropertyChanged("Flags"); OnPropertyChanged("IsUnread"); }
        }

        public bool IsUnread
        {
            get { return (Flags & UnreadFlag) != 0; }
            // Goes through the Flags setter, so both notifications fire; e.g. Flags 6 set to
            // unread becomes 7, and Flags 7 set to read becomes 6.
            set { Flags = value ? Flags | UnreadFlag : Flags & ~UnreadFlag; }
        }

        /// <summary>
        /// Marks the order that is open in the editor.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { _isLoaded = value; OnPropertyChanged("IsLoaded"); }
        }

        public bool IsLocal
        {
            // A row counts as local when ImportedFromPath is null or empty; any path marks it as
            // imported.
            get { return string.IsNullOrEmpty(ImportedFromPath); }
        }

        public string PatientName
        {
            // String concatenation treats null as empty, so first name "A" with no last name gives
            // "A " with a trailing space.
            get { return PatientFirstName + " " + PatientLastName; }
        }

        public string TechnicianName
        {
            get { return TechnicianFirstName + " " + TechnicianLastName; }
        }

        /// <summary>
        /// The client name; for an imported order from another laboratory also that laboratory.
        /// </summary>
        public string ClientNameImportAware
        {
            // Local rows and rows with LaboratoryId 0 show the bare client name; an imported row
            // with client "X" from laboratory "Y" shows "X (Y)".
            get { return IsLocal || LaboratoryId == 0 ? ClientName : ClientName + " (" + LaboratoryName + ")"; }
        }

        public string UniqueId
        {
            // Empty string when the row has no project GUID.
            get { return ProjectGUID.HasValue ? ProjectGUID.Value.ToString() : ""; }
        }

        public string FullPath
        {
            // Joins the configured data storage path with the storage name from GetProjectId.
            get { return Path.Combine(Config.ApplicationSettings.DataStoragePath, GetProjectId()); }
        }

        public string GetProjectId()
        {
            // The storage name is derived from Date and TrayNo only, so changing either of them
            // makes FullPath point elsewhere.
            return Treatment.GetStorageName(Date, TrayNo);
        }

        private void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
