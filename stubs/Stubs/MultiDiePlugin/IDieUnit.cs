// Replacement for the maker's MultiDiePlugin.Common library (not to be had): one die of a multi-die
// (batch) job.
namespace MultiDiePlugin.Common
{
    public interface IDieUnit
    {
        /// <summary>
        /// The die's number (1 = the first die).
        /// </summary>
        int DieId { get; }

        /// <summary>
        /// The die's label as the user sees it.
        /// </summary>
        string Label { get; }
    }
}
