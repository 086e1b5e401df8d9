/*
 * The middle level of a TRIOS order's XML, holding the restoration order.
 */
namespace DentalDB.Trios.Model
{
    public class TriosInnerOrder
    {
        public TriosRestorationOrder RestorationOrder { get; set; }
    }
}
