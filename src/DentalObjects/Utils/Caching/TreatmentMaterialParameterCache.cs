/*
 * Remembers, per material, the last value set for each material property. Entries are keyed by the
 * material's short name, so two Material objects with the same short name share one set of values.
 */
using System.Collections.Generic;
using DentalDB.Base.WorkParameters.Model.Materials;

namespace DentalDB.DentalObjects.Utils.Caching
{
    /// <summary>
    /// The last chosen value of each material property per material, within one treatment.
    /// </summary>
    public class TreatmentMaterialParameterCache
    {
        private readonly Dictionary<string, Dictionary<MaterialProperty, TextualMaterialParameterValue>> _values =
            new Dictionary<string, Dictionary<MaterialProperty, TextualMaterialParameterValue>>();

        public bool ContainsMaterial(Material material)
        {
            // True once any value has been set for the material, even if the property asked about
            // later has none.
            return _values.ContainsKey(material.ShortName);
        }

        public bool ContainsValueFor(Material material, MaterialProperty property)
        {
            Dictionary<MaterialProperty, TextualMaterialParameterValue> values;
            return _values.TryGetValue(material.ShortName, out values) && values.ContainsKey(property);
        }

        public void SetValue(Material material, MaterialProperty property, TextualMaterialParameterValue value)
        {
            Dictionary<MaterialProperty, TextualMaterialParameterValue> values;
            if (!_values.TryGetValue(material.ShortName, out values))
            {
                values = new Dictionary<MaterialProperty, TextualMaterialParameterValue>();
                // Created on the first SetValue for this short name.
                _values[material.ShortName] = values;
            }
            // Overwrites any earlier value for the property, so only the last one chosen is kept.
            values[property] = value;
        }

        /// <summary>
        /// The remembered value, or null.
        /// </summary>
        public TextualMaterialParameterValue GetMaterialParameterValue(Material material, MaterialProperty property)
        {
            TextualMaterialParameterValue value = null;
            Dictionary<MaterialProperty, TextualMaterialParameterValue> values;
            if (_values.TryGetValue(material.ShortName, out values))
            {
                // If the property is missing, TryGetValue leaves value null. An unknown material
                // and an unknown property therefore both return null.
                values.TryGetValue(property, out value);
            }
            return value;
        }
    }
}
