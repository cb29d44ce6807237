/*
 * Warning bits reported by the fiscal drive. Because of [Flags] one byte can hold several at once,
 * e.g. 12 is ArchiveNearFull together with AcknowledgeTimeout. Descriptions use DescriptionSL
 * rather than the ComponentModel attribute.
 */
using System;

namespace Fs.Native
{
    [Flags]
    public enum AlertType : byte
    {
        None = 0,
        [Draveren.DescriptionSL("Срочная замена КС (до окончания срока действия 3 дня)")]
        TreeDayToTheEnd = 1,
        [Draveren.DescriptionSL("Исчерпание ресурса КС (до окончания срока действия 30 дней)")]
        OneMonthToTheEnd = 2,
        [Draveren.DescriptionSL("Переполнение памяти ФН (Архив ФН заполнен на 90 %)")]
        ArchiveNearFull = 4,
        [Draveren.DescriptionSL("Превышено время ожидания ответа ОФД")]
        AcknowledgeTimeout = 8,
        [Draveren.DescriptionSL("ОФД обнаружил нарушение ФЛК")]
        LogicalViolationDetected = 16,
        [Draveren.DescriptionSL("ОФД требует настроть ККТ")]
        EcrSettingsChangeRequired = 32,
        [Draveren.DescriptionSL("ОФД аннулирован")]
        FdoResigned = 64,
        [Draveren.DescriptionSL("Критическая ошибка ФН")]
        CriticalError = 128,
    }
}
