// Replacement for Itenso's ListViewLayout library (a public library that no registry serves): lays
// out the columns of a list view by their fixed, range and proportional widths.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout
{
    /// <summary>
    /// Fixed columns keep their width, range columns stay within their bounds, other columns keep
    /// the width they have; proportional columns share what is left of the list's width by their
    /// ratios (when there are none, the range fill columns take it). The layout is made again
    /// whenever the list changes its size.
    /// </summary>
    public class ListViewLayoutManager
    {
        private readonly ListView _listView;

        public ListViewLayoutManager(ListView listView)
        {
            _listView = listView;
            _listView.Loaded += (sender, e) => Refresh();
            _listView.SizeChanged += (sender, e) => Refresh();
        }

        public void Refresh()
        {
            var gridView = _listView.View as GridView;
            if (gridView == null || _listView.ActualWidth <= 0)
            {
                return;
            }
            double spare = Math.Max(0, _listView.ActualWidth - SystemParameters.VerticalScrollBarWidth - 4);
            double ratios = 0;
            foreach (GridViewColumn column in gridView.Columns)
            {
                double fixedWidth = FixedColumn.GetWidth(column);
                double ratio = ProportionalColumn.GetWidth(column);
                if (!double.IsNaN(ratio))
                {
                    ratios += ratio;
                    continue;
                }
                if (!double.IsNaN(fixedWidth))
                {
                    column.Width = fixedWidth;
                }
                else if (!double.IsNaN(RangeColumn.GetMinWidth(column)))
                {
                    column.Width = Clamp(double.IsNaN(column.Width) ? column.ActualWidth : column.Width, column);
                }
                spare -= double.IsNaN(column.Width) ? column.ActualWidth : column.Width;
            }
            spare = Math.Max(0, spare);
            if (ratios > 0)
            {
                foreach (GridViewColumn column in gridView.Columns.Where(c => !double.IsNaN(ProportionalColumn.GetWidth(c))))
                {
                    column.Width = spare * ProportionalColumn.GetWidth(column) / ratios;
                }
                return;
            }
            foreach (GridViewColumn column in gridView.Columns.Where(RangeColumn.GetIsFillColumn))
            {
                double width = Clamp(column.Width + spare, column);
                spare -= width - column.Width;
                column.Width = width;
            }
        }

        private static double Clamp(double width, GridViewColumn column)
        {
            double min = RangeColumn.GetMinWidth(column);
            double max = RangeColumn.GetMaxWidth(column);
            if (!double.IsNaN(max))
            {
                width = Math.Min(width, max);
            }
            return double.IsNaN(min) ? width : Math.Max(width, min);
        }
    }
}
