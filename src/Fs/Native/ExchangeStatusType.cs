/*
 * Flag bits of the information-exchange status with the fiscal data operator. No member is zero,
 * so a status with no bits set has no name; e.g. 5 means connected and waiting for an
 * acknowledgement.
 */
using System;

namespace Fs.Native
{
    [Flags]
    public enum ExchangeStatusType : byte
    {
        [Draveren.DescriptionSL("Транспортное соединение установлено")]
        Connected = 1,
        [Draveren.DescriptionSL("Есть сообщение для передачи в ОФД")]
        MessageAvailable = 2,
        [Draveren.DescriptionSL("Ожидание ответного сообщения (квитанции) от ОФД")]
        AckWaiting = 4,
        [Draveren.DescriptionSL("Есть команда от ОФД")]
        InstructionReceived = 8,
        [Draveren.DescriptionSL("Изменились настройки соединения с ОФД")]
        ConnSettingsChanged = 16,
        [Draveren.DescriptionSL("Ожидание ответа на команду от ОФД")]
        InstructionResultWaiting = 32,
    }
}
