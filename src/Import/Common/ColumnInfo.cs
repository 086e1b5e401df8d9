namespace DentalDB.Import.Common
{
    /// <summary>
    /// A column of a notification list: its header's translation key and the shown entry property.
    /// </summary>
    public class ColumnInfo
    {
        public ColumnInfo(string headerTranslationKey, string propertyName)
        {
            HeaderTranslationKey = headerTranslationKey;
            PropertyName = propertyName;
        }

        public string HeaderTranslationKey { get; private set; }

        public string PropertyName { get; private set; }
    }
}
