/*
 * Byte code for the document currently open in the fiscal drive, one value at a time with no
 * [Flags] attribute. So 17 is its own kind, a strict reporting form, and not 16 plus 1; 22 is not
 * defined.
 */
using System.ComponentModel;

namespace Fs.Native
{
    public enum DocumentType : byte
    {
        [Description("Нет открытого документа")]
        NoDocument = 0,
        [Description("Отчёт о регистрации ККТ")]
        Reg = 1,
        [Description("Отчёт об открытии смены")]
        OpenShift = 2,
        [Description("Кассовый чек")]
        Receipt = 4,
        [Description("Отчёт о закрытии смены")]
        CloseShift = 8,
        [Description("Отчёт о закрытии фискального режима")]
        CloseReg = 16,
        [Description("Бланк строкой отчетности")]
        Form = 17,
        [Description("Отчет об изменении параметров регистрации ККТ в связи с заменой ФН")]
        RegChangeWithFS = 18,
        [Description("Отчет об изменении параметров регистрации ККТ (без замены ФН)")]
        RegChange = 19,
        [Description("Кассовый чек коррекции")]
        ReciptCorrection = 20,
        [Description("БСО коррекции")]
        FormCorrection = 21,
        [Description("Отчет о текущем состоянии расчетов")]
        ShiftState = 23,
    }
}
