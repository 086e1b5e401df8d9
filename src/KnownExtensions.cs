namespace DentalDB
{
    /// <summary>
    /// File extensions of the data files the program reads from a project folder.
    /// </summary>
    public static class KnownExtensions
    {
        /// <summary>
        /// Implant-planning info file, e.g. "20160102-120334-P42-upperjaw.implant_planning_info".
        /// </summary>
        public const string ImplantPlanningExtension = ".implant_planning_info";

        /// <summary>
        /// DICOM info file (<see cref="Utils.ImplantPlanning.DicomInfo"/>) written beside a project.
        /// </summary>
        public const string DicomInfoExtension = ".dicom_info";

        /// <summary>
        /// The program's own project file.
        /// </summary>
        public const string DentalProjectExtension = ".dentalProject";
    }
}
