/*
 * Shows a dialog control either embedded in the treatment view or in its own full-screen window.
 * Embedding is chosen when at least one configured minimum size is set and the main window meets
 * both minimums. An embedded dialog is removed through its RequestClosing event, and the method
 * returns null for it. A windowed dialog's window is returned only when it is shown without
 * blocking.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalConfig;
using DentalDB.DentalObjects.Utils;
using DentalDB.Views.Interfaces;

namespace DentalDB.Utils
{
    public static class DialogHelper
    {
        public static Window ShowDialog(IDentalToolWindowConfirmOrRequestClosing dialog, ITreatmentView treatmentview, bool HideMainView = false, bool ShowAsDialog = true, bool MakeTransparent = false)
        {
            // When both minimums are zero, the dialog is never embedded. An unset minimum of zero
            // is met by any size; for example, with a minimum height of 600 and width 0, the
            // dialog is embedded whenever the main window is at least 600 tall.
            if (Config.ApplicationSettings.ShowDialogsInMainWindowMinHeight != 0
                || Config.ApplicationSettings.ShowDialogsInMainWindowMinWidth != 0)
            {
                if (Application.Current.MainWindow.Height >= Config.ApplicationSettings.ShowDialogsInMainWindowMinHeight
                    && Application.Current.MainWindow.Width >= Config.ApplicationSettings.ShowDialogsInMainWindowMinWidth)
                {
                    treatmentview.SetDialog(dialog as UIElement, HideMainView);
                    dialog.RequestClosing += s => treatmentview.UnSetDialog(s);
                    return null;
                }
            }
            // if showdialog -> show as dialog -> ShowDialog() -> wait until dialog is closed
            var window = UI.CreateOrActivateFullScreenWindow(dialog as UserControl, string.Empty);
            if (window != null)
            {
                if (MakeTransparent)
                {
                    window.WindowStyle = WindowStyle.None;
                    window.AllowsTransparency = true;
                    window.Background = Brushes.Transparent;
                }
                if (ShowAsDialog)
                {
                    // Blocks until the window closes and then falls through to return null, so
                    // modal callers get no window back.
                    window.ShowDialog();
                }
                else
                {
                    // show without blocking
                    window.Show();
                    return window;
                }
            }
            return null;
        }
    }
}
