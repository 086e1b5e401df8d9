// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): the
// program's button; here a plain button showing its content.
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class ImageAndTextButton : Button
    {
    }
}
