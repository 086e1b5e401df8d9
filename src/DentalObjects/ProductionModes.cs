namespace DentalDB.DentalObjects
{
    /// <summary>
    /// How the editor works: one patient's order, or a batch of dies (multi-die). The values run
    /// from 0 without gaps, because the switch command cycles through them by number.
    /// </summary>
    /// <remarks>
    /// The controller pieces name the patient mode Normal, NormalMode, PROD, Connector, AUFTRAG and
    /// GoldChart (patient, bridges, material suggestion from the patient, practice defaults), and
    /// the batch mode MultiDie and TEMPLATE (die descriptions, batch job); they point at these two.
    /// </remarks>
    public enum ProductionModes
    {
        Normal = 0,
        MultiDie = 1
    }
}
