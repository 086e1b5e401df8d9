// Replacement for the maker's multi-die plug-in (not to be had): a plain die plate. Its dies are
// numbered 1 to DieCount; a die's id, under which its tooth work is stored, is 100 + its number.
using System.Collections.Generic;
using System.Linq;

namespace MultiDiePlugin.Common
{
    public class DiePlate : IMultiDie
    {
        private readonly DieUnit[] _dies;

        public DiePlate(int dieCount)
        {
            _dies = Enumerable.Range(1, dieCount).Select(number => new DieUnit(100 + number, number.ToString())).ToArray();
        }

        public int DieCount
        {
            get { return _dies.Length; }
        }

        /// <summary>
        /// The die of that number (1 to <see cref="DieCount"/>).
        /// </summary>
        public IDieUnit this[int dieNumber]
        {
            get { return _dies[dieNumber - 1]; }
        }

        public IList<DieUnit> Dies
        {
            get { return _dies; }
        }
    }
}
