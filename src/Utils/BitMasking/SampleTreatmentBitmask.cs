/*
 * Flag constants for sample treatments; UseArticulator takes the lowest bit (value 1).
 */
using System;

namespace DentalDB.Utils.BitMasking
{
    class SampleTreatmentBitmask : Bitmask
    {
        public const Int64 UseArticulator = 1;
    }
}
