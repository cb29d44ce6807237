using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren
{
    [ComVisible(true)]
    public interface ICustomerOA
    {
        string Name { get; set; }
        string TaxId { get; set; }
    }
}
