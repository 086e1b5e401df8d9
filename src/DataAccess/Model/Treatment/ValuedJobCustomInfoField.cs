using System.Collections.Generic;
using System.Linq;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// The value of a job custom info field of a treatment (table TreatmentCustomInfoFields);
    /// FieldId is the field's short name.
    /// </summary>
    public class ValuedJobCustomInfoField
    {
        public long Id { get; set; }

        public string FieldId { get; set; }

        public string Value { get; set; }

        public ValuedJobCustomInfoField CloneField()
        {
            var copy = (ValuedJobCustomInfoField)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
