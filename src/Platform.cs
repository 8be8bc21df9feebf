using System;

namespace Intel.SBA.Utils
{
    public enum Platform
    {
        CloverTrail,
        Other
    }

    /// <summary>
    /// Knows the platform the library runs on; it is detected once, from the processor name.
    /// </summary>
    public sealed class PlatformFeatureManager
    {
        public static readonly PlatformFeatureManager Instance = new PlatformFeatureManager();

        private PlatformFeatureManager()
        {
            // The Atom Z2760 is the only processor of the Clover Trail platform.
            MyPlatform = BottomAppHelper.GetProcessorName().ContainsIgnoreCase("Z2760") ? Platform.CloverTrail : Platform.Other;
        }

        public Platform MyPlatform { get; private set; }
    }

    public static class PlatformDetector
    {
        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
