/*
 * Gives Language items the same ordering: first by their short name's place in the language sort
 * file, then by full name when places are equal.
 */
using System.Collections;
using DentalDB.DataAccess.Model;

namespace DentalDB.DentalObjects.Utils.Comparer
{
    /// <summary>
    /// Orders <see cref="Language"/> items as the language.sort file lists them.
    /// </summary>
    public class LanguageCustomSort : IComparer
    {
        private readonly CountryLanguageSortFile _file;

        public LanguageCustomSort(string sortFilePath)
        {
            // The file is parsed once per comparer, so changes to the file take effect only in a
            // newly created comparer.
            _file = new CountryLanguageSortFile(sortFilePath);
        }

        public int Compare(object x, object y)
        {
            // These casts throw for items that are not Language.
            var languageX = (Language)x;
            var languageY = (Language)y;
            return _file.Compare(languageX.ShortName, languageX.FullName, languageY.ShortName, languageY.FullName);
        }
    }
}
