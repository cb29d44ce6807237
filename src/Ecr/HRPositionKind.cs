/*
 * Byte flags, so Above|Below (value 3) selects both positions at once.
 */
using System;

namespace Draveren.Ecr
{
    [Flags]
    public enum HRPositionKind : Byte
    {
        Above = (1 << 0),
        Below = (1 << 1)
    }
}
