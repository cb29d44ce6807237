/*
 * Byte payment kinds from Unspecified (0) to PayCredit (7). Zero is the default value of an unset
 * field, and Description attributes give the display names.
 */
using System.ComponentModel;

namespace Draveren.Model
{
    public enum ItemPaymentKind : byte
    {
		[Description("Не указано")]
		Unspecified = 0,

		[Description("Полная предоплата")]
        Prepay = 1,

		[Description("Частичная предоплата")]
        PartlyPrepay = 2,

		[Description("Аванс")]
        Advance = 3,

		[Description("Полный расчет")]
		Payoff = 4,

		[Description("Частичный расчет и кредит")]
		PartlyLoanCredit = 5,

		[Description("Передача в кредит")]
        LoanCredit = 6,

		[Description("Оплата кредита")]
		PayCredit = 7
	}
}
