// Replacement for the maker's DentalConfig library (not to be had): the request of a tool window's
// content to be closed.
using System.Windows;

namespace DentalConfig
{
    public delegate void RequestClosingEvent(UIElement sender);
}
