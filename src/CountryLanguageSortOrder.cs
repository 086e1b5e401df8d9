namespace DentalDB
{
    /// <summary>
    /// Order of the country and language lists of the practice forms.
    /// </summary>
    public enum CountryLanguageSortOrder
    {
        /// <summary>By display name.</summary>
        Normal,

        /// <summary>In the order of country.sort / language.sort in the configuration folder.</summary>
        CustomOrder
    }
}
