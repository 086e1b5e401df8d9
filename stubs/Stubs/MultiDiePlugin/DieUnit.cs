// Replacement for the maker's multi-die plug-in (not to be had): one die of the plain die plate,
// with the label (die description) the user gives it.
namespace MultiDiePlugin.Common
{
    public class DieUnit : IDieUnit
    {
        public DieUnit(int dieId, string label)
        {
            DieId = dieId;
            Label = label;
        }

        public int DieId { get; private set; }

        public string Label { get; set; }
    }
}
