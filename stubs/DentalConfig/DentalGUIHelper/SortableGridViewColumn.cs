// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): a
// list column that a SortableListView can sort by.
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class SortableGridViewColumn : GridViewColumn
    {
        /// <summary>
        /// The property of the rows that the column sorts by.
        /// </summary>
        public string SortPropertyName { get; set; }

        /// <summary>
        /// The column that SortableListView.SortByDefaultColumn sorts by.
        /// </summary>
        public bool IsDefaultSortColumn { get; set; }
    }
}
