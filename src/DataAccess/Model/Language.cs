using System.Globalization;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A language offered for laboratories and practices: ISO short name (as stored) and display name.
    /// </summary>
    public class Language
    {
        public Language(string shortName)
        {
            ShortName = shortName;
            try
            {
                FullName = new CultureInfo(shortName).DisplayName;
            }
            catch (CultureNotFoundException)
            {
                FullName = shortName;
            }
        }

        public string ShortName { get; private set; }

        public string FullName { get; private set; }

        public override string ToString()
        {
            return ShortName;
        }
    }
}
