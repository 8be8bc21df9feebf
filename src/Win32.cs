using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// Wraps user-input timing calls from User32.
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// Returns the elapsed time in milliseconds since the last
        /// input event.
        /// </summary>
        public static uint GetIdleTime()
        {
            // Create a structure to pass to the API function:
            var lastInput = new LASTINPUTINFO();
            // Initialize the structure: 
            lastInput.CbSize = (uint)Marshal.SizeOf(lastInput);
            // Pass the structure to the method:
            NativeMethods.GetLastInputInfo(ref lastInput);
            // Return the number of ticks since the last input:
            return (uint)Environment.TickCount - lastInput.DwTime;
        }

        /// <summary>
        /// Returns the elapsed time in milliseconds
        /// since Windows started.
        /// </summary>
        public static long GetTickCount()
        {
            // Read as unsigned, like the tick of the last input, so it wraps to zero after about
            // 49.7 days of uptime rather than turning negative after 24.8.
            return (uint)Environment.TickCount;
        }

        /// <summary>
        /// Returns the tick value that corresponds
        /// to the most recent keyboard or mouse input.
        /// </summary>
        public static long GetLastInputTime()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            lastInput.CbSize = (uint)Marshal.SizeOf(lastInput);
            // Unlike GetIdleTime, a failed call throws here, using the Win32 error code as the
            // message.
            if (!NativeMethods.GetLastInputInfo(ref lastInput))
            {
                throw new Exception(Marshal.GetLastWin32Error().ToString(CultureInfo.InvariantCulture));
            }
            return lastInput.DwTime;
        }

        static class NativeMethods
        {
            [DllImport("User32.dll")]
            internal static extern bool LockWorkStation();

            [DllImport("User32.dll", SetLastError = true)]
            internal extern static bool GetLastInputInfo(ref LASTINPUTINFO plii);
        }
    }

    /// <summary>
    /// The User32 structure that GetLastInputInfo fills: its size in bytes and the tick of the
    /// last input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
        public uint CbSize;
        public uint DwTime;
    }
}
