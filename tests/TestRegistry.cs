using Microsoft.Win32;
using Xunit;

// The tests share the registry, the environment and the library's cached values.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.SBA.Utils.Tests
{
    internal static class TestRegistry
    {
        /// <summary>
        /// TangoCreekUtil caches the first device id it reads, so every test uses this one.
        /// </summary>
        public const string DeviceId = "5f0c2a8e-3b1d-4c7a-9e2f-1a2b3c4d5e6f";

        /// <summary>
        /// Sets a value under HKEY_LOCAL_MACHINE, or deletes it when the value is null.
        /// </summary>
        public static void SetMachineValue(string keyPath, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }
    }
}
