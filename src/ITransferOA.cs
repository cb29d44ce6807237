using Draveren.Model;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren
{
    [ComVisible(true)]
    public interface ITransferOA
    {
        IAgentOA Agent { get; }
        ISupplierOA Supplier { get; }
    }
}
