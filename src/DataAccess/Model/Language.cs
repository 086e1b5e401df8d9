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

        /// <summary>
        /// Equal by short name, so that a form's selection built from a stored short name finds
        /// its entry in the offered list.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Language;
            return other != null && other.ShortName == ShortName;
        }

        public override int GetHashCode()
        {
            return ShortName == null ? 0 : ShortName.GetHashCode();
        }

        public override string ToString()
        {
            return ShortName;
        }
    }
}
