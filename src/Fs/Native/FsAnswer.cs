/*
 * Result byte returned by the fiscal drive for a command. 0 means success, and 1 to 32 name
 * specific failures, with some numbers left unassigned, such as 15 and 19. A byte outside these
 * members has no name, so casting it to this enum gives an unnamed value.
 */
using System.ComponentModel;

namespace Fs.Native
{
    public enum FsAnswer : byte
    {
        [Description("Невозможный код ответа")]
        NotApplicable = 127,
        [Description("Успешное выполнение команды")]
        Success = 0,
        [Description("Неверный формат или параметры команды")]
        InvalidCommand = 1,
        [Description("Неверное состояние ФН")]
        Unavailable = 2,
        [Description("Ошибка ФН")]
        InternalError = 3,
        [Description("Ошибка КС")]
        CryptoError = 4,
        [Description("Закончен срок эксплуатации ФН")]
        Expired = 5,
        [Description("Архив ФН переполнен")]
        ArchiveOverflow = 6,
        [Description("Неверные дата и/или время")]
        InvalideDatetime = 7,
        [Description("Нет запрошенных данных")]
        NoData = 8,
        [Description("Некорректное значение параметров команды")]
        ShiftOverflow = 9,
        [Description("Некорректная команда")]
        Forbidden = 10,
        [Description("Неразрешенный реквизит")]
        ForbiddenRequisite = 11,
        [Description("Дублирование данных")]
        DuplicateRequisite = 12,
        [Description("Отсутствуют данные, необходимые для корректного учета в ФН")]
        LackOfRequisite = 13,
        [Description("Количество позиций в документе, превысило допустимый предел")]
        OverflowItems = 14,
        [Description("Превышение размеров TLV данных")]
        TlvTooLong = 16,
        [Description("Отсутствует транспортное соединение")]
        OfdNotConnected = 17,
        [Description("Исчерпан ресурс КС")]
        CryptoExhausted = 18,
        [Description("Исчерпан ресурс хранения")]
        OfdBufferExhausted = 20,
        [Description("Превышено время ожидания передачи")]
        OfdBufferTimeout = 21,
        [Description("Продолжительность смены более 24 часов")]
        ShiftDurationOver = 22,
        [Description("Неверная разница во времени между 2 ФД")]
        ChronoViolation = 23,
        [Description("Некорректный реквизит, переданный ККТ в ФН")]
        InvalidRequisite = 24,
        [Description("Некорректный реквизит с признаком продажи подакцизного товара")]
        ForbiddenExcise = 25,
        [Description("Сообщение от Сервера ОФД не может быть принято")]
        OfdAckRejected = 32,
        [Description("Неожидаемые данные ФН, при положительном ответе от ФН.")]
        UnexpectedData = 255,
    }
}
