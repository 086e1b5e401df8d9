/*
 * Reads, saves and deletes a practice's own defaults for a work type and material, each in its own
 * session from GenericDAO. A definition that is read gets its numeric parameters linked to those
 * of the default material configuration.
 */
using System.Linq;
using DentalDB.DataAccess.Model;
using DentalDB.DataAccess.Model.Treatment;
using DentalDB.DataAccess.Model.Treatment.Parameters;

namespace DentalDB.DataAccess.DAO
{
    public class CustomWorkDefinitionDAO : GenericDAO<CustomWorkDefinition, long>, ICustomWorkDefinitionDAO
    {
        /// <summary>
        /// The practice's own defaults for the work type and material, or null; its numeric
        /// parameters resolved against the default material configuration.
        /// </summary>
        public CustomWorkDefinition GetCustomWorkDefinition(string workType, string material, Practice practice)
        {
            // Matches the practice by both parts of its id. At most one row is read, so when
            // several rows match, only one of them comes back.
            CustomWorkDefinition definition = Query(session => session.CreateQuery("from CustomWorkDefinition cwd where cwd.WorkTypeString = :workType and cwd.MaterialString = :material"
                    + " and cwd.Practice.Id.LaboratoryId = :labId and cwd.Practice.Id.PracticeId = :practiceId")
                .SetParameter("workType", workType).SetParameter("material", material)
                .SetParameter("labId", practice.Id.LaboratoryId).SetParameter("practiceId", practice.Id.PracticeId)
                .SetMaxResults(1).UniqueResult<CustomWorkDefinition>());
            // Each lookup below yields null when a link is missing: no definition, no default
            // configuration, or an unknown work type or material. In that case the parameters stay
            // as they were read.
            var factory = definition == null || WorkParamsInfo.Default == null ? null : Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(WorkParamsInfo.Default);
            var type = factory == null ? null : factory.WorkTypeDAO.GetItem(workType);
            var materialItem = factory == null ? null : factory.MaterialDAO.GetItem(material);
            var workDefinition = type == null || materialItem == null ? null : type.GetWorkDefinition(materialItem);
            if (workDefinition != null)
            {
                foreach (NumericToothWorkParameter parameter in definition.ParamList.OfType<NumericToothWorkParameter>())
                {
                    var workTypeParameter = workDefinition.NumericParams.FirstOrDefault(p => p.ShortName == parameter.ParameterString);
                    // A parameter whose short name the work definition does not have gets null.
                    parameter.NumParameter = workTypeParameter == null ? null : workTypeParameter.Parameter;
                }
            }
            return definition;
        }

        /// <summary>
        /// Hides the base Save and uses SaveOrUpdate, so both new and already stored definitions
        /// work. A call made through a GenericDAO reference still runs the base Save.
        /// </summary>
        public new void Save(CustomWorkDefinition definition)
        {
            InTransaction(session => session.SaveOrUpdate(definition));
        }

        /// <summary>
        /// Deletes all of the practice's own defaults.
        /// </summary>
        public void RemoveClientSpecificDefaults(Practice practice)
        {
            // The two ids fill the positional parameters in order, and both are typed as Int32.
            InTransaction(session => session.Delete("from CustomWorkDefinition cwd where cwd.Practice.Id.LaboratoryId = ? and cwd.Practice.Id.PracticeId = ?",
                new object[] { practice.Id.LaboratoryId, practice.Id.PracticeId },
                new NHibernate.Type.IType[] { NHibernate.NHibernateUtil.Int32, NHibernate.NHibernateUtil.Int32 }));
        }
    }
}
