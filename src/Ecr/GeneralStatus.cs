using System;
using System.Runtime.InteropServices;

namespace Draveren.Ecr
{
    /// <summary>
    /// With [Flags], each member except Ok is one bit (bits 0 to 11), so several states combine in
    /// one value. For example, ShiftOpened | DocOpened is 0x180 (384). Test a state with HasFlag or
    /// a bitwise AND, not equality. ComVisible exposes the enum to COM clients, which see the raw
    /// int.
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum GeneralStatus
    {
        /// <summary>
        /// Zero means no bit is set; HasFlag(Ok) is always true, so compare with equality.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// ККТ неисправна
        /// </summary>
        [DescriptionSL("ККТ неисправна")]
        InOperable = (1 << 0),

        /// <summary>
        /// ККТ не настроена
        /// </summary>
        [DescriptionSL("ККТ не настроена")]
        NotConfigured = (1 << 1),

        /// <summary>
        /// Требуется регистрация ККТ
        /// </summary>
        [DescriptionSL("Требуется регистрация ККТ")]
        NotReg = (1 << 2),

        /// <summary>
        /// Требуется регистрация ФН
        /// </summary>
        [DescriptionSL("Требуется регистрация ФН")]
        FsReadyToReg = (1 << 3),

        /// <summary>
        /// Требуется замена ФН
        /// </summary>
        [DescriptionSL("Требуется замена ФН")]
        FsExhausted = (1 << 4),

        /// <summary>
        /// Требуется закрытие смены
        /// </summary>
        [DescriptionSL("Требуется закрытие смены")]
        ShiftOver = (1 << 5),

        /// <summary>
        /// Превышено время ожидания ОФД
        /// </summary>
        [DescriptionSL("Превышено время ожидания ОФД")]
        OfdRequired = (1 << 6),

        /// <summary>
        /// Смена открыта
        /// </summary>
        [DescriptionSL("Смена открыта")]
        ShiftOpened = (1 << 7),

        /// <summary>
        /// Документ открыт
        /// </summary>
        [DescriptionSL("Документ открыт")]
        DocOpened = (1 << 8),

        /// <summary>
        /// Крышка принтера открыта
        /// </summary>
        [DescriptionSL("Крышка принтера открыта")]
        CoverOpened = (1 << 9),

        /// <summary>
        /// Закончилась чековая лента
        /// </summary>
        [DescriptionSL("Закончилась чековая лента")]
        PaperOut = (1 << 10),

        /// <summary>
        /// Есть ФД, ожидающие квитанции от ОФД
        /// </summary>
        [DescriptionSL("Есть ФД, ожидающие квитанции от ОФД")]
        HasPending = (1 << 11)
    }
}
