// Replacement for the maker's DentalConfig library (not to be had): how materials are ordered in
// material lists.
namespace DentalConfig.ApplicationSettings
{
    public enum MaterialSortOrder
    {
        /// <summary>As the material configuration defines them.</summary>
        DefinitionTableOrder,
        /// <summary>By full name.</summary>
        LongNameAlphabetical,
        /// <summary>By the material configuration's sort list or the file material.sort.</summary>
        CustomSortOrder
    }
}
