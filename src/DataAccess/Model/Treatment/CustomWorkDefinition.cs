/*
 * Holds a practice's default parameter values for one work type and material, keyed by the short
 * names of both. Setting the work definition copies those names, and the static finders search a
 * parameter list by short name and parameter kind.
 */
using System.Collections.Generic;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.Base.WorkParameters.Model.Treatment.Parameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// A practice's own default parameter values for one work type and material (its
    /// client-specific defaults).
    /// </summary>
    public class CustomWorkDefinition
    {
        private WorkDefinition _workDefinition;

        public CustomWorkDefinition()
        {
            // The list starts empty, so callers can add to it without a null check.
            ParamList = new List<AToothWorkParameter>();
        }

        public long Id { get; set; }

        public Practice Practice { get; set; }

        public string WorkTypeString { get; set; }

        public string MaterialString { get; set; }

        public IList<AToothWorkParameter> ParamList { get; set; }

        /// <summary>
        /// The work definition these defaults are for; setting it stores its work type and material.
        /// </summary>
        public WorkDefinition WorkDefinitionEntry
        {
            get { return _workDefinition; }
            set
            {
                _workDefinition = value;
                // A null definition leaves the previous short names in place, so clearing it does
                // not clear the stored key.
                if (value != null)
                {
                    WorkTypeString = value.WorkType.ShortName;
                    MaterialString = value.Material.ShortName;
                }
            }
        }

        public static NumericToothWorkParameter FindNumericParameter(string shortName, IList<AToothWorkParameter> parameters)
        {
            // Returns the first numeric parameter with that short name, or null; a textual
            // parameter of the same name is skipped.
            return parameters.OfType<NumericToothWorkParameter>().FirstOrDefault(p => p.ShortName == shortName);
        }

        public static AToothWorkParameter FindTextualParameter(string shortName, IList<AToothWorkParameter> parameters)
        {
            // Only textual parameters are matched, though the result is typed as the base class.
            return parameters.OfType<TextualToothWorkParameter>().FirstOrDefault(p => p.ShortName == shortName);
        }

        public static AToothWorkParameter FindTextualParameter(TextualParameter parameter, IList<AToothWorkParameter> parameters)
        {
            // A null parameter gives null without searching the list.
            return parameter == null ? null : FindTextualParameter(parameter.ShortName, parameters);
        }
    }
}
