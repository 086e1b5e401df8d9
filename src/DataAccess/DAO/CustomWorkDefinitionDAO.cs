using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;

namespace DentalDB.DataAccess.DAO
{
    public class CustomWorkDefinitionDAO : GenericDAO<CustomWorkDefinition, long>
    {
        /// <summary>
        /// The practice's own defaults for the work type and material, or null.
        /// </summary>
        public CustomWorkDefinition GetCustomWorkDefinition(string workType, string material, Practice practice)
        {
            return Query(session => session.CreateQuery("from CustomWorkDefinition cwd where cwd.WorkTypeString = :workType and cwd.MaterialString = :material"
                    + " and cwd.Practice.Id.LaboratoryId = :labId and cwd.Practice.Id.PracticeId = :practiceId")
                .SetParameter("workType", workType).SetParameter("material", material)
                .SetParameter("labId", practice.Id.LaboratoryId).SetParameter("practiceId", practice.Id.PracticeId)
                .SetMaxResults(1).UniqueResult<CustomWorkDefinition>());
        }

        public new void Save(CustomWorkDefinition definition)
        {
            InTransaction(session => session.SaveOrUpdate(definition));
        }

        /// <summary>
        /// Deletes all of the practice's own defaults.
        /// </summary>
        public void RemoveClientSpecificDefaults(Practice practice)
        {
            InTransaction(session => session.Delete("from CustomWorkDefinition cwd where cwd.Practice.Id.LaboratoryId = ? and cwd.Practice.Id.PracticeId = ?",
                new object[] { practice.Id.LaboratoryId, practice.Id.PracticeId },
                new NHibernate.Type.IType[] { NHibernate.NHibernateUtil.Int32, NHibernate.NHibernateUtil.Int32 }));
        }
    }
}
