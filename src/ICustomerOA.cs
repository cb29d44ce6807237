/*
 * COM-visible, settable customer name and tax id, exposed by IFiscalDocWithItemsOA.Customer.
 */
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface ICustomerOA
    {
        string Name { get; set; }
        string TaxId { get; set; }
    }
}
