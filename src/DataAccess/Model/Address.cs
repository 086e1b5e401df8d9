namespace DentalDB.DataAccess.Model
{
    /// <summary>
    /// Postal address of a laboratory or practice (a mapped component); Country holds the
    /// country's short name.
    /// </summary>
    public class Address
    {
        public virtual string Street { get; set; }

        public virtual string Zip { get; set; }

        public virtual string City { get; set; }

        public virtual string Country { get; set; }
    }
}
