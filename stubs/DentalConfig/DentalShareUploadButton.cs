// Replacement for the maker's DentalConfig library (not to be had): the DentalShare upload button,
// configured by its DentalShare configuration file.
namespace DentalConfig
{
    public class DentalShareUploadButton : ConfigFileButton
    {
    }
}
