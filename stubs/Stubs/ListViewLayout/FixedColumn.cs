// Replacement for Itenso's ListViewLayout library (a public library that no registry serves): a
// list column of fixed width.
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout
{
    public static class FixedColumn
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached(
            "Width", typeof(double), typeof(FixedColumn), new PropertyMetadata(double.NaN));

        public static double GetWidth(DependencyObject column)
        {
            return (double)column.GetValue(WidthProperty);
        }

        /// <summary>
        /// Gives the column this width whatever the list's width.
        /// </summary>
        public static void ApplyWidth(GridViewColumn column, double width)
        {
            column.ClearValue(RangeColumn.MinWidthProperty);
            column.ClearValue(ProportionalColumn.WidthProperty);
            column.SetValue(WidthProperty, width);
            column.Width = width;
        }
    }
}
