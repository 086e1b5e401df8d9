namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// The group a material parameter value belongs to, e.g. a shade guide.
    /// </summary>
    public class Category
    {
        public string ShortName { get; set; }

        public string Description { get; set; }
    }
}
