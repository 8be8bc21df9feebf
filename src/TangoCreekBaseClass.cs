/*
 * Shared base for the partner utility classes. It holds the status codes that their int results
 * come from, the P/Invoke declarations for an update-service proxy DLL and kernel32, and a helper
 * that reports the machine's nation as a numeric geo id. It also holds the domain and
 * service-offering ids that derived classes put into their requests. The RMM_ entry points share
 * one handle: RMM_InitUpdate writes it out, and each other RMM_ call takes it as its first
 * argument. All members are static, so the ids are fixed once the type is first initialized.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// Abstract base class for partner utility classes. 
    /// Provides useful geo location methods, status code enumeration and platform independent dll definitions.
    /// </summary>
    public abstract class TangoCreekBaseClass
    {
        #region CollateralClass

        internal static class GeoLocationHelper
        {
            #region Enumerations

            /// <summary>
            /// The values match the Win32 GEOCLASS constants that GetUserGeoID expects, and in the
            /// shown code only Nation is passed.
            /// </summary>
            internal enum GeoClass
            {
                Region = 14,
                Nation = 16
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Returns the Win32 geo id number, not a country name. It is formatted with the
            /// invariant culture so the digits carry no locale-specific separators, and callers put
            /// this number straight into the "Country" context field.
            /// </summary>
            public static string GetMachineLocation()
            {
                return NativeMethods.GetUserGeoID(GeoClass.Nation).ToString(CultureInfo.InvariantCulture);
            }

            #endregion
        }

        #endregion

        #region Constants

        /// <summary>
        /// Every RMM_ import below binds to this one library path.
        /// </summary>
        private const string UpdateServiceDll = ".\\UpdateServiceCProxy.dll";

        #endregion

        #region Enumerations

        /// <summary>
        /// The event methods in TangoCreekUtil return these values cast to int, so renumbering a
        /// member changes what callers receive and compare against.
        /// </summary>
        public enum CommandStatus
        {
            OK = 0,
            InternalError = 1,
            NoAvailableConnection = 2,
            UnknownServiceOffering = 0x5002,
            ServiceRequestError = 0x5003,
            RequestTimeout = 0x5004,
            ServiceInternalError = 0x5005,
            UpdateServiceBusy = 0x5006,
            UpdateServiceNotInstalled = 0x5007,
            ServiceProxyLoadError = 0x5008,
            BadParameter = 0x5009,
            NoAdminRight = 0x500a,
            SafeModeNotInstalled = 0x500b,
            DownloadError = 0x500c,
            InstallError = 0x500d,
            Error = -1
        }

        #endregion

        #region Native methods

        protected static class NativeMethods
        {
            [DllImport(UpdateServiceDll, EntryPoint = "RMM_InitUpdate")]
            internal static extern int RMM_InitUpdate(System.Text.StringBuilder domainId, System.Text.StringBuilder serviceOfferingId, out IntPtr handle);

            [DllImport(UpdateServiceDll, EntryPoint = "RMM_SetEventCallback")]
            internal static extern int RMM_SetEventCallback(IntPtr handle,
                UpdateUtils.SetEventCallback setEventCallback, IntPtr userData);

            [DllImport(UpdateServiceDll, EntryPoint = "RMM_GetUpdateStatus")]
            internal static extern int RMM_GetUpdateStatus(IntPtr handle, IntPtr constraintsAttributes, out int status);

            [DllImport(UpdateServiceDll, EntryPoint = "RMM_IsUpdateInProgress")]
            internal static extern int RMM_IsUpdateInProgress(IntPtr handle, out bool updateInProgress);

            [DllImport(UpdateServiceDll, EntryPoint = "RMM_PrepareForInstall")]
            internal static extern int RMM_PrepareForInstall(IntPtr handle);

            [DllImport(UpdateServiceDll, EntryPoint = "RMM_LaunchInstall")]
            internal static extern int RMM_LaunchInstall(IntPtr handle);

            [DllImport(UpdateServiceDll, EntryPoint = "RMM_CleanupUpdate")]
            internal static extern void RMM_CleanupUpdate(IntPtr handle);

            /// <summary>
            /// ExactSpelling binds to the export name exactly as written. The enum argument is
            /// marshalled as its underlying int, so the GeoClass values must stay the Win32
            /// constants.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
            internal static extern Int32 GetUserGeoID(GeoLocationHelper.GeoClass geoClass);

            [DllImport("kernel32.dll")]
            internal static extern int GetGeoInfo(int geoid, int geoType, System.Text.StringBuilder lpGeoData, int cchData, int langid);
        }

        #endregion

        #region Protected members

        protected static string SbaDomainId = "00000000-0000-0000-0000-000000000001";
        /// <summary>
        /// This is evaluated once during static initialization, so the platform check picks one of
        /// two offering ids for the life of the process. TangoCreekUtil parses it with new Guid, so
        /// it must stay a valid GUID string.
        /// </summary>
        protected static string SbaServiceOfferingId = PlatformFeatureManager.Instance.MyPlatform == Platform.CloverTrail ? "00000000-0000-0000-0000-000000000002" : "00000000-0000-0000-0000-000000000003";

        #endregion
    }
}
