using System;
using Microsoft.Win32;

namespace Intel.SBA.Utils
{
    public static class WindowsVersion
    {
        public static Version Version
        {
            get { return Environment.OSVersion.Version; }
        }

        /// <summary>
        /// The edition id, such as Professional; empty when the registry does not hold one.
        /// </summary>
        public static string Edition
        {
            get { return BottomAppHelper.GetValue(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"), "EditionID"); }
        }
    }
}
