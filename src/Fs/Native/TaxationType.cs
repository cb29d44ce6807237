using System;
using System.ComponentModel;


namespace Fs.Native
{
    /// <summary>
    /// Bit flags in one byte, so several regimes combine: General | Patent is 33. NotSpecified (0)
    /// means no regime. Only the low six bits are used.
    /// </summary>
    [Flags]
    public enum TaxationType : byte
    {
        [Description("Не указано")]
        NotSpecified = 0,

        /// <summary>
        /// ОСН
        /// </summary>
        [Description("ОСН")]
        General = 1,

        /// <summary>
        /// УСН Доход
        /// </summary>
        [Description("УСН Доход")]
        Revenue = 2,

        /// <summary>
        /// УСН Доход - Расход
        /// </summary>
        [Description("УСН Доход - Расход")]
        Profit = 4,

        /// <summary>
        /// ЕНВД
        /// </summary>
        [Description("ЕНВД")]
        Charge = 8,

        /// <summary>
        /// ЕСХН
        /// </summary>
        [Description("ЕСХН")]
        Agro = 16,

        /// <summary>
        /// Патент
        /// </summary>
        [Description("Патент")]
        Patent = 32
    }
}
