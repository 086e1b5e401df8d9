namespace DentalDB
{
    /// <summary>
    /// Compiled id used for the license check.
    /// </summary>
    public class LCDefinitions
    {
        /// <summary>
        /// Passed to the license check at start-up.
        /// </summary>
        public const int CompiledID = 6;
    }
}
