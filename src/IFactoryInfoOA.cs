/*
 * Read-only hardware and firmware identifiers, plus the FFD version as a uint.
 */
using System.Runtime.InteropServices;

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
