/*
 * Single-bit tooth work flags; distinct powers of two, so they combine by bitwise OR.
 */
using System;

namespace DentalDB.Utils.BitMasking
{
    class ToothWorkBitmask : Bitmask
    {
        public const Int64 MesialConnector = 1;
        public const Int64 SeparateGingivaScan = 2;
    }
}
