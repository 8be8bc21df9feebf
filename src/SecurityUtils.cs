using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Intel.Utils
{
    public static class SecurityUtils
    {
        /// <summary>
        /// Returns the plain text of a secure string; the unmanaged copy is zeroed and freed.
        /// </summary>
        public static string ConvertToString(SecureString secureString)
        {
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(text);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
