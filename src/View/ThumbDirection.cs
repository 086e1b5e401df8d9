namespace DentalDB.View
{
    /// <summary>
    /// The direction in which <see cref="SolverenDocumentPageViewer"/> turns the page.
    /// </summary>
    public enum ThumbDirection
    {
        Forward,
        Backward
    }
}
