namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A numeric parameter: a range (<see cref="NumericParameterRanged"/>) or a list of values
    /// (<see cref="NumericEnumParameter"/>).
    /// </summary>
    public abstract class NumericParameter : AParameter
    {
    }
}
