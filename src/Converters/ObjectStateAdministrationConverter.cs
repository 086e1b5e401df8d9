using DentalConfig;

namespace DentalDB.Converters
{
    /// <summary>
    /// Converts an <see cref="object"/> to translation
    /// </summary>
    public class ObjectStateAdministrationConverter
    {
        /// <summary>
        /// Converts an <see cref="object"/> to translation
        /// </summary>
        /// <param name="value"></param>
        public static object Convert(object value)
        {
            string xStateDescription = "";
            string xTranslationKey = "DentalDB.UI.Global.";

            // A null record means it has not been saved yet, so it is labelled as a new entry.
            if (value == null) // New
            {
                xTranslationKey += "NewEntry";
                xStateDescription = "New entry";
            }
            else
            {
                xTranslationKey += "Edit";
                xStateDescription = "Edit";
            }

            // The English text stays as the result when no translation exists for the key.
            ConfigBase.Translation.TryTranslate(xTranslationKey, ref xStateDescription);
            return xStateDescription;
        }
    }
}
