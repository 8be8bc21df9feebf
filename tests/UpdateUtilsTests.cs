/*
 * Drives UpdateUtils through finding, downloading and installing an update from a file-based
 * store, and checks the codes it returns when a step cannot be done. Each test gets a fresh store
 * under the temp folder holding one offering folder, and the store's path goes into
 * UPDATE_SERVICE_STORE. Dispose clears that variable and deletes the store. Writing a package file
 * into the offering folder makes an update available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using static Intel.SBA.Utils.TangoCreekBaseClass;
using static Intel.SBA.Utils.UpdateUtils;

namespace Intel.SBA.Utils.Tests
{
    /// <summary>
    /// Runs UpdateUtils against the update service stand-in, which serves the offering folder of
    /// the update store that UPDATE_SERVICE_STORE names.
    /// </summary>
    public class UpdateUtilsTests : IDisposable
    {
        // The service offering id of every platform but Clover Trail.
        private const string ServiceOfferingId = "00000000-0000-0000-0000-000000000003";

        private readonly UpdateUtils _updateUtils = new UpdateUtils();
        private readonly string _store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _offering;

        public UpdateUtilsTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test. The
            // offering folder must exist, or InitUpdate returns UnknownServiceOffering, as the
            // second test shows.
            _offering = Directory.CreateDirectory(Path.Combine(_store, ServiceOfferingId)).FullName;
            Environment.SetEnvironmentVariable("UPDATE_SERVICE_STORE", _store);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UPDATE_SERVICE_STORE", null);
            Directory.Delete(_store, true);
        }

        /// <summary>
        /// Opens a new session with InitUpdate and returns the status read through it, asserting
        /// that both calls return OK.
        /// </summary>
        private SbaUpdateStatus UpdateStatus()
        {
            IntPtr session;
            SbaUpdateStatus updateStatus;
            Assert.Equal((int)CommandStatus.OK, _updateUtils.InitUpdate(out session));
            Assert.Equal((int)CommandStatus.OK, _updateUtils.GetUpdateStatus(session, out updateStatus));
            return updateStatus;
        }

        [Fact]
        public void UpdateIsFoundDownloadedAndInstalled()
        {
            string installed = Path.Combine(_store, "installed");
            // The package is a one-line shell script. Installing it writes 2.0 into the installed
            // file, which shows that the install actually ran it.
            File.WriteAllText(Path.Combine(_offering, "package"), "echo 2.0 > '" + installed + "'\n");
            var progress = new List<Tuple<DownloadStatus, ulong, ulong>>();
            // Reads each event's status pointer as DownloadProgressInfo and logs its code with the
            // current and total byte counts.
            SetEventCallback onEvent = (eventCode, statusInformation, files, userData) =>
            {
                var info = Marshal.PtrToStructure<DownloadProgressInfo>(statusInformation);
                progress.Add(Tuple.Create((DownloadStatus)eventCode, info.currentBytes, info.totalByes));
                return 0;
            };
            IntPtr session;
            SbaUpdateStatus updateStatus;

            Assert.Equal(SbaUpdateStatus.UpdateAvailable, UpdateStatus());
            Assert.Equal((int)CommandStatus.OK, _updateUtils.DownloadUpdate(out session, out updateStatus, onEvent));

            ulong size = (ulong)new FileInfo(Path.Combine(_offering, "package")).Length;
            Assert.Equal(SbaUpdateStatus.UpdateAvailable, updateStatus);
            // Two events come in order, in-progress and then ready-to-install, and both already
            // report the whole package as current and total bytes.
            Assert.Equal(Tuple.Create(DownloadStatus.DownloadInProgress, size, size), progress[0]);
            Assert.Equal(Tuple.Create(DownloadStatus.ReadytoInstall, size, size), progress[1]);
            Assert.Equal(SbaUpdateStatus.ReadyToInstall, UpdateStatus());

            Assert.Equal((int)CommandStatus.OK, _updateUtils.InstallUpdate(session));
            Assert.Equal("2.0", File.ReadAllText(installed).Trim());
            Assert.Equal(SbaUpdateStatus.NoUpdateAvaliable, UpdateStatus());
            // Keeps the delegate reachable until this point, so the function pointer passed to
            // native code is not collected while callbacks may still arrive.
            GC.KeepAlive(onEvent);
        }

        [Fact]
        public void ServiceAnswersWhatCannotBeDone()
        {
            IntPtr session;
            SbaUpdateStatus updateStatus;

            // With no package, the status is NoUpdateAvaliable and the download fails with
            // DownloadError. The session it opened is still cleaned up.
            Assert.Equal(SbaUpdateStatus.NoUpdateAvaliable, UpdateStatus());
            Assert.Equal((int)CommandStatus.DownloadError, _updateUtils.DownloadUpdate(out session, out updateStatus, (code, info, files, data) => 0));
            _updateUtils.Cleanup(session);

            // A package that exits with code 3 downloads fine but fails to install, and the status
            // stays ReadyToInstall.
            File.WriteAllText(Path.Combine(_offering, "package"), "exit 3\n");
            Assert.Equal((int)CommandStatus.OK, _updateUtils.DownloadUpdate(out session, out updateStatus, (code, info, files, data) => 0));
            Assert.Equal((int)CommandStatus.InstallError, _updateUtils.InstallUpdate(session));
            Assert.Equal(SbaUpdateStatus.ReadyToInstall, UpdateStatus());

            Directory.Delete(_offering, true);
            // Without the offering folder, InitUpdate reports UnknownServiceOffering. With the
            // variable also cleared, it reports UpdateServiceNotInstalled.
            Assert.Equal((int)CommandStatus.UnknownServiceOffering, _updateUtils.InitUpdate(out session));
            Environment.SetEnvironmentVariable("UPDATE_SERVICE_STORE", null);
            Assert.Equal((int)CommandStatus.UpdateServiceNotInstalled, _updateUtils.InitUpdate(out session));
        }
    }
}
