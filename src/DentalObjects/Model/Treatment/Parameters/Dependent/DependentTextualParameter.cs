using System.Collections.Generic;
using System.Linq;

namespace DentalDB.DentalObjects.Model.Treatment.Parameters.Dependent
{
    /// <summary>
    /// A textual parameter whose values depend on the value of its parent (a textual parameter or
    /// another dependent parameter). Its <see cref="UniqueId"/> is the path of short names from the
    /// textual parameter down to it, joined by '/'.
    /// </summary>
    public class DependentTextualParameter
    {
        public const char PathSeparator = '/';

        public string ShortName { get; set; }

        public string UniqueId { get; set; }

        public IList<DependentValueEntry> DependentValues { get; } = new List<DependentValueEntry>();

        /// <summary>
        /// The dependent parameters whose values follow from this one's value.
        /// </summary>
        public IList<DependentTextualParameter> DependentParameterList { get; } = new List<DependentTextualParameter>();

        /// <summary>
        /// The values offered for the given parent value (its short name counts); empty when the
        /// parent value offers none.
        /// </summary>
        public IEnumerable<DependentParamTextValue> GetDependentValuesFromObject(object parentValue)
        {
            DependentValueEntry entry = FindEntry(parentValue);
            return entry == null ? Enumerable.Empty<DependentParamTextValue>() : entry.ValueList;
        }

        /// <summary>
        /// The child parameters, when this parameter applies to the given parent value; else empty.
        /// </summary>
        public IEnumerable<DependentTextualParameter> GetDependentParametersFromObject(object parentValue)
        {
            return FindEntry(parentValue) == null ? Enumerable.Empty<DependentTextualParameter>() : DependentParameterList;
        }

        private DependentValueEntry FindEntry(object parentValue)
        {
            string reference = parentValue == null ? null : parentValue.ToString();
            return DependentValues.FirstOrDefault(e => e.ValueReference == reference);
        }
    }
}
