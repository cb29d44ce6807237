using System;
using System.ComponentModel;

namespace Fs.Native
{
    /// <summary>
    /// Bit flags, so several reasons combine with OR: Fs | Ofd is 3, and NotApplicable (0) means no
    /// bit is set. Bits 0 to 21 are used, bits 22 to 30 are free, and Others sits in the top bit.
    /// Others is written as 1u &lt;&lt; 31 because the int constant 1 &lt;&lt; 31 is negative and
    /// will not convert to UInt32 in a constant expression. Test a reason with HasFlag or a mask,
    /// not with equality, since a value may carry several bits. Description text is what gets
    /// shown, so keep it with its member when editing.
    /// </summary>
    [Flags]
    public enum RegChangeReasonEx : UInt32
    {
        /// <summary>
        /// не применимо (регистрация новой ККТ)
        /// </summary>
        [Description("не применимо (регистрация новой ККТ)")]
        NotApplicable = 0,

        /// <summary>
        /// ФН
        /// </summary>
        [Description("ФН")]
        Fs = (1 << 0),

        /// <summary>
        /// ОФД
        /// </summary>
        [Description("ОФД")]
        Ofd = (1 << 1),

        /// <summary>
        /// Наименования пользователя ККТ
        /// </summary>
        [Description("Наименования пользователя ККТ")]
        OwnerName = (1 << 2),

        /// <summary>
        /// Адрес и (или) место
        /// </summary>
        [Description("Адрес и (или) место")]
        AddressLocation = (1 << 3),

        /// <summary>
        /// Передача Вкл
        /// </summary>
        [Description("Передача Вкл")]
        StandaloneOff = (1 << 4),

        /// <summary>
        /// Передача Выкл
        /// </summary>
        [Description("Передача Выкл")]
        StandaloneOn = (1 << 5),

        /// <summary>
        /// Версия ККТ
        /// </summary>
        [Description("Версия ККТ")]
        EcrVersion = (1 << 6),

        /// <summary>
        /// СНО
        /// </summary>
        [Description("СНО")]
        Taxations = (1 << 7),

        /// <summary>
        /// Номер автомата
        /// </summary>
        [Description("Номер автомата")]
        ScoId = (1 << 8),

        /// <summary>
        /// Автомат Выкл
        /// </summary>
        [Description("Автомат Выкл")]
        ScoOff = (1 << 9),

        /// <summary>
        /// Автомат Вкл
        /// </summary>
        [Description("Автомат Вкл")]
        ScoOn = (1 << 10),

        /// <summary>
        /// БСО Вкл
        /// </summary>
        [Description("БСО Вкл")]
        FormOn = (1 << 11),

        /// <summary>
        /// БСО Выкл
        /// </summary>
        [Description("БСО Выкл")]
        FormOff = (1 << 12),

        /// <summary>
        /// Интернет Выкл
        /// </summary>
        [Description("Интернет Выкл")]
        InternetOff = (1 << 13),

        /// <summary>
        /// Интернет Вкл
        /// </summary>
        [Description("Интернет Вкл")]
        InternetOn = (1 << 14),

        /// <summary>
        /// Агенты Выкл
        /// </summary>
        [Description("Агенты Выкл")]
        AgentOff = (1 << 15),

        /// <summary>
        /// Агенты Вкл
        /// </summary>
        [Description("Агенты Вкл")]
        AgentOn = (1 << 16),

        /// <summary>
        /// Ставки Выкл
        /// </summary>
        [Description("Ставки Выкл")]
        GamblingOff = (1 << 17),

        /// <summary>
        /// Ставки Вкл
        /// </summary>
        [Description("Ставки Вкл")]
        GamblingOn = (1 << 18),

        /// <summary>
        /// Лотереи Выкл
        /// </summary>
        [Description("Лотереи Выкл")]
        LoteryOff = (1 << 19),

        /// <summary>
        /// Лотереи Вкл
        /// </summary>
        [Description("Лотереи Вкл")]
        LoteryOn = (1 << 20),

        /// <summary>
        /// Версия ФФД
        /// </summary>
        [Description("Версия ФФД")]
        Ffd = (1 << 21),

        /// <summary>
        /// Иные причины
        /// </summary>
        [Description("Иные причины")]
        Others = (1u << 31)
    }
}
