// Replacement for the maker's DentalConfig library (not to be had): the tooth numbering schemes a
// user can choose.
namespace DentalConfig
{
    public enum DentalNotation
    {
        /// <summary>FDI two-digit numbers (11-48, deciduous 51-85), as the program stores them.</summary>
        FDI,
        /// <summary>Universal (ADA) numbers 1-32, deciduous teeth A-T.</summary>
        Universal
    }
}
