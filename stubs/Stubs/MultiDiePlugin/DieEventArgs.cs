// Replacement for the maker's MultiDiePlugin.Common library (not to be had): the arguments of a
// click on a die.
using System;

namespace MultiDiePlugin.Common
{
    public class DieEventArgs : EventArgs
    {
        public DieEventArgs(int dieNumber, string dieLabel)
        {
            DieNumber = dieNumber;
            DieLabel = dieLabel;
        }

        public int DieNumber { get; private set; }

        public string DieLabel { get; private set; }
    }
}
