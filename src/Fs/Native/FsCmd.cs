/*
 * Command codes sent to the fiscal drive, grouped by range. Codes 2 to 7 cover registration,
 * closing the fiscal mode and document data. Codes 16 to 25 handle shifts, receipts and settlement
 * reports, 32 to 38 exchange with the fiscal data operator's server, and 48 to 71 are queries. The
 * codes above 71 look up format 1.1 documents, reset the drive, register under version 1.1, report
 * the document size or switch the UART speed. Many operations come in begin and finish pairs, such
 * as 2 and 3 or 17 and 18.
 */
using System.ComponentModel;

namespace Fs.Native
{
    public enum FsCmd : byte
    {
        [Description("Начать отчет о регистрации ККТ (фискализация ФН)")]
        BeginRegistration = 2,
        [Description("Сформировать отчет о регистрации (перерегистрации) ККТ ")]
        EndRegistration = 3,
        [Description("Начать закрытие фискального режима ФН")]
        BeginClose = 4,
        [Description("Закрыть фискальный режим ФН ")]
        EndClose = 5,
        [Description("Отменить документ ")]
        AbortDocument = 6,
        [Description("Передать данные документа ")]
        AddDocument = 7,
        [Description("Запрос параметров текущей смены ")]
        GetShiftData = 16,
        [Description("Начать открытие смены ")]
        BeginOpenShift = 17,
        [Description("Открыть смену ")]
        EndOpenShift = 18,
        [Description("Начать закрытие смены")]
        BeginCloseShift = 19,
        [Description("Закрыть смену")]
        EndCloseShift = 20,
        [Description("Начать формирование чека (БСО) ")]
        BeginReceipt = 21,
        [Description("Сформировать чек ")]
        EndReceipt = 22,
        [Description("Начать формирование чека коррекции (БСО) ")]
        BeginCorrection = 23,
        [Description("Начать формирование отчета о состоянии расчетов  ")]
        BeginReport = 24,
        [Description("Сформировать отчет о состоянии расчетов ")]
        EndReport = 25,
        [Description("Получить статус информационного обмена ")]
        OfdGetStatus = 32,
        [Description("Передать статус транспортного соединения с Сервером ОФД ")]
        OfdSetConnected = 33,
        /// <summary>
        /// Reading a message for the server starts here, continues with OfdNextRead once per block,
        /// and is finished with OfdEndRead or dropped with OfdAbortRead.
        /// </summary>
        [Description("Начать чтение Сообщения для Сервера ОФД ")]
        OfdBeginRead = 34,
        [Description("Прочитать блок сообщения для Сервера ОФД ")]
        OfdNextRead = 35,
        [Description("Отменить чтение Сообщения для Сервера ОФД ")]
        OfdAbortRead = 36,
        [Description("Завершить чтение Сообщения для Сервера ОФД")]
        OfdEndRead = 37,
        [Description("Передать Квитанцию от Сервера ОФД ")]
        OfdPutAcknowledge = 38,
        [Description("Запрос статуса ФН ")]
        GetStatus = 48,
        [Description("Запрос номера ФН ")]
        GetFsId = 49,
        [Description("Запрос срока действия ФН ")]
        GetDateEnd = 50,
        [Description("Запрос версии ФН ")]
        GetVersion = 51,
        [Description("Запрос последних ошибок ФН ")]
        GetErrorDetails = 53,
        [Description("Запрос счетчиков (сумматоров) ФН")]
        GetTotals = 54,
        [Description("Запрос счетчиков операций ФН")]
        GetCounters = 55,
        [Description("Запрос сумматоров ФН по заданному типу расчетов")]
        GetTotalsByKind = 56,
        [Description("Запрос итогов непереданных документов")]
        GetTotalsWithoutAck = 57,
        [Description("Запрос формата ФН")]
        GetFsFormat = 58,
        [Description("Запрос оставшегося срока действия ФН")]
        GetDaysRemainder = 59,
        [Description("Запрос ресурса свободной памяти в ФН")]
        GetSpaceRemainder = 61,
        [Description("Найти фискальный документ по номеру ")]
        GetDocument = 64,
        [Description("Запрос квитанции о получении фискального документа фискальных данных в ОФД по номеру документа ")]
        GetAcknowledge = 65,
        [Description("Запрос количества ФД, на которые нет квитанции")]
        GetNoAckCounter = 66,
        [Description("Запрос итогов фискализации ФН ")]
        GetRegistration = 67,
        [Description("Запрос параметра фискализации ФН ")]
        GetRegParam = 68,
        /// <summary>
        /// Starts a TLV read of a document, whose parts NextReadDocument then fetches.
        /// </summary>
        [Description("Запрос фискального документа в TLV формате")]
        BeginReadDocument = 69,
        [Description("Чтение TLV параметров фискализации")]
        NextReadDocument = 70,
        [Description("Чтение TLV параметров фискализации")]
        NextRegParam = 71,
        [Description("Найти фискальный документ ФФД 1.1 по номеру")]
        GetDocumentEx = 80,
        [Description("Сброс состояния ФН ")]
        Reset = 96,
        [Description("Начать отчет о регистрации/перерегистрации (ФН-1.1)")]
        BeginRegistrationEx = 162,
        [Description("Сформировать отчет о регистрации/перерегистрации (ФН-1.1)")]
        EndRegistrationEx = 163,
        /// <summary>
        /// The "07h" in its description is 7, the AddDocument code, so this reports the total size
        /// of data passed with AddDocument.
        /// </summary>
        [Description("Запрос общего размера данных переданных командой 07h")]
        GetCurrentDocSize = 167,
        [Description("Переход на повышенную скорость работы по UART")]
        SetBaudrate = 171,
    }
}
