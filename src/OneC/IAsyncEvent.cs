/*
 * IUnknown-based COM interface with a fixed IID for passing external events as three BSTR strings
 * and for setting, reading and clearing an event buffer depth.
 */
using System.Runtime.InteropServices;

namespace Draveren.OneC
{
    [Guid("AB634004-F13D-11D0-A459-004095E1DAEA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncEvent
    {
        void SetEventBufferDepth(int depth);
        void GetEventBufferDepth(ref int depth);
        void ExternalEvent([MarshalAs(UnmanagedType.BStr)] string source, [MarshalAs(UnmanagedType.BStr)] string message, [MarshalAs(UnmanagedType.BStr)] string data);
        void CleanBuffer();
    }
}
