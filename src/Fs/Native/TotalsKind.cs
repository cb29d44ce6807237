/*
 * Totals scope: Shift (0) or All (1), each with a display description.
 */
using System.ComponentModel;

namespace Fs.Native
{
    public enum TotalsKind : byte
    {
        [Description("Сменный")]
        Shift,

        [Description("Накопительный")]
        All
    }
}
