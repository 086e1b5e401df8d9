using DentalDB.Base.WorkParameters.Model;

namespace DentalDB.Base.WorkParameters.DAO
{
    /// <summary>
    /// The material list layout of a material configuration.
    /// </summary>
    public class MaterialListLayoutDAO
    {
        private readonly MaterialListLayout _layout;

        public MaterialListLayoutDAO(MaterialListLayout layout)
        {
            _layout = layout;
        }

        /// <summary>
        /// The layout, or null when the configuration sets none.
        /// </summary>
        public MaterialListLayout GetItem()
        {
            return _layout;
        }
    }
}
