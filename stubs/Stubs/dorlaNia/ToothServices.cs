// Replacement for the dorlaNia tooth library (not to be had): conversions of tooth numbers.
namespace dorlaNia
{
    public static class ToothServices
    {
        /// <summary>
        /// The three-digit form of a two-digit FDI tooth number (quadrant times 100 plus the
        /// position from the midline: 13 gives 103, 48 gives 408), which sorts the teeth of a
        /// quadrant from the midline outwards. Numbers that are no FDI tooth (such as die numbers
        /// 101 and up) stay as they are.
        /// </summary>
        public static int TOOTH_NUMBER_TO_EXTENDED(int toothNumber)
        {
            if (toothNumber >= 11 && toothNumber <= 89 && toothNumber % 10 != 0)
            {
                return toothNumber / 10 * 100 + toothNumber % 10;
            }
            return toothNumber;
        }
    }
}
