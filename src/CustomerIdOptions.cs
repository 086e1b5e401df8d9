namespace DentalDB
{
    /// <summary>
    /// Number of digits a typed practice (customer) id must have.
    /// </summary>
    public class CustomerIdOptions
    {
        public int MinLength { get; set; } = 1;

        /// <summary>
        /// Nine digits, so that every id fits the practice id (an int).
        /// </summary>
        public int MaxLength { get; set; } = 9;
    }
}
