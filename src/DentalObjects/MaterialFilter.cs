namespace DentalDB.DentalObjects
{
    /// <summary>
    /// One machine of a material configuration: the materials it can produce, matched by a regular
    /// expression on their short names.
    /// </summary>
    public class MaterialFilter
    {
        public string Keyword { get; set; }

        public string Description { get; set; }

        public string Regexp { get; set; }

        /// <summary>
        /// The user may switch this machine off.
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// The machine is on unless the user switched it off.
        /// </summary>
        public bool IsEnabledForUserSelection { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? Keyword : Description;
        }
    }
}
