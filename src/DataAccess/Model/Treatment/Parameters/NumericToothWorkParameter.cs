namespace DentalDB.DataAccess.Model.Treatment.Parameters
{
    public class NumericToothWorkParameter : AToothWorkParameter
    {
        public new double? Value { get; set; }

        /// <summary>
        /// The parameter of the material configuration (with its range); null until resolved
        /// (Treatment.UpdateWorkParams, CustomWorkDefinitionDAO.GetCustomWorkDefinition).
        /// </summary>
        public DentalDB.Base.WorkParameters.Model.Treatment.Parameters.NumericParameter NumParameter { get; set; }

        protected override object GetValue()
        {
            return Value;
        }
    }
}
