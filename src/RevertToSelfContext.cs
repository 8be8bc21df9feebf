using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// Reverts the process token
    /// </summary>
    /// <remarks>This class reverts the process token by DllImport the Win32 <see cref="RevertToSelf"/> function.</remarks>
    public sealed class RevertToSelfContext : IDisposable
    {
        readonly WindowsIdentity _windowsIdentity;

        /// <summary>
        /// Captures the current identity, then drops any impersonation so the thread runs as the
        /// process account.
        /// </summary>
        public RevertToSelfContext()
        {
            _windowsIdentity = WindowsIdentity.GetCurrent();

            // The identity is captured before the revert, so it holds the token that was in effect
            // before.
            if (!NativeMethods.RevertToSelf())
            {
                int win32ErrorCode = Marshal.GetLastWin32Error();
                throw new Win32Exception(win32ErrorCode);
            }
        }

        /// <summary>
        /// Dispose releases the captured identity; impersonation is not restored when the context
        /// ends.
        /// </summary>
        public void Dispose()
        {
            _windowsIdentity.Dispose();
        }

        static class NativeMethods
        {
            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool RevertToSelf();
        }
    }
}
