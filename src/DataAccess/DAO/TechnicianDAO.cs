/*
 * Technicians by their composite id, with only the inherited reads and writes.
 */
using DentalDB.DataAccess.Model;

namespace DentalDB.DataAccess.DAO
{
    public class TechnicianDAO : GenericDAO<Technician, TechnicianIdentifier>
    {
    }
}
