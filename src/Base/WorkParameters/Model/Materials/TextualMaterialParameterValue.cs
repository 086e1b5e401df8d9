namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// One value of a material parameter.
    /// </summary>
    public class TextualMaterialParameterValue
    {
        public string ShortName { get; set; }

        public string Description { get; set; }

        public Category Category { get; set; }

        /// <summary>
        /// Shows Description, or ShortName when Description is null or empty.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? ShortName : Description;
        }
    }
}
