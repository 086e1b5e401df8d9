// Replacement for the maker's DentalConfig library (not to be had): the maker's branding
// (customised program names, logos and splash screens sold to resellers). A plain stand-in: this
// replacement holds no branding, so customising is allowed for no build and nothing is branded.
namespace DentalConfig
{
    public static class AppHelper
    {
        /// <summary>
        /// Whether the build with that id may be customised; no build may here.
        /// </summary>
        public static bool IsCustomizingAllowed(int compiledId)
        {
            return false;
        }

        /// <summary>
        /// Loads the branding; there is none to load.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Ends the program when the branding does not belong to it; with no branding nothing can
        /// mismatch.
        /// </summary>
        public static void VerifyBrandingMatchOrDie()
        {
        }

        /// <summary>
        /// The branded splash screen of the application, null when it has none (always here).
        /// </summary>
        public static SolverenSplashScreen GetCustomizedSplashScreenOrNull(DentalApps application)
        {
            return null;
        }
    }
}
