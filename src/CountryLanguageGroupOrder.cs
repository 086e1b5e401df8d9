namespace DentalDB
{
    /// <summary>
    /// Grouping of the country and language lists of the practice forms.
    /// </summary>
    public enum CountryLanguageGroupOrder
    {
        /// <summary>One list without groups.</summary>
        None,

        /// <summary>
        /// In the groups of country.sort / language.sort; an entry listed under several groups is
        /// shown in each of them.
        /// </summary>
        CustomOrder
    }
}
