/*
 * Drives a native update session through the RMM functions, using a session handle they return.
 * InitUpdate checks for a network, opens a session with the domain and offering IDs, and registers
 * an event callback. GetUpdateStatus queries and then always closes the session. DownloadUpdate
 * opens its own session, queries it, and either returns while a download is running or prepares
 * the install, leaving the session open for InstallUpdate, which closes it, or for Cleanup.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace Intel.SBA.Utils
{
    public class UpdateUtils : TangoCreekBaseClass
    {
        [StructLayout(LayoutKind.Sequential)]
        public class DownloadProgressInfo
        {
            public UInt64 currentBytes = 0;
            public UInt64 totalByes = 0;
            public UInt64 bytesPerSecond = 0;
        }

        /// <summary>
        /// The native status integer is cast straight into this enum, so member order defines the
        /// mapping from 0 to 4.
        /// </summary>
        public enum SbaUpdateStatus
        {
            NoUpdateAvaliable,
            UpdateAvailable,
            DownloadInProgress,
            ReadyToInstall,
            InstallInProgress
        };

        public enum DownloadStatus
        {
            ReadytoInstall = 1,
            DownloadInProgress,
            DownloadError
        };

        public delegate Int32 SetEventCallback(Int32 eventCode, IntPtr statusInformation, uint dwFiles, IntPtr userData);

        /// <summary>
        /// The event callback handed to the native session, held here so that the garbage
        /// collector keeps it while native code may call it.
        /// </summary>
        private SetEventCallback _setEventCallback;




        #region Internal methods
        /// <summary>
        /// Without a network, this returns NoAvailableConnection before touching native code, and
        /// sessionId stays zero. Otherwise a no-op callback is registered.
        /// </summary>
        public Int32 InitUpdate(out IntPtr sessionId)
        {
            sessionId = IntPtr.Zero;


            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return (int)CommandStatus.NoAvailableConnection;
                
            }
            return InitUpdate(out sessionId, SetEvent);
        }

        public Int32 GetUpdateStatus(IntPtr sessionId, out SbaUpdateStatus updateStatus)
        {
            updateStatus = SbaUpdateStatus.NoUpdateAvaliable;
            Int32 status = (Int32)CommandStatus.Error;
            Int32 nativeUpdateStatus = 0;
            // The session is cleaned up on both paths, so the handle must not be reused after this
            // call.
            if ((status = NativeMethods.RMM_GetUpdateStatus(sessionId, IntPtr.Zero, out nativeUpdateStatus)) != (Int32)CommandStatus.OK)
            {
                NativeMethods.RMM_CleanupUpdate(sessionId);
            }
            else
            {
                updateStatus = (SbaUpdateStatus)nativeUpdateStatus;
                NativeMethods.RMM_CleanupUpdate(sessionId);
            }

                
            

            return status;
        }

        public void Cleanup(IntPtr sessionId)
        {
            NativeMethods.RMM_CleanupUpdate(sessionId);
        }

        /// <summary>
        /// The caller's callback is registered for progress. While the status is
        /// DownloadInProgress, OK is returned with the session still open; otherwise
        /// PrepareForInstall's status is returned, again with the session open, until InstallUpdate
        /// or Cleanup ends it.
        /// </summary>
        public Int32 DownloadUpdate(out IntPtr sessionId, out SbaUpdateStatus updateStatus, SetEventCallback setEvent)
        {
            updateStatus = SbaUpdateStatus.NoUpdateAvaliable;
            Int32 status = InitUpdate(out sessionId, setEvent);
            
            if (status != (Int32)CommandStatus.OK)
            {
                return status;
            }

            Int32 nativeUpdateStatus = 0;
            if ((status = NativeMethods.RMM_GetUpdateStatus(sessionId, System.IntPtr.Zero, out nativeUpdateStatus)) != (Int32)CommandStatus.OK)
            {
                NativeMethods.RMM_CleanupUpdate(sessionId);
                return status;
            }

            updateStatus = (SbaUpdateStatus)nativeUpdateStatus;

            if (updateStatus == SbaUpdateStatus.DownloadInProgress)
            {
                return (Int32)CommandStatus.OK;
            }

            return NativeMethods.RMM_PrepareForInstall(sessionId);
        }

        public Int32 InstallUpdate(IntPtr sessionId)
        {
            // The install is launched, and then the session is closed whatever the launch
            // returned.
            Int32 status = NativeMethods.RMM_LaunchInstall(sessionId);
            NativeMethods.RMM_CleanupUpdate(sessionId);
            return status;
        }

        #endregion

        #region private methods

        private Int32 SetEvent(int eventCode, IntPtr statusInformation, uint dwFiles, IntPtr userData)
        {
            return (Int32)CommandStatus.OK;
        }

        private Int32 InitUpdate(out IntPtr sessionId, SetEventCallback setEvent)
        {
            // The IDs are passed as StringBuilder buffers, which marshal as writable character
            // buffers for native code.
            StringBuilder sbaDomainId = new StringBuilder(SbaDomainId);
            StringBuilder sbaServiceOfferingId = new StringBuilder(SbaServiceOfferingId);

            Int32 status = NativeMethods.RMM_InitUpdate(sbaDomainId, sbaServiceOfferingId, out sessionId);

            if (status != (Int32)CommandStatus.OK)
            {
                // Cleanup is called on whatever handle the failed init returned.
                NativeMethods.RMM_CleanupUpdate(sessionId);

                return status;
            }

            // set event callback to allow reporting of any progress
            _setEventCallback = setEvent;
            // The delegate was stored in the field first, so it stays reachable while this session
            // can call it, until the next InitUpdate replaces it.
            status = NativeMethods.RMM_SetEventCallback(sessionId, setEvent, IntPtr.Zero);

            if (status != (Int32)CommandStatus.OK)
            {
                NativeMethods.RMM_CleanupUpdate(sessionId);
            }
            return status;
        }

        #endregion
    }
}
