// Replacement for the maker's DentalConfigControl library (not to be had): the events of the
// settings page.
namespace DentalConfigControl
{
    public delegate void ConfigControlEventHandler(ConfigControl sender);
}
