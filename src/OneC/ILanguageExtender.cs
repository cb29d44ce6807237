/*
 * Declares an IUnknown-based COM contract through which a caller enumerates and drives a
 * component's properties and methods. Both are addressed by integer numbers: FindProp and
 * FindMethod map a name to its number. Every other member takes that number to do one of two
 * things: report counts, names, access flags, parameter defaults and whether a return value
 * exists, or get, set or call. All members return void and hand results back through ref
 * parameters, with strings marshalled as BSTR and argument lists as SafeArrays of VARIANT.
 */
using System.Runtime.InteropServices;

namespace Draveren.OneC
{
    [Guid("AB634003-F13D-11D0-A459-004095E1DAEA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILanguageExtender
    {
        void RegisterExtensionAs([MarshalAs(UnmanagedType.BStr)] ref string extensionName);
        void GetNProps(ref int props);
        void FindProp([MarshalAs(UnmanagedType.BStr)] string propName, ref int propNum);
        void GetPropName(int propNum, int propAlias, [MarshalAs(UnmanagedType.BStr)] ref string propName);
        void GetPropVal(int propNum, ref object propVal);
        void SetPropVal(int propNum, ref object propVal);
        void IsPropReadable(int propNum, ref bool propRead);
        void IsPropWritable(int propNum, ref bool propWrite);
        void GetNMethods(ref int pMethods);
        void FindMethod([MarshalAs(UnmanagedType.BStr)] string methodName, ref int methodNum);
        void GetMethodName(int methodNum, int methodAlias, [MarshalAs(UnmanagedType.BStr)] ref string methodName);
        void GetNParams(int methodNum, ref int pParams);
        void GetParamDefValue(int methodNum, int paramNum, ref object paramDefValue);
        void HasRetVal(int methodNum, ref bool retValue);
        void CallAsProc(int methodNum, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] pParams);
        void CallAsFunc(int methodNum, ref object retValue, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] pParams);
    }
}
