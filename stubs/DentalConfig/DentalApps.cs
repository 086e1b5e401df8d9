// Replacement for the maker's DentalConfig library (not to be had): the applications that the
// maker's programs can run as.
namespace DentalConfig
{
    public enum DentalApps
    {
        DentalDB,
        GettInMyMouth,
        ImplantPlanning,
        RaltaVia,
        // The program sets CurrentApp under the first names and reads it under these.
        TranslucentDentalChairside = GettInMyMouth,
        TranslucentImplantPlanning = ImplantPlanning
    }
}
