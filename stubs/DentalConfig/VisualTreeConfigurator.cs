// Replacement for the maker's DentalConfig library (not to be had): the translation of the texts
// of a view.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalConfig
{
    public static class VisualTreeConfigurator
    {
        private static readonly DependencyProperty[] TextProperties =
        {
            ContentControl.ContentProperty,
            HeaderedContentControl.HeaderProperty,
            HeaderedItemsControl.HeaderProperty,
            TextBlock.TextProperty,
            FrameworkElement.ToolTipProperty,
            Window.TitleProperty
        };

        /// <summary>
        /// Translates the texts written into a view and its children: each text is taken as a
        /// translation key (an unknown key stays as it is). Bound values are left alone.
        /// </summary>
        public static void Walk(DependencyObject root)
        {
            foreach (DependencyProperty property in TextProperties)
            {
                string text = root.ReadLocalValue(property) as string;
                if (!string.IsNullOrEmpty(text))
                {
                    root.SetValue(property, ConfigBase.Translation[text]);
                }
            }
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject element = child as DependencyObject;
                if (element != null)
                {
                    Walk(element);
                }
            }
        }

        /// <summary>
        /// Lets WPF carry out the pending layout and rendering before the caller goes on.
        /// </summary>
        public static void DoWPFRedrawEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Render, new System.Action(() => { }));
        }
    }
}
