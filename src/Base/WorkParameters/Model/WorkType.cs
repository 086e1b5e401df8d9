using System.Collections.Generic;
using System.Linq;
using DentalDB.Base.WorkParameters.Model.Materials;

namespace DentalDB.Base.WorkParameters.Model
{
    /// <summary>
    /// A kind of restoration (crown, bridge pontic, ...) with the materials it may be made of.
    /// </summary>
    public class WorkType
    {
        private readonly List<WorkDefinition> _usedMaterials = new List<WorkDefinition>();

        public string ShortName { get; set; }

        public string WorkName { get; set; }

        /// <summary>
        /// Neighbouring teeth of this work type are connected by themselves.
        /// </summary>
        public bool AutoConnector { get; set; }

        /// <summary>
        /// One work definition per allowed material, in the configuration's order.
        /// </summary>
        public IEnumerable<WorkDefinition> UsedMaterials
        {
            get { return _usedMaterials; }
        }

        public void AddWorkDefinition(WorkDefinition workDefinition)
        {
            workDefinition.WorkType = this;
            _usedMaterials.Add(workDefinition);
        }

        /// <summary>
        /// The work definition of that material, or null when the material is not allowed.
        /// </summary>
        public WorkDefinition GetWorkDefinition(string materialShortName)
        {
            return _usedMaterials.FirstOrDefault(d => d.Material.ShortName == materialShortName);
        }

        public WorkDefinition GetWorkDefinition(Material material)
        {
            return material == null ? null : GetWorkDefinition(material.ShortName);
        }

        public override string ToString()
        {
            return WorkName ?? ShortName;
        }
    }
}
