/*
 * Enumerates the kinds of item being settled, each paired with a Russian display label through
 * DescriptionAttribute, which callers can read by reflection.
 */
using System.ComponentModel;

namespace Draveren.Model
{
    /// <summary>
    /// Stored as a byte. Numbering starts at 1 and each later member takes the next integer, so the
    /// values run from 1 to 26. They are consecutive rather than powers of two. No member is 0, so
    /// default(ItemFlags) matches none of them.
    /// </summary>
    public enum ItemFlags : byte
    {
        [Description("Товар")]
        Regular = 1,

        [Description("Подакцизный товар")]
        Excise,

        [Description("Работа")]
        Work,

        [Description("Услуга")]
        Service,

        [Description("Ставка азартной игры")]
        Bet,

        [Description("Выигрыш азартной игры")]
        BetPayout,

        [Description("Лотерейный билет")]
        Lotery,

        [Description("Выигрыш лотереи")]
        LoteryPayout,

        [Description("Предоставление РИД")]
        NotMaterial,

        [Description("Платёж")]
        Advance,

        [Description("Агентское вознаграждение")]
        Comission,

        [Description("Составной предмет расчета")]
        Composition,

        [Description("Иной предмет расчета")]
        Other,

        [Description("Имущественное право")]
        PropertyRight,

        [Description("Внереализационный доход")]
        Revenu,

        [Description("Страховые взносы")]
        InsurancePayment,

        [Description("Торговый сбор")]
        TradeFee,

        [Description("Курортный сбор")]
        ResortFee,

        [Description("Залог")]
        Deposit,

        [Description("Расходы")]
        Spending,

        [Description("Взносы на ОПС ИП")]
        PensionInsurance1,

        [Description("Взносы на ОПС")]
        PensionInsurance2,

        [Description("взносы на ОМС ИП")]
        MedicalInsurance1,

        [Description("Взносы на ОМС")]
        MedicalInsurance2,

        [Description("Взносы на ОСС")]
        SocialInsurance,

        [Description("Платеж казино")]
        CasinoPayment
    }
}
