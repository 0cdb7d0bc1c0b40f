using System;
using System.Runtime.InteropServices;
using netprotector.api;

namespace IntelliProtectorService
{
    /// <summary>
    /// Binds the protector module (the native library netprotector) with the delegates of
    /// netprotector.api.
    /// </summary>
    public static class IntelliProtector
    {
        private static dVoid_NoParams showRegistrationWindow;

        /// <summary>
        /// Loads the protector module and binds its exports; false when either is missing.
        /// </summary>
        public static bool Init()
        {
            IntPtr module, export;
            if (!NativeLibrary.TryLoad("netprotector", typeof(IntelliProtector).Assembly, null, out module)
                || !NativeLibrary.TryGetExport(module, "ShowRegistrationWindow", out export))
            {
                return false;
            }
            showRegistrationWindow = Marshal.GetDelegateForFunctionPointer<dVoid_NoParams>(export);
            return true;
        }

        public static void ShowRegistrationWindow()
        {
            showRegistrationWindow();
        }
    }
}
