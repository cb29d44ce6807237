/*
 * Read-only device information: id and status, register, counter and parameter lookups by index,
 * and nested shift, factory, registration and FS views.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    [ComVisible(true)]
    public interface IEcrInfoOA
    {
        string EcrId { get; }
        Native.CmdExecutor.Status EcrStatus { get; }
        Decimal GetRegister(UInt16 index);
        UInt16 GetCounter(UInt16 index);
        String GetParameter(UInt16 index);
        IShiftInfoOA ShiftInfo { get; }
        IFactoryInfoOA FactoryInfo { get; }
		IRegInfoOA RegInfo { get; }
		IFsInfoOA FsInfo { get; }
	}
}
