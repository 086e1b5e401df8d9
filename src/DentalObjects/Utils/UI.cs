using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalDB.DentalObjects.Utils
{
    /// <summary>
    /// Windows of the program's screens.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// A maximised window owned by the main window that shows the control, closed when the
        /// control asks to be closed. When a window with a control of that type is open already, it
        /// is brought to the front instead and null is returned.
        /// </summary>
        public static Window CreateOrActivateFullScreenWindow(UserControl control, string title)
        {
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (DentalToolWindowBase.BringToolWindowToForegroundIfExistsAndReturn(control.GetType(), owner) != null)
            {
                return null;
            }
            var window = new DentalToolWindowBase(owner, control, title);
            window.SizeToContent = SizeToContent.Manual;
            window.WindowState = WindowState.Maximized;
            return window;
        }
    }
}
