using System;

namespace Draveren.Model
{
    /// <summary>
    /// Byte flags define bits 0 to 3, 6 and 7; bits 4 and 5 have no member. Codes combine, so
    /// FormatError | NoService is 0x81. NoMessages is 0 and means no bit is set;
    /// HasFlag(NoMessages) is always true, so test it with equality.
    /// </summary>
    [Flags]
    public enum AckCode : byte
    {
        /// <summary>
        /// Нет сообщений ОФД
        /// </summary>
        [DescriptionSL("Нет сообщений ОФД")]
        NoMessages = 0,

        /// <summary>
        /// Ошибка форматно-логического контроля ФД
        /// </summary>
        [DescriptionSL("Ошибка форматно-логического контроля ФД")]
        FormatError = (1 << 0),

        /// <summary>
        /// Проверить кабинет ККТ
        /// </summary>
        [DescriptionSL("Проверить кабинет ККТ")]
        CheckEcrAccount = (1 << 1),

        /// <summary>
        /// Требуется обновить версию ФФД ККТ
        /// </summary>
        [DescriptionSL("Требуется обновить версию ФФД ККТ")]
        FfdUpdateReq = (1 << 2),

        /// <summary>
        /// ККТ включена в план проверок НО
        /// </summary>
        [DescriptionSL("ККТ включена в план проверок НО")]
        InspectionPlanned = (1 << 3),

        /// <summary>
        /// Требуется изменить настройки ОФД
        /// </summary>
        [DescriptionSL("Требуется изменить настройки ОФД")]
        ChangeConnection = (1 << 6),

        /// <summary>
        /// ОФД аннулирован
        /// </summary>
        [DescriptionSL("ОФД аннулирован")]
        NoService = (1 << 7),
    }
}
