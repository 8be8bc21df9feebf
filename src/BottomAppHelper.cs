/*
 * Reads hardware descriptions from fixed keys under HKEY_LOCAL_MACHINE and the reseller id from
 * the SBA key. Each getter hands its opened key to GetValue, which reads one value as text and
 * closes the key. The hardware getters open a new key on every call, so nothing is cached and
 * later registry changes show up.
 */
using System;
using Microsoft.Win32;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// Hardware and reseller details read from the registry; each is empty when its key or value
    /// is missing.
    /// </summary>
    public static class BottomAppHelper
    {
        private const string ProcessorKeyPath = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private const string BiosKeyPath = @"HARDWARE\DESCRIPTION\System\BIOS";
        /// <summary>
        /// Only subkey 0000 of this class key is read, so the video controller name comes from that
        /// single adapter entry.
        /// </summary>
        private const string DisplayAdapterKeyPath = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000";

        public static string GetProcessorName()
        {
            return GetValue(Registry.LocalMachine.OpenSubKey(ProcessorKeyPath), "ProcessorNameString");
        }

        public static string GetBoardName()
        {
            return GetValue(Registry.LocalMachine.OpenSubKey(BiosKeyPath), "BaseBoardProduct");
        }

        public static string GetBoardManufacturer()
        {
            return GetValue(Registry.LocalMachine.OpenSubKey(BiosKeyPath), "BaseBoardManufacturer");
        }

        public static string GetProductName()
        {
            return GetValue(Registry.LocalMachine.OpenSubKey(BiosKeyPath), "SystemProductName");
        }

        public static string GetBoardVendor()
        {
            return GetValue(Registry.LocalMachine.OpenSubKey(BiosKeyPath), "SystemManufacturer");
        }

        public static string GetVideoConrollerName()
        {
            return GetValue(Registry.LocalMachine.OpenSubKey(DisplayAdapterKeyPath), "DriverDesc");
        }

        public static string GetResellerId()
        {
            return GetValue(RegistryInterface.SbaRegistryKey, "ResellerId");
        }

        /// <summary>
        /// Reads a value as text and closes the key; a missing key or value gives string.Empty.
        /// </summary>
        internal static string GetValue(RegistryKey key, string valueName)
        {
            // OpenSubKey gives null for a missing key, which lands here and yields string.Empty.
            if (key == null)
            {
                return string.Empty;
            }

            using (key)
            {
                // The string.Empty default covers a missing value, and Convert.ToString renders
                // other value kinds as text, so a DWORD 1 reads as "1".
                return Convert.ToString(key.GetValue(valueName, string.Empty));
            }
        }
    }
}
