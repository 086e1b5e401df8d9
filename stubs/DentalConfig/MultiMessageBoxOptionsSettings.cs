// Replacement for the maker's DentalConfig library (not to be had): the option list that a multi
// message box with options offers above its buttons.
using System.Collections.Generic;
using System.Windows;

namespace DentalConfig
{
    public class MultiMessageBoxOptionsSettings<T>
    {
        /// <param name="titleKey">Translation key of the heading of the list.</param>
        /// <param name="itemTemplate">How an option is shown.</param>
        /// <param name="options">The options.</param>
        /// <param name="preselected">Indexes of the options selected at the start (the first one counts).</param>
        public MultiMessageBoxOptionsSettings(string titleKey, DataTemplate itemTemplate, List<T> options, List<int> preselected)
        {
            TitleKey = titleKey;
            ItemTemplate = itemTemplate;
            Options = options;
            Preselected = preselected ?? new List<int>();
        }

        public string TitleKey { get; private set; }

        public DataTemplate ItemTemplate { get; private set; }

        public List<T> Options { get; private set; }

        public List<int> Preselected { get; private set; }
    }
}
