/*
 * Builds a printable continuation page for project notes and works out which part of the notes did
 * not fit on it. The constructor fills the text block and project label, then runs the shared
 * visual tree configurator. GetNotFittingText compares the text read back from the rendered block
 * with the full text and returns the overflow, prefixed with an ellipsis.
 */
namespace DentalDB.Views.Printing.DentalProject
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NotesContinued.xaml
    /// </summary>
    public partial class NotesContinued : UserControl
    {
        /// <summary>
        /// Constructor for the continued notes page
        /// </summary>
        public NotesContinued(string text, string projectID)
        {
            this.InitializeComponent();

            this.tbContent.Text = text;
            this.lProjectId.Content = projectID;

            DentalConfig.VisualTreeConfigurator.Walk(this);
        }

        public string GetNotFittingText()
        {
            if (this.tbContent.Text.Length > 0)
            {
                // Only the length of this result is used, as the number of source characters that
                // fit.
                var fittingText = DentalGUIHelper.UIHelper.GetTextFromVisual(this.tbContent);

                var fittingPart = this.tbContent.Text.Substring(0, fittingText.Length);
                // Line breaks in the fitting part shift the cut point; for example, "ab\r\ncd"
                // counts 2.
                var countenter = fittingPart.Count(f => f == Convert.ToChar("\r"));
                var countEnterN = fittingPart.Count(f => f == Convert.ToChar("\n"));
                var removeenterchars = 0;
                removeenterchars = removeenterchars + countenter + countEnterN;
                // The bound is re-read on every pass, so each \r or \n found past the cut extends
                // the scan by one.
                for (int i = 1; (i <= removeenterchars); i++)
                {
                    if (this.tbContent.Text[fittingText.Length - 1 + i] == Convert.ToChar("\r")
                        || this.tbContent.Text[fittingText.Length - 1 + i] == Convert.ToChar("\n"))
                    {
                        removeenterchars = removeenterchars + 1;
                    }
                }

                // Trailing line breaks are ignored, so an overflow made only of blank lines
                // returns "".
                if ((fittingText.Length + removeenterchars) != this.tbContent.Text.TrimEnd('\r', '\n').Length)
                {
                    char ellipsis = '…';
                    int minus = 0;
                    // If the visible text already ends with an ellipsis, the cut moves back one
                    // character, so that character is carried over.
                    if (fittingText.EndsWith(ellipsis.ToString()))
                    {
                        minus = 1;
                    }

                    return ellipsis + this.tbContent.Text.Substring(fittingText.Length - minus + removeenterchars);
                }
            }

            return "";
        }
    }
}
