/*
 * Bit flags for six columns, so several can be marked at once.
 */
using System;

namespace CPAMLib
{
    [FlagsAttribute]
    public enum Consumed
    {
        None = 0,
        Col1 = 1 << 0,
        Col2 = 1 << 1,
        Col3 = 1 << 2,
        Col4 = 1 << 3,
        Col5 = 1 << 4,
        Col6 = 1 << 5,
      
    }
}
