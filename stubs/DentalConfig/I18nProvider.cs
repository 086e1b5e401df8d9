// Replacement for the maker's DentalConfig library (not to be had): locale-dependent display of
// tooth numbers.
using System.Globalization;

namespace DentalConfig
{
    public static class I18nProvider
    {
        /// <summary>
        /// The tooth number (FDI, as the program stores it) in the numbering the settings choose
        /// (<see cref="ApplicationSettingsProviderBase.NotationType"/>). A number that is no FDI
        /// tooth, such as a die number, is shown as it is.
        /// </summary>
        public static string GetToothNumberForDisplay(int toothId)
        {
            int quadrant = toothId / 10;
            int position = toothId % 10;
            if (ConfigBase.ApplicationSettings.NotationType != NotationType.Universal || toothId < 11 || toothId > 85 || position == 0)
            {
                return toothId.ToString(CultureInfo.InvariantCulture);
            }
            if (quadrant <= 4 && position <= 8)
            {
                // Upper right to upper left gives 1-16, lower left to lower right 17-32.
                int universal = quadrant == 1 ? 9 - position : quadrant == 2 ? 8 + position : quadrant == 3 ? 25 - position : 24 + position;
                return universal.ToString(CultureInfo.InvariantCulture);
            }
            if (quadrant >= 5 && position <= 5)
            {
                // Deciduous teeth in the same order: A-J upper, K-T lower.
                int index = quadrant == 5 ? 5 - position : quadrant == 6 ? 4 + position : quadrant == 7 ? 15 - position : 14 + position;
                return ((char)('A' + index)).ToString();
            }
            return toothId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
