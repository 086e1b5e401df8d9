/*
 * Sorts Country items through IComparer by short name position in the sort file, with ties broken
 * by full name. Both arguments must be Country, or the casts throw.
 */
using System.Collections;
using DentalDB.DataAccess.Model;

namespace DentalDB.DentalObjects.Utils.Comparer
{
    /// <summary>
    /// Orders <see cref="Country"/> items as the country.sort file lists them.
    /// </summary>
    public class CountryCustomSort : IComparer
    {
        private readonly CountryLanguageSortFile _file;

        public CountryCustomSort(string sortFilePath)
        {
            // The file is read once, here. File.ReadAllLines throws if the path cannot be read.
            _file = new CountryLanguageSortFile(sortFilePath);
        }

        public int Compare(object x, object y)
        {
            var countryX = (Country)x;
            var countryY = (Country)y;
            return _file.Compare(countryX.ShortName, countryX.FullName, countryY.ShortName, countryY.FullName);
        }
    }
}
