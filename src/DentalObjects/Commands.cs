using System.Windows.Input;

namespace DentalDB.DentalObjects
{
    /// <summary>
    /// The program's routed commands; their handlers are registered by the controllers.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Opens the practice screen; parameter { laboratory, practice }.
        /// </summary>
        public static readonly RoutedUICommand EditPractice = new RoutedUICommand("EditPractice", "EditPractice", typeof(Commands));

        /// <summary>
        /// Opens the technician screen; parameter { laboratory, technician }.
        /// </summary>
        public static readonly RoutedUICommand EditTechnician = new RoutedUICommand("EditTechnician", "EditTechnician", typeof(Commands));

        /// <summary>
        /// Opens the patient screen; parameter { practice, patient }.
        /// </summary>
        public static readonly RoutedUICommand EditPatient = new RoutedUICommand("EditPatient", "EditPatient", typeof(Commands));

        /// <summary>
        /// Starts a new treatment.
        /// </summary>
        public static readonly RoutedUICommand NewTreatment = new RoutedUICommand("NewTreatment", "NewTreatment", typeof(Commands));

        /// <summary>
        /// Creates a treatment from an iTero scan.
        /// </summary>
        public static readonly RoutedUICommand NewTreatmentFromiTero = new RoutedUICommand("NewTreatmentFromiTero", "NewTreatmentFromiTero", typeof(Commands));

        /// <summary>
        /// Creates a treatment from a 3M scan.
        /// </summary>
        public static readonly RoutedUICommand NewTreatmentFromThreeM = new RoutedUICommand("NewTreatmentFromThreeM", "NewTreatmentFromThreeM", typeof(Commands));

        /// <summary>
        /// Creates a treatment from a TRIOS scan.
        /// </summary>
        public static readonly RoutedUICommand NewTreatmentFromTrios = new RoutedUICommand("NewTreatmentFromTrios", "NewTreatmentFromTrios", typeof(Commands));

        /// <summary>
        /// Creates a treatment from an E4D scan.
        /// </summary>
        public static readonly RoutedUICommand NewTreatmentFromE4D = new RoutedUICommand("NewTreatmentFromE4D", "NewTreatmentFromE4D", typeof(Commands));

        /// <summary>
        /// Saves the current treatment.
        /// </summary>
        public static readonly RoutedUICommand SaveTreatment = new RoutedUICommand("SaveTreatment", "SaveTreatment", typeof(Commands));

        /// <summary>
        /// Opens the list of stored treatments to load one.
        /// </summary>
        public static readonly RoutedUICommand LoadTreatment = new RoutedUICommand("LoadTreatment", "LoadTreatment", typeof(Commands));

        /// <summary>
        /// Prints the current treatment.
        /// </summary>
        public static readonly RoutedUICommand PrintTreatment = new RoutedUICommand("PrintTreatment", "PrintTreatment", typeof(Commands));

        /// <summary>
        /// Uploads the current treatment (FTP).
        /// </summary>
        public static readonly RoutedUICommand UploadTreatment = new RoutedUICommand("UploadTreatment", "UploadTreatment", typeof(Commands));

        /// <summary>
        /// Copies the current treatment to the network folder.
        /// </summary>
        public static readonly RoutedUICommand NetworkCopyingTreatment = new RoutedUICommand("NetworkCopyingTreatment", "NetworkCopyingTreatment", typeof(Commands));

        /// <summary>
        /// Shares the current treatment over DentalShare.
        /// </summary>
        public static readonly RoutedUICommand DentalShareUploadTreatment = new RoutedUICommand("DentalShareUploadTreatment", "DentalShareUploadTreatment", typeof(Commands));

        /// <summary>
        /// Imports a dental project file.
        /// </summary>
        public static readonly RoutedUICommand ImportTreatment = new RoutedUICommand("ImportTreatment", "ImportTreatment", typeof(Commands));

        /// <summary>
        /// Duplicates the current treatment.
        /// </summary>
        public static readonly RoutedUICommand DuplicateTreatment = new RoutedUICommand("DuplicateTreatment", "DuplicateTreatment", typeof(Commands));

        /// <summary>
        /// Closes the program.
        /// </summary>
        public static readonly RoutedUICommand CloseApplication = new RoutedUICommand("CloseApplication", "CloseApplication", typeof(Commands));

        /// <summary>
        /// Switches the production mode.
        /// </summary>
        public static readonly RoutedUICommand SwitchProductionMode = new RoutedUICommand("SwitchProductionMode", "SwitchProductionMode", typeof(Commands));

        /// <summary>
        /// Switches the material configuration of the current treatment.
        /// </summary>
        public static readonly RoutedUICommand SwitchWorkParamsDB = new RoutedUICommand("SwitchWorkParamsDB", "SwitchWorkParamsDB", typeof(Commands));

        /// <summary>
        /// Hides the given stored treatments (a list or one description) in the treatment list.
        /// </summary>
        public static readonly RoutedUICommand HideTreatment = new RoutedUICommand("HideTreatment", "HideTreatment", typeof(Commands));

        /// <summary>
        /// Shows the given hidden treatments again.
        /// </summary>
        public static readonly RoutedUICommand RestoreTreatment = new RoutedUICommand("RestoreTreatment", "RestoreTreatment", typeof(Commands));

        /// <summary>
        /// Purges hidden treatments from the database (optionally with their folders).
        /// </summary>
        public static readonly RoutedUICommand DeleteTreatment = new RoutedUICommand("DeleteTreatment", "DeleteTreatment", typeof(Commands));

        /// <summary>
        /// Opens the data folders of the given treatments in Explorer.
        /// </summary>
        public static readonly RoutedUICommand OpenInExplorerTreatment = new RoutedUICommand("OpenInExplorerTreatment", "OpenInExplorerTreatment", typeof(Commands));
    }
}
