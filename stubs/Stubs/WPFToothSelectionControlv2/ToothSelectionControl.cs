// Replacement for the maker's WPFToothSelectionControlv2 library (not to be had): the dongle
// query of the tooth selection control. A device stand-in: it always reports that no dongle is
// plugged in.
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
    }
}
