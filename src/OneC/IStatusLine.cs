/*
 * IUnknown-based COM interface that sets a status line text, passed as BSTR, and resets it.
 */
using System.Runtime.InteropServices;

namespace Draveren.OneC
{
    [Guid("AB634005-F13D-11D0-A459-004095E1DAEA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStatusLine
    {
        void SetStatusLine([MarshalAs(UnmanagedType.BStr)] string statusLine);
        void ResetStatusLine();
    }
}
