// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): a list
// view whose rows are sorted by the column whose header the user clicks.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    /// <summary>
    /// Sorts by the SortPropertyName of its <see cref="SortableGridViewColumn"/>s. A click on a
    /// header sorts by that column, ascending; a second click on the same header turns the order.
    /// </summary>
    public class SortableListView : ListView
    {
        public SortableListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnHeaderClicked));
        }

        public SortableGridViewColumn SortColumn { get; set; }

        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Sorts the rows by <see cref="SortColumn"/> in <see cref="SortDirection"/>; without a sort
        /// column the rows stay in their order.
        /// </summary>
        public void Sort()
        {
            Items.SortDescriptions.Clear();
            if (SortColumn != null && !string.IsNullOrEmpty(SortColumn.SortPropertyName))
            {
                Items.SortDescriptions.Add(new SortDescription(SortColumn.SortPropertyName, SortDirection));
            }
        }

        /// <summary>
        /// Sorts by the column marked IsDefaultSortColumn, if there is one.
        /// </summary>
        public void SortByDefaultColumn()
        {
            var gridView = View as GridView;
            SortableGridViewColumn column = gridView == null ? null
                : gridView.Columns.OfType<SortableGridViewColumn>().FirstOrDefault(c => c.IsDefaultSortColumn);
            if (column != null)
            {
                SortColumn = column;
                Sort();
            }
        }

        private void OnHeaderClicked(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            var column = header == null ? null : header.Column as SortableGridViewColumn;
            if (column == null || string.IsNullOrEmpty(column.SortPropertyName))
            {
                return;
            }
            SortDirection = column == SortColumn && SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortColumn = column;
            Sort();
        }
    }
}
