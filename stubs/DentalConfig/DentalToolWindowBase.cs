// Replacement for the maker's DentalConfig library (not to be had): the window that hosts a tool
// view (a user control) of a dental program.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    /// <summary>
    /// Hosts a user control. When the user closes the window, content that implements
    /// <see cref="IDentalToolWindowConfirmOrRequestClosing"/> is asked first (not when the content
    /// itself asked to be closed); content that implements <see cref="IDentalToolWindowDialogResult"/>
    /// gives its result to ShowDialog.
    /// </summary>
    public class DentalToolWindowBase : Window
    {
        private bool _closeRequestedByContent;
        private bool _closed;

        public DentalToolWindowBase(Window owner, UserControl content, string title)
        {
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }
            Content = content;
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            var closingContent = content as IDentalToolWindowConfirmOrRequestClosing;
            if (closingContent != null)
            {
                closingContent.RequestClosing += OnContentRequestsClosing;
            }
        }

        /// <summary>
        /// The open tool window of the owner (or of the program, without an owner) that hosts a
        /// control of that type, brought to the front; null when there is none.
        /// </summary>
        public static Window BringToolWindowToForegroundIfExistsAndReturn(Type contentType, Window owner)
        {
            var windows = owner != null ? owner.OwnedWindows.Cast<Window>()
                : Application.Current == null ? Enumerable.Empty<Window>() : Application.Current.Windows.Cast<Window>();
            DentalToolWindowBase window = windows.OfType<DentalToolWindowBase>()
                .FirstOrDefault(w => w.Content != null && w.Content.GetType() == contentType);
            if (window != null)
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Activate();
            }
            return window;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            var closingContent = Content as IDentalToolWindowConfirmOrRequestClosing;
            if (!_closeRequestedByContent && closingContent != null && !closingContent.ConfirmClosing())
            {
                e.Cancel = true;
                return;
            }
            var resultContent = Content as IDentalToolWindowDialogResult;
            if (resultContent != null)
            {
                try
                {
                    DialogResult = resultContent.DialogResult;
                }
                catch (InvalidOperationException)
                {
                    // Not shown by ShowDialog: there is no dialog result to give.
                }
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            var closingContent = Content as IDentalToolWindowConfirmOrRequestClosing;
            if (closingContent != null)
            {
                closingContent.RequestClosing -= OnContentRequestsClosing;
            }
            base.OnClosed(e);
        }

        private void OnContentRequestsClosing(UIElement sender)
        {
            _closeRequestedByContent = true;
            // Closed after the content's other listeners, which may close the window themselves.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_closed)
                {
                    Close();
                }
            }));
        }
    }
}
