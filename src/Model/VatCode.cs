namespace Draveren.Model
{
    /// <summary>
    /// Ставка НДС (тег 1199)
    /// </summary>
    public enum VatCode : byte
    {
        /// <summary>
        /// This numbering differs from CmdExecutor.VatCodeType (Vat0 is 5 here, 3 there), so map by
        /// name rather than by cast.
        /// </summary>
        Vat18 = 1,
        Vat10 = 2,
        Vat18Included = 3,
        Vat10Included = 4,
        Vat0 = 5,
        NoVat = 6,
    }
}
