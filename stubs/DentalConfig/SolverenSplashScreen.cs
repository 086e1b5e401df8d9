// Replacement for the maker's DentalConfig library (not to be had): the splash screen shown while a
// program starts.
using System;
using System.Reflection;
using System.Windows;

namespace DentalConfig
{
    /// <summary>
    /// Shows an image that the program carries as a resource (build action Resource, e.g.
    /// "splash.png" in the program's folder) until it is closed.
    /// </summary>
    public class SolverenSplashScreen
    {
        private readonly SplashScreen _splashScreen;

        public SolverenSplashScreen(string imageName)
        {
            _splashScreen = new SplashScreen(Assembly.GetEntryAssembly(), imageName);
        }

        public void Show()
        {
            _splashScreen.Show(false, true);
        }

        /// <summary>
        /// Closes the splash screen, fading it out over the given time.
        /// </summary>
        public void Close(TimeSpan fadeOutDuration)
        {
            _splashScreen.Close(fadeOutDuration);
        }
    }
}
