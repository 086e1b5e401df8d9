namespace DentalDB.DentalObjects
{
    /// <summary>
    /// The two production modes of the treatment editor (switched by the SwitchProductionMode
    /// command, which cycles through the values in order).
    /// </summary>
    public enum ProductionModes
    {
        /// <summary>
        /// One job per patient: tooth works with connectors and bridges.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Batch jobs on a die plate: each tooth id is a die that carries a description.
        /// </summary>
        MultiDie = 1
    }
}
