// Replacement for the maker's DentalConfig library (not to be had): the answer of a multi message box
// with options.
namespace DentalConfig
{
    public class MultiMessageBoxWithOptionsResult<T>
    {
        public MultiMessageBoxWithOptionsResult(int result, T selectedOption)
        {
            Result = result;
            SelectedOption = selectedOption;
        }

        /// <summary>
        /// Index of the button chosen, -1 when the box was closed without a choice.
        /// </summary>
        public int Result { get; private set; }

        /// <summary>
        /// The option selected when the box closed (default when none).
        /// </summary>
        public T SelectedOption { get; private set; }
    }
}
