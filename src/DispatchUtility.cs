/*
 * Gets the managed Type of a COM object from the type information that its IDispatch exposes. It
 * does this through a private declaration of IDispatch that carries only the interface's first two
 * methods. If there is no type information, it returns null or throws InvalidCastException,
 * depending on throwIfNotFound.
 */
using System;
using System.Runtime.InteropServices;

namespace Draveren
{
    public static class DispatchUtility
    {
        private const int S_OK = 0;
        /// <summary>
        /// 2 &lt;&lt; 10 is 2048 (0x800), the LCID of the system default locale.
        /// </summary>
        private const int LOCALE_SYSTEM_DEFAULT = 2 << 10;

        public static Type GetType(object obj, bool throwIfNotFound)
        {
            Type result = null;
            var dispatch = obj as IDispatchInfo;
            int count;
            // The count is checked to be above zero before type info index 0 is asked for. An
            // object that is not IDispatch skips this block.
            if (dispatch != null && dispatch.GetTypeInfoCount(out count) == S_OK && count > 0)
            {
                IntPtr typeInfo;
                dispatch.GetTypeInfo(0, LOCALE_SYSTEM_DEFAULT, out typeInfo);
                try
                {
                    result = Marshal.GetTypeForITypeInfo(typeInfo);
                }
                finally
                {
                    // The release in finally balances the reference that GetTypeInfo handed out,
                    // even if the conversion throws.
                    Marshal.Release(typeInfo);
                }
            }
            if (result == null && throwIfNotFound)
                throw new InvalidCastException("COM-объект не предоставляет сведения о своём типе через IDispatch");
            return result;
        }

        /// <summary>
        /// The GUID is the IID of IDispatch. Methods must be declared in vtable order after
        /// IUnknown. PreserveSig makes GetTypeInfoCount return the HRESULT, while GetTypeInfo
        /// throws on a failing one.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatchInfo
        {
            [PreserveSig]
            int GetTypeInfoCount(out int typeInfoCount);

            void GetTypeInfo(int typeInfoIndex, int lcid, out IntPtr typeInfo);
        }
    }
}
