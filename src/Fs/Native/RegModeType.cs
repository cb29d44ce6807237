/*
 * Byte flags for registration modes, which can be combined. For example, Crypto|Standalone is 3
 * and Internet alone is 32. Description attributes hold the display texts.
 */
using System;
using System.ComponentModel;

namespace Fs.Native
{
    [Flags]
    public enum RegModeType : byte
    {
        [Description("Шифрование")]
        Crypto = (1 << 0),

        [Description("Автономный режим")]
        Standalone = (1 << 1),

        [Description("В составе автокассы")]
        Automatic = (1 << 2),

        [Description("Применение в сфере услуг")]
        Service = (1 << 3),

        [Description("Бланк строгой отчётности")]
        FormMode = (1 << 4),

        [Description("Признак расчета в Итернете")]
        Internet = (1 << 5),
    }
}
