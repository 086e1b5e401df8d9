namespace DentalDB.Base.WorkParameters.Model.Treatment
{
    /// <summary>
    /// One value of a project (treatment) parameter.
    /// </summary>
    public class TextualTreatmentParameterValue
    {
        public TextualTreatmentParameter Parameter { get; set; }

        public string ShortName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Offered only when both jaws have restorations.
        /// </summary>
        public bool DisabledOnSingleJaw { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Description) ? ShortName : Description;
        }
    }
}
