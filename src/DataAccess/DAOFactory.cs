/*
 * Holds one shared instance of each data access object, each created once. The objects keep no
 * state of their own, and every call takes its session from HibernateUtil for the current thread.
 */
using DentalDB.DataAccess.DAO;

namespace DentalDB.DataAccess
{
    /// <summary>
    /// The data access objects of the program's database.
    /// </summary>
    public static class DAOFactory
    {
        public static LaboratoryDAO LaboratoryDAO { get; } = new LaboratoryDAO();

        public static PracticeDAO PracticeDAO { get; } = new PracticeDAO();

        public static PatientDAO PatientDAO { get; } = new PatientDAO();

        public static TechnicianDAO TechnicianDAO { get; } = new TechnicianDAO();

        public static TreatmentDAO TreatmentDAO { get; } = new TreatmentDAO();

        public static CustomWorkDefinitionDAO CustomWorkDefinitionDAO { get; } = new CustomWorkDefinitionDAO();

        public static WorkParamsInfoDAO WorkParamsInfoDAO { get; } = new WorkParamsInfoDAO();
    }
}
