using System.Collections.Generic;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Treatment;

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

        private JobCustomInfoField _field;

        public string Value { get; set; }

        /// <summary>
        /// The field of the material configuration; null until resolved (Treatment.UpdateWorkParams).
        /// </summary>
        public JobCustomInfoField Field
        {
            get { return _field; }
            set
            {
                _field = value;
                if (value != null)
                {
                    FieldId = value.ShortName;
                }
            }
        }

        /// <summary>
        /// Every required field has a value.
        /// </summary>
        public static bool AllValuesSet(IEnumerable<ValuedJobCustomInfoField> fields)
        {
            return fields.All(f => f.Field == null || !f.Field.IsRequired || !string.IsNullOrWhiteSpace(f.Value));
        }

        public ValuedJobCustomInfoField CloneField()
        {
            var copy = (ValuedJobCustomInfoField)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }

        /// <summary>
        /// The field's caption (its short name while the field is unresolved).
        /// </summary>
        public string Description
        {
            get { return Field != null ? Field.Description : FieldId; }
        }
    }
}
