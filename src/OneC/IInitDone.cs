/*
 * IUnknown-based COM interface: Init receives an IDispatch connection, Done ends the session, and
 * GetInfo fills a variant SafeArray by reference.
 */
using System.Runtime.InteropServices;

namespace Draveren.OneC
{
    [Guid("AB634001-F13D-11D0-A459-004095E1DAEA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitDone
    {
        void Init([MarshalAs(UnmanagedType.IDispatch)] object connection);
        void Done();
        void GetInfo([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] info);
    }
}
