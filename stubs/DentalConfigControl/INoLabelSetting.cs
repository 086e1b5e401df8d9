// Replacement for the maker's DentalConfigControl library (not to be had): an editor of its own
// that the settings page shows without a caption beside it.
namespace DentalConfigControl
{
    public interface INoLabelSetting
    {
        /// <summary>
        /// The setting's caption, which the page hands to the editor instead of showing it.
        /// </summary>
        string Description { get; set; }
    }
}
