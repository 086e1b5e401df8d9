// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had):
// helpers for WPF elements.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public static class UIHelper
    {
        /// <summary>
        /// The start of the text block's text that fits into its laid-out size, without its line
        /// breaks (as the lines show it); nothing fits into a block without size.
        /// </summary>
        public static string GetTextFromVisual(TextBlock textBlock)
        {
            string text = textBlock.Text ?? "";
            double width = textBlock.ActualWidth;
            double height = textBlock.ActualHeight;
            if (width <= 0 || height <= 0)
            {
                return "";
            }
            Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            int low = 0;
            int high = text.Length;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                FormattedText formatted = new FormattedText(text.Substring(0, middle), CultureInfo.CurrentCulture, textBlock.FlowDirection,
                    typeface, textBlock.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
                formatted.MaxTextWidth = width;
                if (formatted.Height <= height)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return text.Substring(0, low).Replace("\r", "").Replace("\n", "");
        }
    }
}
