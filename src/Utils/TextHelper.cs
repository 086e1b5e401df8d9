/*
 * Works out which tail of a TextBlock's text was cut off when rendered, so that it can be shown
 * elsewhere with a leading ellipsis.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;

namespace DentalDB.Utils
{
    public static class TextHelper
    {
        /// <returns>empty string if text fits</returns>
        public static string GetNotFittingText(TextBlock textBlock)
        {
            if (textBlock == null)
            {
                throw new ArgumentNullException("textBlock");
            }
            string text = textBlock.Text;
            if (String.IsNullOrEmpty(text))
            {
                return text;
            }
            if (textBlock.Text.Length == 0)
            {
                return "";
            }

            // The rendered string is treated as the leading part of the text, without its line
            // breaks, so the breaks are counted and added back as an offset into the source text.
            string formattedText = UIHelper.GetTextFromVisual(textBlock);
            string textValidPartOnly = text.Substring(0, formattedText.Length);
            int count = textValidPartOnly.Count(f => f == '\r' || f == '\n');
            for (int i = 1; i <= count; i++)
            {
                if (text[(formattedText.Length - 1) + i] == '\r' ||
                    text[(formattedText.Length - 1) + i] == '\n')
                {
                    count++;
                }
            }
            bool textWasChopped = !(formattedText.Length + count == text.TrimEnd('\r', '\n').Length);
            if (textWasChopped)
            {
                char ellipses = '…';
                int ellipsesLength = 0;
                if (formattedText.EndsWith(ellipses.ToString()))
                {
                    ellipsesLength = 1;
                }
                // Example: text "abcdef" rendered as "abc…" has length 4; the ellipsis is
                // discounted, which gives "…def", the same result as when "abc" is rendered
                // without one.
                return ellipses + text.Substring(formattedText.Length - ellipsesLength + count);
            }
            return "";
        }
    }
}
