// Replacement for the maker's WPFToothSelectionControlv2 library (not to be had): the tooth chart
// of the treatment view, in its plainest form: one button per tooth (upper jaw 18-28 above, lower
// jaw 48-38 below). A click reports the tooth, dragging one tooth onto another reports both, and a
// tooth's tooltip is asked for when it opens.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WPFToothSelectionControlv2
{
    public class ToothChart : UserControl
    {
        private static readonly int[][] Rows =
        {
            new[] { 18, 17, 16, 15, 14, 13, 12, 11, 21, 22, 23, 24, 25, 26, 27, 28 },
            new[] { 48, 47, 46, 45, 44, 43, 42, 41, 31, 32, 33, 34, 35, 36, 37, 38 }
        };

        private int _pressedTooth;
        private Point _pressedAt;

        public ToothChart()
        {
            var grid = new UniformGrid { Rows = 2, Columns = 16 };
            foreach (int[] row in Rows)
            {
                foreach (int tooth in row)
                {
                    grid.Children.Add(CreateToothButton(tooth));
                }
            }
            Content = grid;
        }

        /// <summary>
        /// A tooth was clicked.
        /// </summary>
        public event EventHandler<ToothEventArgs> ToothClicked;

        /// <summary>
        /// A tooth (first argument) was dragged onto another one (second argument).
        /// </summary>
        public event Action<ToothEventArgs, ToothEventArgs> ToothDropped;

        /// <summary>
        /// Gives the tooltip content of a tooth (null: no tooltip).
        /// </summary>
        public Func<int, object> ToolTipProvider { get; set; }

        private Button CreateToothButton(int tooth)
        {
            var button = new Button { Content = I18nLabel(tooth), Margin = new Thickness(1), MinWidth = 28, AllowDrop = true, ToolTip = string.Empty };
            button.Click += (s, e) => ToothClicked?.Invoke(this, new ToothEventArgs(tooth));
            button.PreviewMouseLeftButtonDown += (s, e) =>
            {
                _pressedTooth = tooth;
                _pressedAt = e.GetPosition(this);
            };
            button.PreviewMouseMove += (s, e) =>
            {
                Vector moved = e.GetPosition(this) - _pressedAt;
                if (e.LeftButton == MouseButtonState.Pressed && _pressedTooth == tooth
                    && (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    _pressedTooth = 0;
                    DragDrop.DoDragDrop(button, tooth, DragDropEffects.Copy);
                }
            };
            button.Drop += (s, e) =>
            {
                if (e.Data.GetDataPresent(typeof(int)))
                {
                    ToothDropped?.Invoke(new ToothEventArgs((int)e.Data.GetData(typeof(int))), new ToothEventArgs(tooth));
                }
            };
            button.ToolTipOpening += (s, e) =>
            {
                object tip = ToolTipProvider == null ? null : ToolTipProvider(tooth);
                if (tip == null)
                {
                    e.Handled = true;
                }
                else
                {
                    button.ToolTip = tip;
                }
            };
            return button;
        }

        private static string I18nLabel(int tooth)
        {
            return DentalConfig.I18nProvider.GetToothNumberForDisplay(tooth);
        }
    }
}
