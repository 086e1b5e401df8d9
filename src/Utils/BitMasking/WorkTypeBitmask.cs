/*
 * Work-type flags, each a separate bit (1, 2, 4), so several can be OR-combined into one Int64
 * without overlapping.
 */
using System;

namespace DentalDB.Utils.BitMasking
{
    class WorkTypeBitmask:Bitmask
    {
        public const Int64 ConnectorPossible = 1;
        public const Int64 AutoConnector = 2;
        public const Int64 SeparateGingivaScanPossible = 4;
            
    }
}
