// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): a
// remembered sort of a list.
using System.ComponentModel;

namespace DentalGUIHelper
{
    public class SortInfo
    {
        /// <summary>
        /// The SortPropertyName of the column sorted by.
        /// </summary>
        public string ColumnId { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}
