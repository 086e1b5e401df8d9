// Replacement for the maker's DentalConfig library (not to be had): writing text to the clipboard.
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace DentalConfig.Config
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// Puts text on the clipboard, trying again for a while when another program holds it;
        /// with keepAfterExit the text stays there after the program ends. False when it failed.
        /// </summary>
        public static bool SetClipboardData(string text, bool keepAfterExit)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    Clipboard.SetDataObject(text, keepAfterExit);
                    return true;
                }
                catch (COMException)
                {
                    Thread.Sleep(100);
                }
            }
            return false;
        }
    }
}
