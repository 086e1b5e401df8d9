using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using DentalDB.Base.WorkParameters.Model;
using DentalDB.Base.WorkParameters.Model.Materials;
using DentalDB.DataAccess.Model.Treatment.MaterialParameters;
using DentalDB.DataAccess.Model.Treatment.Parameters;

namespace DentalDB.DataAccess.Model.Treatment
{
    /// <summary>
    /// The work on one tooth (or multi-die die, id = die number + 100) of a treatment: work type
    /// and material by short name, with the parameter values chosen for it.
    /// </summary>
    public class ToothWork
    {
        public ToothWork()
        {
            Items = new List<AToothWorkParameter>();
            MaterialParameterList = new List<ValuedAbstractMaterialParameter>();
        }

        public long Id { get; set; }

        private WorkType _workType;
        private Material _material;

        public string ToothId { get; set; }

        public string WorkTypeString { get; set; }

        public string MaterialString { get; set; }

        /// <summary>
        /// The work type of the material configuration; null until resolved (Treatment.UpdateWorkParams).
        /// </summary>
        public WorkType WorkType
        {
            get { return _workType; }
            set
            {
                _workType = value;
                if (value != null)
                {
                    WorkTypeString = value.ShortName;
                }
            }
        }

        /// <summary>
        /// The material of the material configuration; null until resolved (Treatment.UpdateWorkParams).
        /// </summary>
        public Material Material
        {
            get { return _material; }
            set
            {
                _material = value;
                if (value != null)
                {
                    MaterialString = value.ShortName;
                }
            }
        }

        /// <summary>
        /// Whether the tooth is connected to its mesial neighbour (bridge).
        /// </summary>
        public bool MesialConnector { get; set; }

        /// <summary>
        /// Set for the works of a treatment loaded from the database.
        /// </summary>
        public bool IsOldWork { get; set; }

        public IList<AToothWorkParameter> Items { get; set; }

        public IList<ValuedAbstractMaterialParameter> MaterialParameterList { get; set; }

        public IEnumerable<TextualToothWorkParameter> TextualParameters
        {
            get { return Items.OfType<TextualToothWorkParameter>(); }
        }

        public IEnumerable<NumericToothWorkParameter> NumericParameters
        {
            get { return Items.OfType<NumericToothWorkParameter>(); }
        }

        /// <summary>
        /// The tooth number in the configured notation; ids that are no tooth number (dies) as they are.
        /// </summary>
        public string GetToothIdLocalized()
        {
            int number;
            return int.TryParse(ToothId, out number) && number < 100 ? I18nProvider.GetToothNumberForDisplay(number) : ToothId;
        }

        public void AddItem(AToothWorkParameter parameter)
        {
            Items.Add(parameter);
        }

        public bool ContainsTextualParameter(string shortName)
        {
            return GetTextualParameter(shortName) != null;
        }

        public TextualToothWorkParameter GetTextualParameter(string shortName)
        {
            return TextualParameters.FirstOrDefault(p => p.ShortName == shortName);
        }

        /// <summary>
        /// A deep copy that is not yet stored.
        /// </summary>
        public object Clone()
        {
            var copy = (ToothWork)MemberwiseClone();
            copy.Id = 0;
            copy.Items = Items.Select(p => p.CloneParameter()).ToList();
            copy.MaterialParameterList = MaterialParameterList.Select(p => p.CloneParameter()).ToList();
            return copy;
        }

        /// <summary>
        /// Same tooth, work type, material, connector and parameter values.
        /// </summary>
        public bool IsSameToothWork(ToothWork other)
        {
            return other != null && other.ToothId == ToothId && other.WorkTypeString == WorkTypeString && other.MaterialString == MaterialString
                && other.MesialConnector == MesialConnector
                && other.Items.Count == Items.Count && Items.All(p => other.Items.Any(o => o.IsSame(p)))
                && other.MaterialParameterList.Count == MaterialParameterList.Count
                && MaterialParameterList.OfType<ValuedTextualMaterialParameter>().All(p => other.MaterialParameterList.OfType<ValuedTextualMaterialParameter>().Any(o => o.ShortName == p.ShortName && o.ValueString == p.ValueString));
        }
    }
}
