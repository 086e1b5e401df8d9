namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// Helpers on the parameters of a work definition.
    /// </summary>
    public static class WorkTypeParameterHelperClass
    {
        public static bool IsHiddenFromUser<TParameter>(WorkTypeParameter<TParameter> parameter) where TParameter : AParameter
        {
            return parameter.IsHiddenFromUser();
        }
    }
}
