using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Draveren
{
    [ComVisible(true)]
    public interface IFactoryInfoOA
    {
        int HwType { get; }
        int FwType { get; }
        int FwBuild { get; }
        uint FfdVersion { get; }
    }
}
