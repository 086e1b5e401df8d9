// Replacement for the maker's DentalConfig library (not to be had): the result that content shown
// in a tool window gives its window when it closes.
namespace DentalConfig
{
    public interface IDentalToolWindowDialogResult
    {
        bool? DialogResult { get; }
    }
}
