using System.Collections.Generic;

namespace DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent
{
    /// <summary>
    /// The values a dependent parameter offers when its parent has the value named by
    /// <see cref="ValueReference"/>.
    /// </summary>
    public class DependentValueEntry
    {
        public string ValueReference { get; set; }

        public IList<DependentParamTextValue> ValueList { get; } = new List<DependentParamTextValue>();
    }
}
