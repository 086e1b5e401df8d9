// Replacement for the maker's DentalConfig library (not to be had): the notations of tooth
// numbers that the user can choose.
namespace DentalConfig
{
    public enum NotationType
    {
        /// <summary>FDI two-digit notation (11 to 48), the one the program stores.</summary>
        Fdi,

        /// <summary>Universal notation (1 to 32).</summary>
        Universal
    }
}
