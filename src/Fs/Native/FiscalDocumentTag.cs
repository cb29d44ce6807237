/*
 * Fiscal document kinds, each base code paired with a two-digit variant starting with the same
 * digit. For example, Receipt 3 pairs with ReceiptCorrection 31 and Registration 1 with RegChange
 * 11. Members are listed by pairs, not by value.
 */
using System.ComponentModel;

namespace Fs.Native
{
    public enum FiscalDocumentTag : byte
    {
        [Description("Отчёт о регистрации")]
        Registration = 1,
        [Description("Отчёт об изменении параметров регистрации")]
        RegChange = 11,
        [Description("Отчёт об открытии смены")]
        OpenShift = 2,
        [Description("Отчёт о текущем состоянии расчетов")]
        FsReport = 21,
        [Description("Кассовый чек")]
        Receipt = 3,
        [Description("Кассовый чек коррекции")]
        ReceiptCorrection = 31,
        [Description("Бланк строгой отчетности")]
        Form = 4,
        [Description("Бланк строгой отчетности коррекции")]
        FormCorrection = 41,
        [Description("Отчёт о закрытии смены")]
        CloseShift = 5,
        [Description("Отчёт о закрытии фискального накопителя")]
        CloseFs = 6,
        [Description("Подтверждение оператора")]
        Acknowledge = 7,
    }
}
