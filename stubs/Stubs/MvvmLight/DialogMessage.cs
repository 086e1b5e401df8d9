// Replacement for MVVM Light's DialogMessage (GalaSoft.MvvmLight.Messaging), which the served
// MvvmLightLibs 5.4.1.1 no longer holds for .NET Framework: a message asking a view to show a
// message box and to pass the user's answer back.
using System;
using System.Windows;

namespace GalaSoft.MvvmLight.Messaging
{
    public class DialogMessage
    {
        private readonly Action<MessageBoxResult> _callback;

        public DialogMessage(string content, Action<MessageBoxResult> callback)
        {
            Content = content;
            _callback = callback;
            Button = MessageBoxButton.OK;
        }

        public string Content { get; private set; }

        public string Caption { get; set; }

        public MessageBoxButton Button { get; set; }

        /// <summary>
        /// Hands the user's answer to the sender's callback.
        /// </summary>
        public void ProcessCallback(MessageBoxResult result)
        {
            if (_callback != null)
            {
                _callback(result);
            }
        }
    }
}
