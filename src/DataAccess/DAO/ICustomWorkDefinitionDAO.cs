using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.DataAccess.DAO
{
    /// <summary>
    /// The practices' own defaults of work definitions.
    /// </summary>
    public interface ICustomWorkDefinitionDAO
    {
        CustomWorkDefinition GetCustomWorkDefinition(string workType, string material, Practice practice);
    }
}
