// Stand-in for the ProcessPrivileges library, which no package registry here serves.
// There are no Windows token privileges to enable on this machine, so enabling and
// releasing a privilege does nothing.
using System;
using System.Diagnostics;

namespace ProcessPrivileges
{
    /// <summary>
    /// The privileges that the library enables.
    /// </summary>
    public enum Privilege
    {
        TakeOwnership
    }

    /// <summary>
    /// Holds the given privileges of a process enabled until it is disposed.
    /// </summary>
    public sealed class PrivilegeEnabler : IDisposable
    {
        public PrivilegeEnabler(Process process, params Privilege[] privileges)
        {
        }

        public void Dispose()
        {
        }
    }
}
