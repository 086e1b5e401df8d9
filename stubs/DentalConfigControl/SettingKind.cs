// Replacement for the maker's DentalConfigControl library (not to be had): the kinds of editor of
// a setting on the settings page.
namespace DentalConfigControl
{
    internal enum SettingKind
    {
        Text,
        Boolean,
        List,
        Directory
    }
}
