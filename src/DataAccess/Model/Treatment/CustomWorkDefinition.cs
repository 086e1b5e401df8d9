using System.Collections.Generic;
using System.Linq;
using DentalDB.DataAccess.Model.Treatment.Parameters;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// A practice's own default parameter values for one work type and material (its
    /// client-specific defaults).
    /// </summary>
    public class CustomWorkDefinition
    {
        public CustomWorkDefinition()
        {
            ParamList = new List<AToothWorkParameter>();
        }

        public long Id { get; set; }

        public Practice Practice { get; set; }

        public string WorkTypeString { get; set; }

        public string MaterialString { get; set; }

        public IList<AToothWorkParameter> ParamList { get; set; }

        public static AToothWorkParameter FindNumericParameter(string shortName, IList<AToothWorkParameter> parameters)
        {
            return parameters.OfType<NumericToothWorkParameter>().FirstOrDefault(p => p.ShortName == shortName);
        }

        public static AToothWorkParameter FindTextualParameter(string shortName, IList<AToothWorkParameter> parameters)
        {
            return parameters.OfType<TextualToothWorkParameter>().FirstOrDefault(p => p.ShortName == shortName);
        }
    }
}
