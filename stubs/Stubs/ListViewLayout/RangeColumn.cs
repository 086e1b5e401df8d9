// Replacement for Itenso's ListViewLayout library (a public library that no registry serves): a
// list column whose width stays within a range.
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout
{
    public static class RangeColumn
    {
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.RegisterAttached(
            "MinWidth", typeof(double), typeof(RangeColumn), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.RegisterAttached(
            "MaxWidth", typeof(double), typeof(RangeColumn), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty IsFillColumnProperty = DependencyProperty.RegisterAttached(
            "IsFillColumn", typeof(bool), typeof(RangeColumn), new PropertyMetadata(false));

        public static double GetMinWidth(DependencyObject column)
        {
            return (double)column.GetValue(MinWidthProperty);
        }

        public static double GetMaxWidth(DependencyObject column)
        {
            return (double)column.GetValue(MaxWidthProperty);
        }

        public static bool GetIsFillColumn(DependencyObject column)
        {
            return (bool)column.GetValue(IsFillColumnProperty);
        }

        public static void ApplyWidth(GridViewColumn column, double minWidth, double width, double maxWidth)
        {
            ApplyWidth(column, minWidth, width, maxWidth, false);
        }

        /// <summary>
        /// Starts the column at <paramref name="width"/> and keeps it between the bounds; a fill
        /// column also takes the list's spare width, up to its maximum.
        /// </summary>
        public static void ApplyWidth(GridViewColumn column, double minWidth, double width, double maxWidth, bool isFillColumn)
        {
            column.ClearValue(FixedColumn.WidthProperty);
            column.ClearValue(ProportionalColumn.WidthProperty);
            column.SetValue(MinWidthProperty, minWidth);
            column.SetValue(MaxWidthProperty, maxWidth);
            column.SetValue(IsFillColumnProperty, isFillColumn);
            column.Width = width;
        }
    }
}
