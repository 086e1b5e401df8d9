namespace DentalDB.Views
{
    /// <summary>
    /// Raised by a details form after it saved its entry.
    /// </summary>
    public delegate void SaveButtonClickedHandler();
}
