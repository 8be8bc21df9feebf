/*
 * Checks ProcessUtils on a Unix host: IsUserAdmin must match whether the user is root and IsGuest
 * is false, and LaunchProcess must have run the shell command by the time it returns true, and
 * return false for a missing program or null start info.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    public class ProcessUtilsTests
    {
        [Fact]
        public void RootIsAnAdministratorAndNoGuest()
        {
            Assert.Equal(Environment.UserName == "root", ProcessUtils.IsUserAdmin);
            Assert.False(ProcessUtils.IsGuest);
        }

        [Fact]
        public void LaunchProcessRunsTheCommandAndWaitsForIt()
        {
            string marker = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.True(new Process().LaunchProcess("/bin/sh", "-c \"echo launched > " + marker + "\""));

            Assert.Equal("launched", File.ReadAllText(marker).Trim());
            Assert.False(new Process().LaunchProcess("/nonexistent/program"));
            Assert.False(new Process().LaunchProcess((ProcessStartInfo)null));
        }
    }
}
