namespace DentalDB.TreatmentPreview
{
    /// <summary>
    /// The storage location of a <see cref="LocalProcessStep"/>.
    /// </summary>
    public enum Position
    {
        Default
    }
}
