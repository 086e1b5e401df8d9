// Replacement for the maker's WPFToothSelectionControlv2 library (not to be had): the arguments of
// a click on a tooth of the tooth selection control.
using System;

namespace WPFToothSelectionControlv2
{
    public class ToothEventArgs : EventArgs
    {
        public ToothEventArgs(int toothNumber)
        {
            ToothNumber = toothNumber;
        }

        /// <summary>
        /// The clicked tooth in FDI numbering (11..48).
        /// </summary>
        public int ToothNumber { get; private set; }
    }
}
