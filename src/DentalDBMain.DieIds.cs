using solverenScanManager;

namespace DentalDB
{
    /// <summary>
    /// The main window gives die labels to the material configuration switch (the treatment
    /// controller hands its view on as the converter).
    /// </summary>
    public partial class DentalDBMain : IDieIdToDieDisplayIdConverter
    {
        /// <summary>
        /// The die's description on the die plate, else its number.
        /// </summary>
        public string GetDisplayIdFromDieId(int dieId)
        {
            return GetDieDescriptionForDieId(dieId.ToString()) ?? dieId.ToString();
        }
    }
}
