// Replacement for the maker's WPFToothSelectionControlv2 library (not to be had): the set-up of
// the licence check. A stand-in for a device check: the dongle it checks is always
// Dongle.NoDongle, so the check never passes.
using System;

namespace WPFToothSelectionControlv2
{
    public static class DentalLCTSC
    {
        /// <summary>
        /// The program's compiled id that the dongle must be licensed for.
        /// </summary>
        internal static int CompiledId { get; private set; }

        /// <summary>
        /// The program's own check of the dongle, asked when the licence is checked (not here: the
        /// program sets up its modes after this call).
        /// </summary>
        internal static Func<Dongle, bool> AdditionalDongleCheck { get; private set; }

        public static void Init(int compiledId, Func<Dongle, bool> additionalDongleCheck)
        {
            CompiledId = compiledId;
            AdditionalDongleCheck = additionalDongleCheck;
        }
    }
}
