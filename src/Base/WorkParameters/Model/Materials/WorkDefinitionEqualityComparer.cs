using System.Collections.Generic;

namespace DentalDB.Base.WorkParameters.Model.Materials
{
    /// <summary>
    /// Compares work definitions by their material, so that the materials of different work types
    /// can be intersected.
    /// </summary>
    public class WorkDefinitionEqualityComparer : IEqualityComparer<WorkDefinition>
    {
        public bool Equals(WorkDefinition x, WorkDefinition y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.Material.ShortName == y.Material.ShortName;
        }

        public int GetHashCode(WorkDefinition obj)
        {
            return obj == null || obj.Material.ShortName == null ? 0 : obj.Material.ShortName.GetHashCode();
        }
    }
}
