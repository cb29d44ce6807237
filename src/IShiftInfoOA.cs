/*
 * Read-only shift state: open flag, 16-bit shift number, date, last document number and a 16-bit
 * document counter.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IShiftInfoOA
    {
        Boolean Opened { get; }
        UInt16 Number { get; }
        DateTime DT { get; }
        uint LastDocNum { get; }
        UInt16 DocCounter { get; }
    }
}
