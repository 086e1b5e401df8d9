/*
 * Single-bit parameter flags; each is a distinct power of two, so they combine by bitwise OR.
 */
using System;

namespace DentalDB.Utils.BitMasking
{
    class ParameterBitmask : Bitmask
    {
        public const Int64 HiddenFromUser = 1;
        public const Int64 AdvancedParameter = 2;
    }
}
