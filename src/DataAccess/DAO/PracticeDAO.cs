/*
 * Finds a laboratory's practices by exact name and deletes a practice together with its patients.
 */
using System.Collections.Generic;
using DentalDB.DataAccess.Model;

namespace DentalDB.DataAccess.DAO
{
    public class PracticeDAO : GenericDAO<Practice, PracticeIdentifier>
    {
        /// <summary>
        /// The practices of the laboratory with the given name.
        /// </summary>
        public IList<Practice> FindByName(Laboratory lab, string name)
        {
            // Names are matched only within the given laboratory, so equal names in other
            // laboratories are not found.
            return Query(session => session.CreateQuery("from Practice p where p.Id.LaboratoryId = :labId and p.PracticeName = :name")
                .SetParameter("labId", lab.LaboratoryId).SetParameter("name", name).List<Practice>());
        }

        /// <summary>
        /// Deletes the practice with its patients.
        /// </summary>
        public void DeleteWithPatients(Practice practice)
        {
            InTransaction(session =>
            {
                // Patients are removed by a bulk delete before the practice, in the same
                // transaction, so a failure rolls both deletes back.
                session.CreateQuery("delete from Patient p where p.Id.LaboratoryId = :labId and p.Id.PracticeId = :practiceId")
                    .SetParameter("labId", practice.Id.LaboratoryId).SetParameter("practiceId", practice.Id.PracticeId).ExecuteUpdate();
                session.Delete(session.Get<Practice>(practice.Id));
            });
        }
    }
}
