// Replacement for the maker's MultiDiePlugin.Common library (not to be had): the dies of a
// multi-die (batch) job.
namespace MultiDiePlugin.Common
{
    public interface IMultiDie
    {
        /// <summary>
        /// The number of dies; they are numbered 1 to DieCount.
        /// </summary>
        int DieCount { get; }

        /// <summary>
        /// The die of that number.
        /// </summary>
        IDieUnit this[int dieNumber] { get; }
    }
}
