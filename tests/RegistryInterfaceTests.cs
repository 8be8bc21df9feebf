/*
 * Tests RegistryInterface against the real registry: QueryInstallKey on entries built under a
 * per-user test key, CreateRegFile's .reg output, and ChangeUninstallRegistry on the product's
 * uninstall entries under HKEY_LOCAL_MACHINE.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    public class RegistryInterfaceTests
    {
        // Mono's registry keeps subkey names in lower case.
        private static readonly string ProductKeyName = RegistryInterface.ProductGUID.ToLowerInvariant();

        [Fact]
        public void QueryInstallKeyFindsTheEntryAndPrefersWow6432Node()
        {
            string root = @"Software\SbaUtilsTests";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(root))
            {
                // Clears any SOFTWARE subtree an earlier run left under the test key, so old
                // entries cannot satisfy the lookups below.
                key.DeleteSubKeyTree("SOFTWARE", false);
                key.CreateSubKey(RegistryInterface.RegistryInstallLocation + "\\" + ProductKeyName).SetValue("DisplayName", "Intel(R) Small Business Advantage");
                string displayName = "Business";

                // With the flag true, a key whose name contains "6a6d86cd" and a DisplayName
                // containing "Business" match, and the full value comes back through the ref
                // argument.
                Assert.True(RegistryInterface.QueryInstallKey(key, "6a6d86cd", true, "DisplayName", ref displayName));
                Assert.Equal("Intel(R) Small Business Advantage", displayName);

                string partialName = "Business";
                // With the flag false the same value no longer matches when it only contains
                // "Business", even under the exact key name.
                Assert.False(RegistryInterface.QueryInstallKey(key, ProductKeyName, false, "DisplayName", ref partialName));
                string anyName = string.Empty;
                // A key name that matches no entry gives false; a null value name, on the next
                // line, makes finding the key enough.
                Assert.False(RegistryInterface.QueryInstallKey(key, "{other}", false, "DisplayName", ref anyName));
                Assert.True(RegistryInterface.QueryInstallKey(key, ProductKeyName, false, null, ref anyName));

                // Once both the native and the Wow6432Node entry exist, the Wow6432Node value is
                // the one returned.
                key.CreateSubKey(RegistryInterface.RegistryInstallLocation6432Node + "\\" + ProductKeyName).SetValue("DisplayName", "Intel(R) Small Business Advantage x86");
                displayName = "Business";
                Assert.True(RegistryInterface.QueryInstallKey(key, ProductKeyName, true, "DisplayName", ref displayName));
                Assert.Equal("Intel(R) Small Business Advantage x86", displayName);
            }
            Registry.CurrentUser.DeleteSubKeyTree(root);
        }

        [Fact]
        public void CreateRegFileWritesTheUninstallEntryWithEscapedBackslashes()
        {
            string path = Path.GetTempFileName();

            // The true argument puts the entry under Wow6432Node; the file is UTF-16, starts with
            // the editor header and a blank line, and every backslash in the value is doubled, so
            // C:\Program Files\SBA is written as C:\\Program Files\\SBA.
            RegistryInterface.CreateRegFile(new List<string> { "\"InstallLocation\"=\"C:\\Program Files\\SBA\"" }, path, true);

            Assert.Equal(new[]
            {
                "Windows Registry Editor Version 5.00",
                "",
                @"[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{6A6D86CD-B004-46b7-8951-7BB75A776F8C}]",
                "\"InstallLocation\"=\"C:\\\\Program Files\\\\SBA\""
            }, File.ReadAllLines(path, Encoding.Unicode));
        }

        [Fact]
        public void ChangeUninstallRegistrySetsTheValueInTheEntryThatExists()
        {
            string native = RegistryInterface.RegistryInstallLocation + "\\" + ProductKeyName;
            string wow6432 = RegistryInterface.RegistryInstallLocation6432Node + "\\" + ProductKeyName;
            Registry.LocalMachine.DeleteSubKeyTree(native, false);
            Registry.LocalMachine.DeleteSubKeyTree(wow6432, false);

            // With neither uninstall entry present, the call creates none.
            RegistryInterface.ChangeUninstallRegistry("DisplayVersion", "1.0");
            Assert.Null(Registry.LocalMachine.OpenSubKey(native));

            Registry.LocalMachine.CreateSubKey(wow6432).Close();
            // With only the Wow6432Node entry, the value is written there.
            RegistryInterface.ChangeUninstallRegistry("DisplayVersion", "2.0");
            Assert.Equal("2.0", Registry.LocalMachine.OpenSubKey(wow6432).GetValue("DisplayVersion"));

            Registry.LocalMachine.CreateSubKey(native).Close();
            // With both present, only the native entry receives the value and the Wow6432Node one
            // keeps 2.0.
            RegistryInterface.ChangeUninstallRegistry("DisplayVersion", "3.0");
            Assert.Equal("3.0", Registry.LocalMachine.OpenSubKey(native).GetValue("DisplayVersion"));
            Assert.Equal("2.0", Registry.LocalMachine.OpenSubKey(wow6432).GetValue("DisplayVersion"));

            Registry.LocalMachine.DeleteSubKeyTree(native);
            Registry.LocalMachine.DeleteSubKeyTree(wow6432);
        }
    }
}
