namespace DentalDB.View
{
    /// <summary>
    /// The direction in which <see cref="SolverenDocumentPageViewer"/> changes its zoom.
    /// </summary>
    public enum ZoomDirection
    {
        ZoomIn,
        ZoomOut
    }
}
