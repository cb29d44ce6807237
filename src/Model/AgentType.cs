using System;
using System.ComponentModel;

namespace Draveren.Model
{
    /// <summary>
    /// Byte flags use one bit per agent kind, valued 1 to 64; bit 7 has no member. Kinds combine,
    /// so Payment | Attorney is 20. Unspecified is 0 and HasFlag(Unspecified) is always true, so
    /// compare it with equality.
    /// </summary>
    [Flags]
    public enum AgentType : byte
    {
        /// <summary>
        /// Не определен
        /// </summary>
        [Description("Не определен")]
        Unspecified = 0,

        /// <summary>
        /// Банковский Платежный агент
        /// </summary>
        [Description("Банковский платежный агент")]
        Bank = 1,

        /// <summary>
        /// Банковский платежный субагент
        /// </summary>
        [Description("Банковский платежный субагент")]
        BankSub = 2,

        /// <summary>
        /// Платежный Агент
        /// </summary>
        [Description("Платежный агент")]
        Payment = 4,

        /// <summary>
        /// Платежный субагент
        /// </summary>
        [Description("Платежный субагент")]
        PaymentSub = 8,

        /// <summary>
        /// Поверенный
        /// </summary>
        [Description("Поверенный")]
        Attorney = 16,

        /// <summary>
        /// Комиссионер
        /// </summary>
        [Description("Комиссионер")]
        Comissioner = 32,

        /// <summary>
        /// Другой агент
        /// </summary>
        [Description("Другой агент")]
        Other = 64,
    }
}
