/*
 * COM-visible, settable supplier name, tax id and phones, reached through ITransferOA.Supplier.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface ISupplierOA
    {
        String Name { get; set; }
        String TaxId { get; set; }
        String Phones { get; set; }
    }
}
