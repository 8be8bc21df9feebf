/*
 * Helpers for checking the current user's role, relaying errors from launched processes, and
 * launching programs elevated. A launched process reports failures through user-scope environment
 * variables named after LaunchedProcEnvVariable members. ThrowOnChildProcessError turns those
 * variables into exceptions and deletes them. Both LaunchProcess overloads force the "runas" verb,
 * swallow every exception and report only true or false.
 */
using Intel.SBA.ServiceManager.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace Intel.SBA.Utils
{
    public static class ProcessUtils
    {
        /// <summary>
        /// The member names, through ToString, are the environment variable names shared with
        /// launched processes, so renaming a member changes the variable that is read or written.
        /// </summary>
        public enum LaunchedProcEnvVariable
        {
            TL_SESSION_ID = 0,
            Command_Invoke, // module execution command (i.e. hardware scan on product overview tile)
            /// <summary>
            /// Values after this marker count up from it: Data_FuncRetVal is 101 and
            /// Data_ComputerName is 119.
            /// </summary>
            Data_START = 100,
            Data_FuncRetVal,
            Data_CommunicationLayerException,
            Data_SystemException,
            Data_Message,
            Data_ProductName,
            Data_RemediationAnswer,
            Data_RemediationQuestion,
            Data_NewPassword,
            Data_AppExeFileName,
            Data_AppStartMenuDirName,
            Data_AppStartMenuFileName,
            Data_AppDesktopIconFileName,
            Data_importProfileName,
            Data_importPassword,
            Data_importEncryptionPassword,
            Data_importAppsIDs,
            Data_importAppsResults,
            Data_isManager,
            Data_ComputerName,
            Method_START = 200,
            Method_EnrollServiceFull,
            Method_ImportService,
            /// <summary>
            /// These follow Method_START, so despite their prefix they are numbered 203 and 204,
            /// after Method_ImportService at 202.
            /// </summary>
            Data_CurrenHCData,
            Data_CurrenSWMonitorData
        }

        /// <summary>
        /// Checks the current token for the Administrators role, so a process running under a
        /// filtered, non-elevated token gets false. Unlike IsGuest, exceptions are not caught here.
        /// </summary>
        public static bool IsUserAdmin
        {
            get
            {
                WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (user == null)
                {
                    return false;
                }
                WindowsPrincipal principal = new WindowsPrincipal(user);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Any exception during the check is treated as "not a guest".
        /// </summary>
        public static bool IsGuest
        {
            get
            {
                try
                {
                    WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
                    if (user == null)
                    {
                        return false;
                    }
                    WindowsPrincipal principal = new WindowsPrincipal(user);
                    return principal.IsInRole(WindowsBuiltInRole.Guest);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Both variables are read from the user scope before anything is thrown. The
        /// communication-layer status is handled first, so it wins when both are set. A value that
        /// is not a Status name makes Enum.Parse throw. The finally block deletes both variables
        /// whatever happens, so each report is raised only once.
        /// </summary>
        public static void ThrowOnChildProcessError()
        {
            string communicationLayerExceptionStr = Environment.GetEnvironmentVariable(ProcessUtils.LaunchedProcEnvVariable.Data_CommunicationLayerException.ToString(), EnvironmentVariableTarget.User);
            string systemExceptionStr = Environment.GetEnvironmentVariable(ProcessUtils.LaunchedProcEnvVariable.Data_SystemException.ToString(), EnvironmentVariableTarget.User);
            try
            {
                // if there's a communication layer exception - throw it
                if (!StringUtils.IsNullOrEmpty(communicationLayerExceptionStr))
                {
                    Status status = (Status)Enum.Parse(typeof(Status), communicationLayerExceptionStr);
                    status.ThrowOnError();
                }

                // if there's a system exception - throw it as a regular exception
                if (!StringUtils.IsNullOrEmpty(systemExceptionStr))
                {
                    // The text is compared against the current localized message, so a match
                    // depends on both processes using the same language.
                    if (systemExceptionStr == LocalizedMessages.GetMessage(MessagesId.ApplicationSettingsViewModel_OverrideSettingsAdminControl))
                    {
                        // this exception must be checked on its own since we need to show it only on provisioning mode, not via admin control
                        throw new ProvisioningModeException();
                    }
                    else
                    {
                        // Any other text becomes a plain Exception carrying that text as its
                        // message.
                        throw new Exception(systemExceptionStr);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(ProcessUtils.LaunchedProcEnvVariable.Data_SystemException.ToString(), null, EnvironmentVariableTarget.User);
                Environment.SetEnvironmentVariable(ProcessUtils.LaunchedProcEnvVariable.Data_CommunicationLayerException.ToString(), null, EnvironmentVariableTarget.User);
            }
        }

        /// <summary>
        /// Launches a new process
        /// </summary>
        /// <param name="proc">System.Diagnostics.Process</param>
        /// <param name="path">Path to the executable</param>
        /// <param name="arguments">Command-line argument</param>
        /// <returns>true if succeeded - otherwise false</returns>
        public static bool LaunchProcess(this System.Diagnostics.Process proc, string path, string arguments = null, IntPtr ownerHandle = default(IntPtr), bool waitForExit = true)
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo();

            // The runas verb only takes effect through the shell, so UseShellExecute must stay
            // true for elevation.
            procStartInfo.UseShellExecute = true;
            // Relative paths are resolved against the directory of this assembly, not the caller's
            // current directory.
            procStartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            procStartInfo.FileName = path;
            procStartInfo.Arguments = arguments;
            procStartInfo.Verb = "runas";

            try
            {
                // An error dialog is requested only when a non-zero owner window is supplied.
                if ((ownerHandle != default(IntPtr)) && (ownerHandle != IntPtr.Zero))
                {
                    procStartInfo.ErrorDialog = true;
                    procStartInfo.ErrorDialogParentHandle = ownerHandle;
                }

                // Declining the elevation prompt surfaces as an exception from Start, which ends
                // here as false.
                return proc.LaunchProcess(procStartInfo, waitForExit);
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// The verb of the passed start info is overwritten with "runas". The result is true once
        /// the process has started, and also after it has exited when waiting; its exit code is
        /// never checked. A null start info, or any exception, gives false.
        /// </summary>
        public static bool LaunchProcess(this System.Diagnostics.Process proc, ProcessStartInfo startInfo, bool waitForExit = true)
        {
            try
            {
                if (startInfo == null)
                {
                    return false;
                }

                startInfo.Verb = "runas";
                proc.StartInfo = startInfo;

                proc.Start();

                if (waitForExit)
                {
                    proc.WaitForExit();
                }

                return true;
            }
            catch (Exception)
            { }
            return false;
        }
    }
}
