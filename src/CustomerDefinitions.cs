/*
 * Holds the about window's licensed-to label text, initially empty and reassignable.
 */
using DentalConfig;

namespace DentalDB
{
    public static class CustomerDefinitions
    {
				public static string AboutWindow_LicensedToLabelText = "";
    }
}
