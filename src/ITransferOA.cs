/*
 * Read-only agent and supplier details for an extended item.
 */
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface ITransferOA
    {
        IAgentOA Agent { get; }
        ISupplierOA Supplier { get; }
    }
}
