/*
 * Reads and writes the Windows uninstall registry area under a given root and HKLM.
 * QueryInstallKey looks in the Wow6432Node uninstall key first and then in the native one,
 * matching subkey names and optional string values through NameMatch, either exactly or by
 * substring. CreateRegFile writes a .reg text file for the product's uninstall key, and
 * ChangeUninstallRegistry sets one value on that key in whichever view has it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Intel.SBA.Utils
{
    public static class RegistryInterface
    {
        /// <summary>
        /// Yields "HKEY_LOCAL_MACHINE\", which is used to build full key paths for .reg headers.
        /// </summary>
        public static readonly string HLocalMachinePrefix = Microsoft.Win32.Registry.LocalMachine.Name + "\\";
        public static readonly string RegistryInstallLocation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public static readonly string RegistryInstallLocation6432Node = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        public static readonly string ProductGUID = "{6A6D86CD-B004-46b7-8951-7BB75A776F8C}";
        public static readonly string RegEditVersion = "Windows Registry Editor Version 5.00";

        public static readonly string SbaRegistryKeyPath = @"Software\Intel\Intel(R) Small Business Advantage";
        /// <summary>
        /// Each get opens a new read-only handle that the caller must dispose; it is null when the
        /// key is absent.
        /// </summary>
        public static RegistryKey SbaRegistryKey
        {
            get
            {
                return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SbaRegistryKeyPath);
            }
        }

        public static RegistryKey SbaRegistryKeyForWrite
        {
            get
            {
                return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SbaRegistryKeyPath,true);
            }
        }

        /// <summary>
        /// On input, fieldValue is the pattern to match; on success, it receives the value actually
        /// found. The Wow6432Node view is searched first, and the native view only if that fails.
        /// On failure, fieldValue is left unchanged.
        /// </summary>
        public static bool QueryInstallKey(
            RegistryKey root,
            string keyName,
            bool checkContainString,
            string fieldName,
            ref string fieldValue)
        {
            return (QueryInstallKey(root, keyName, checkContainString, fieldName, true, ref fieldValue)
                || QueryInstallKey(root, keyName, checkContainString, fieldName, false, ref fieldValue));
        }

        private static bool QueryInstallKey(
            RegistryKey root,
            string keyName,
            bool checkContainString,
            string fieldName,
            bool searchInWow6432,
            ref string fieldValue)
        {
            RegistryKey uninstallKey = searchInWow6432 ? root.OpenSubKey(RegistryInstallLocation6432Node) : root.OpenSubKey(RegistryInstallLocation);
            bool fieldNameEmpty = string.IsNullOrEmpty(fieldName);

            if (uninstallKey != null)
            {
                foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                {
                    if (NameMatch(keyName, subKeyName, checkContainString))
                    {
                        // With no field name, the first subkey whose name matches is enough, and
                        // fieldValue is not touched.
                        if (fieldNameEmpty)
                        {
                            return true;
                        }
                        else
                        {
                            using (RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName))
                            {
                                var regValue = (string)subKey.GetValue(fieldName);
                                if ((regValue != null) && NameMatch(fieldValue, regValue, checkContainString))
                                {
                                    fieldValue = regValue;
                                    return true;
                                }
                            }
                        }
                    }
                }

                // This fallback ignores keyName and reads the value from the uninstall key itself;
                // with an empty field name, that is the key's default value.
                string keyValue = (string) uninstallKey.GetValue(fieldName);
                if (NameMatch(fieldValue, keyValue, checkContainString))
                {
                    fieldValue = keyValue;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null candidate never matches, and a null or empty pattern matches any non-null
        /// candidate. Otherwise the match is ordinal and case-sensitive. For example, pattern "Adv"
        /// against "Small Business Advantage" matches only when checkContainString is true.
        /// </summary>
        private static bool NameMatch(string pattern, string candidate, bool checkContainString)
        {
            if (candidate == null)
            {
                return false;
            }

            if (!StringUtils.IsNullOrEmpty(pattern))
            {
                if (!checkContainString && pattern == candidate)
                {

                }                   // exact match
                else if (checkContainString && (candidate.Contains(pattern)))
                {

                }
                else
                {
                    return false;   // no match
                }
            }

            return true;
        }

        /// <summary>
        /// Nothing is written for a null or empty list or a null path. Each item must already be a
        /// complete .reg line, such as "Name"="Value".
        /// </summary>
        public static void CreateRegFile(List<string> regValues, string targetPath, bool inWow6432Node)
        {
            try
            {
                if (regValues == null || regValues.Count == 0 || targetPath == null)
                {
                    return;
                }

                string uninstallLocation = HLocalMachinePrefix + (inWow6432Node ? RegistryInstallLocation6432Node : RegistryInstallLocation);
                // Writes UTF-16 text, the encoding .reg files use under this header. An exception
                // is swallowed, and the writer is closed on the way out.
                using (StreamWriter regFile = new StreamWriter(targetPath, false, Encoding.Unicode))
                {
                    regFile.WriteLine(RegEditVersion);
                    regFile.WriteLine();
                    // The section header names the product's subkey, for example
                    // [HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ProductGUID}].
                    regFile.WriteLine("[" + uninstallLocation + "\\" + ProductGUID + "]");

                    foreach (string regItem in regValues)
                    {
                        // Every backslash on the line is doubled, so C:\App is written as C:\\App.
                        // An item whose backslashes are already escaped would end up with four.
                        regFile.WriteLine(regItem.Replace(@"\", @"\\"));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike QueryInstallKey, this tries the native view before Wow6432Node, and it returns
        /// silently if the product key exists in neither. The value is written as a string.
        /// </summary>
        public static void ChangeUninstallRegistry(string keyName, string val)
        {
            RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryInstallLocation + "\\" + ProductGUID, true);
            if (myKey == null)
            {
                myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryInstallLocation6432Node + "\\" + ProductGUID, true);
                if (myKey == null)
                {
                    return;
                }
            }
            myKey.SetValue(keyName, val);
            myKey.Close();
        }
    }
}
