/*
 * COM-visible item handle. Decimal amounts marshal as COM Currency, and the cost comes back
 * through an out parameter rather than a return value.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IFiscalDocItemOA
    {
        int Position { get; }
		void GetCost([MarshalAs(UnmanagedType.Currency)]out Decimal cost);
        void AddAdjustment([MarshalAs(UnmanagedType.Currency)]Decimal Amount, String Description);
		void AddInfo(String name, String value);
    }
}
