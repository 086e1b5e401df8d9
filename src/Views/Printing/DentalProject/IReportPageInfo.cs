namespace DentalDB.Views.Printing.DentalProject
{
    /// <summary>
    /// A report page whose notes may not all fit on it.
    /// </summary>
    public interface IReportPageInfo
    {
        /// <summary>
        /// Returns the part of the notes that did not fit on this page, prefixed with an ellipsis,
        /// or an empty string.
        /// </summary>
        string GetNotFittingText();
    }
}
