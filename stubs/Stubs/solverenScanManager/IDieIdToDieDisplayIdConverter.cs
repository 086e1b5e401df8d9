// Replacement for the maker's solverenScanManager library (not to be had): what the multi-die view
// offers to name dies.
namespace solverenScanManager
{
    public interface IDieIdToDieDisplayIdConverter
    {
        /// <summary>
        /// The label under which the die of that id is shown.
        /// </summary>
        string GetDisplayIdFromDieId(int dieId);
    }
}
