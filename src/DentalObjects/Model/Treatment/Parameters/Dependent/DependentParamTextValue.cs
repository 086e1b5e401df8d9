using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;

namespace DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent
{
    /// <summary>
    /// One value of a dependent textual parameter.
    /// </summary>
    public class DependentParamTextValue : ParamTextValue
    {
    }
}
