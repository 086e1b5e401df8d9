using System.Collections.Generic;

namespace DentalDB.Utils
{
    /// <summary>
    /// Tooth IDs are kept in display order from the patient's right to left, upper jaw first, then
    /// lower jaw.
    /// </summary>
    public class TeethNumberingHelper
    {
        #region Lists of the known teeth IDs

        /// <remarks>(needed in order to be able to change order)</remarks>
        static List<string> _upperTeeth = new List<string>()
        {
             "18", "17", "16", "15", "14", "13", "12", "11", "21", "22", "23", "24", "25", "26", "27", "28"
        };

        /// <remarks>(needed in order to be able to change order)</remarks>
        static List<string> _lowerTeeth = new List<string>()
        {
             "48", "47", "46", "45", "44", "43", "42", "41", "31", "32", "33", "34", "35", "36", "37", "38"
        };
        #endregion

        public static bool IsUpperTooth(string toothID)
        {
            return (_upperTeeth.Contains(toothID));
        }

        /// <summary>
        /// Returns the position within the tooth's own jaw (0..15), so for example "18" and "48"
        /// both give 0; unknown IDs give -1.
        /// </summary>
        public static int IndexOfTooth(string toothID)
        {
            // The upper list is checked first, and an ID that is in neither list falls through to
            // -1.
            if (_upperTeeth.Contains(toothID))
            {
                return _upperTeeth.IndexOf(toothID);
            }
            if (_lowerTeeth.Contains(toothID))
            {
                return _lowerTeeth.IndexOf(toothID);
            }
            return -1;
        }

        /// <summary>
        /// The tooth ID at a position (0..15) of the upper or lower jaw.
        /// </summary>
        public static string ToothIdAt(bool upper, int index)
        {
            return upper ? _upperTeeth[index] : _lowerTeeth[index];
        }
    }
}
