/*
 * Byte receipt signs. NotAvailable is 0 and the rest number on implicitly, so Income is 1 and
 * OutcomeBack is 4.
 */
using System.ComponentModel;

namespace Draveren.Model
{
    public enum ReceiptKind : byte
    {
        [Description("Не применимо")]
        NotAvailable = 0,

        [Description("Приход")]
        Income,

        [Description("Возврат прихода")]
        IncomeBack,

        [Description("Расход")]
        Outcome,

        [Description("Возврат расхода")]
        OutcomeBack
    }
}
