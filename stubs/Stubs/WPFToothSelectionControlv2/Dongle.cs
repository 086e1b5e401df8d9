// Replacement for the maker's WPFToothSelectionControlv2 library (not to be had): the licence
// dongle. A device, not rebuilt: this stand-in knows only the absent dongle, so every licence
// check that asks for a dongle refuses.
namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// A licence dongle as the program reads it. The only dongle there is here is
    /// <see cref="NoDongle"/>: no serial, no user id, no licensed module.
    /// </summary>
    public class Dongle
    {
        private Dongle()
        {
        }

        /// <summary>
        /// The dongle reported when none is plugged in.
        /// </summary>
        public static Dongle NoDongle { get; } = new Dongle();

        public string SerialHex { get; } = "";

        public string ExtendedSerialHex { get; } = "";

        public int UserId { get; }

        public int? UserIdOriginal { get; }

        public string DongleColor { get; }

        public bool IsChairsideDongle { get; }

        public bool IsImplantPlanningDongle { get; }

        public bool IsBasicAdvancedDongleType { get; }

        public bool IsAdvancedModuleActive { get; }

        public bool IsDemoDongle { get; }

        public bool IsPurpleDongle { get; }
    }
}
