// Replacement for the maker's DentalConfig library (not to be had): the content of a tool window
// that asks its host to close it.
namespace DentalConfig
{
    public interface IDentalToolWindowConfirmOrRequestClosing
    {
        /// <summary>
        /// Whether the content may be closed now.
        /// </summary>
        bool ConfirmClosing();

        /// <summary>
        /// Raised when the content wants its host to close it.
        /// </summary>
        event RequestClosingEvent RequestClosing;
    }
}
