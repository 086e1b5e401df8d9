// Replacement for Itenso's ListViewLayout library (a public library that no registry serves): a
// list column that takes a share of the list's spare width.
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout
{
    public static class ProportionalColumn
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterAttached(
            "Width", typeof(double), typeof(ProportionalColumn), new PropertyMetadata(double.NaN));

        public static double GetWidth(DependencyObject column)
        {
            return (double)column.GetValue(WidthProperty);
        }

        /// <summary>
        /// The column gets the share ratio / (sum of all ratios) of the width that the other
        /// columns leave; a ratio of 0 hides it.
        /// </summary>
        public static void ApplyWidth(GridViewColumn column, double ratio)
        {
            column.ClearValue(FixedColumn.WidthProperty);
            column.ClearValue(RangeColumn.MinWidthProperty);
            column.SetValue(WidthProperty, ratio);
        }
    }
}
