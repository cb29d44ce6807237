using System;

namespace Fs.Native
{
    /// <summary>
    /// Byte flags use bits 0 to 3 and combine, so Gambling | Lotery is 6.
    /// </summary>
    [Flags]
    public enum RegModeExType: byte
    {
        Excise = (1 << 0),

        /// <summary>
        /// Азартные игры
        /// </summary>
        Gambling = (1 << 1),

        /// <summary>
        /// Лотереи
        /// </summary>
        Lotery = (1 << 2),

        /// <summary>
        /// Автоматы с Выносным ПУ
        /// </summary>
        AutomatRemotePrinter = (1 << 3),
    }
}
