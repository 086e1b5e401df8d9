namespace DentalDB.DentalObjects
{
    /// <summary>
    /// The treatment editor's production modes: a normal job, a multi-die (batch) job, and the
    /// special views the editor switches to.
    /// </summary>
    public enum ProductionModes
    {
        Normal,
        MultiDie,
        Connector,
        AUFTRAG,
        TEMPLATE,
        GoldChart
    }
}
