using System.Globalization;

namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// A country offered for addresses: ISO short name (as stored) and display name.
    /// </summary>
    public class Country
    {
        public Country(string shortName)
        {
            ShortName = shortName;
            try
            {
                FullName = new RegionInfo(shortName).DisplayName;
            }
            catch (System.ArgumentException)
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
