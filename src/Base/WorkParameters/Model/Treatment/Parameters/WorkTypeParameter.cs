namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A parameter as a work definition uses it: the parameter, the lab's default value and
    /// whether the work definition hides it.
    /// </summary>
    public abstract class WorkTypeParameter<TParameter> where TParameter : AParameter
    {
        public TParameter Parameter { get; set; }

        public string ShortName
        {
            get { return Parameter.ShortName; }
        }

        public bool HiddenFromUser { get; set; }

        public bool AdvancedParameter
        {
            get { return Parameter.AdvancedParameter; }
        }

        /// <summary>
        /// Hidden when the work definition or the parameter itself hides it.
        /// </summary>
        public bool IsHiddenFromUser()
        {
            return HiddenFromUser || Parameter.HiddenFromUser;
        }
    }
}
