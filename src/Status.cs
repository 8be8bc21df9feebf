using System;

namespace Intel.SBA.ServiceManager.Common
{
    /// <summary>
    /// Outcome of a service manager call; every member but Success is a failure.
    /// </summary>
    public enum Status
    {
        Success = 0,
        GeneralError,
        AccessDenied,
        InvalidParameter,
        ServiceUnavailable,
        Timeout
    }

    /// <summary>
    /// A failed service manager call, carrying its status.
    /// </summary>
    public class StatusException : Exception
    {
        public StatusException(Status status)
            : base(status.ToString())
        {
            Status = status;
        }

        public Status Status { get; private set; }
    }

    public static class StatusExtensions
    {
        /// <summary>
        /// Throws a StatusException for a failure; Success does nothing.
        /// </summary>
        public static void ThrowOnError(this Status status)
        {
            if (status != Status.Success)
            {
                throw new StatusException(status);
            }
        }
    }

    /// <summary>
    /// A child process failed because its settings are under the administrator's control, which
    /// is shown only in provisioning mode.
    /// </summary>
    public class ProvisioningModeException : Exception
    {
    }
}
