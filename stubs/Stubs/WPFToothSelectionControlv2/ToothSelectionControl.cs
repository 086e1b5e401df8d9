// Replacement for the maker's WPFToothSelectionControlv2 library (not to be had): the dongle
// query of the tooth selection control. A device stand-in: it always reports that no dongle is
// plugged in.
using System;

namespace WPFToothSelectionControlv2
{
    public static class ToothSelectionControl
    {
        /// <summary>
        /// The dongle plugged into this machine: always <see cref="Dongle.NoDongle"/> here, never null.
        /// </summary>
        public static Dongle GetDongle()
        {
            return Dongle.NoDongle;
        }

        /// <summary>
        /// The licence check made before tooth data is used: throws unless a dongle with a serial
        /// is plugged in and the program's own check (<see cref="DentalLCTSC.Init"/>) accepts it.
        /// With the absent dongle of this stand-in it always throws.
        /// </summary>
        public static void IDCheck()
        {
            Dongle dongle = GetDongle();
            bool licensed = !string.IsNullOrEmpty(dongle.SerialHex)
                && (DentalLCTSC.AdditionalDongleCheck == null || DentalLCTSC.AdditionalDongleCheck(dongle));
            if (!licensed)
            {
                throw new UnauthorizedAccessException("No licence dongle found.");
            }
        }
    }
}
