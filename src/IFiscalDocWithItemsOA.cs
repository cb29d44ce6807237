/*
 * Fiscal document built item by item. Items are created priced or costed, added as entries,
 * stornoed, adjusted or corrected, and every amount is marshalled as COM Currency.
 */
using Draveren.Native;
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IFiscalDocWithItemsOA : IFiscalDocOA, INonfiscalDocOA
    {
        IFiscalDocItemOA NewItemPriced(String Barcode, String Name, CmdExecutor.VatCodeType VatCode, [MarshalAs(UnmanagedType.Currency)] Decimal Price, [MarshalAs(UnmanagedType.Currency)] Decimal Quantity);

        /// <summary>
        /// Unlike in NewItemPriced, Quantity comes before VatCode here, and the last argument is a
        /// total cost rather than a price.
        /// </summary>
        IFiscalDocItemOA NewItemCosted(String Barcode, String Name, [MarshalAs(UnmanagedType.Currency)] Decimal Quantity, CmdExecutor.VatCodeType VatCode, [MarshalAs(UnmanagedType.Currency)] Decimal Cost);

        void AddEntry(IFiscalDocItemOA Entry);

        /// <summary>
        /// Position defaults to -1 when the caller leaves it out.
        /// </summary>
        IFiscalDocItemOA StornoItem(int Position = -1);

        void AddAdjustment([MarshalAs(UnmanagedType.Currency)] Decimal Amount, String Description);
        void AddCorrection([MarshalAs(UnmanagedType.Currency)] Decimal Amount, CmdExecutor.VatCodeType VatCode, String Description);

        ICustomerOA Customer { get; }
    }
}
