namespace DentalDB.Base.WorkParameters.Model.Treatment.Parameters
{
    /// <summary>
    /// A parameter defined by the material configuration: its name and how it is shown.
    /// </summary>
    public abstract class AParameter
    {
        public string ShortName { get; set; }

        public bool HiddenFromUser { get; set; }

        public bool AdvancedParameter { get; set; }

        /// <summary>
        /// The translation key of a parameter's display name.
        /// </summary>
        public static string TranslateKey(string parameterName)
        {
            return "WorkParameter." + parameterName;
        }

        public override string ToString()
        {
            return ShortName;
        }
    }
}
