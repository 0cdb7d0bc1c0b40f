/*
 * Declares delegate signatures for calling native functions; strings are marshalled as UTF-16
 * character pointers, and results come back through out parameters rather than return values.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace netprotector.api
{
    delegate void dBool_StringOnlyParam(out bool res, [MarshalAs(UnmanagedType.LPWStr)]string s1);
    delegate void dBool_StringParam(out bool res, [MarshalAs(UnmanagedType.LPWStr)]string s1, int iMaxLength);
    delegate void dBool_StringStringParam(out bool res, [MarshalAs(UnmanagedType.LPWStr)]string s1, [MarshalAs(UnmanagedType.LPWStr)]string s2);
    delegate void dVoid_2IntParam(out int i1, int i2);
    delegate void dVoid_5IntParams(out int i1, out int i2, out int i3, out int i4, out int i5);
    delegate void dVoid_BoolParam(out bool b1);
    delegate void dVoid_IntParam(out int i1);
    delegate void dVoid_NoParams();
    /// <summary>
    /// A StringBuilder marshals as a writable buffer, so the native callee can fill in text in
    /// place.
    /// </summary>
    delegate void dVoid_StringBuilderParam([MarshalAs(UnmanagedType.LPWStr)]StringBuilder s1, int iMaxLength);
}
