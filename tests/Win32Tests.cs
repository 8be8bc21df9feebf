/*
 * Checks that idle time grows with elapsed time since the last input, and that RevertToSelfContext
 * can be created and disposed.
 */
using System.Threading;
using Xunit;

namespace Intel.SBA.Utils.Tests
{
    public class Win32Tests
    {
        [Fact]
        public void IdleTimeGrowsFromTheLastInput()
        {
            uint before = Win32.GetIdleTime();
            Thread.Sleep(200);
            uint after = Win32.GetIdleTime();

            // Allows 150 to 1000 ms for a 200 ms sleep. Idle time must also stay within 50 ms of
            // ticks minus last input.
            Assert.InRange(after - before, 150u, 1000u);
            Assert.InRange(after, 150u, 600000u);
            // Ticks are 32-bit and wrap, so the difference is taken in uint.
            Assert.InRange((uint)(Win32.GetTickCount() - Win32.GetLastInputTime()) - after, 0u, 50u);
        }

        [Fact]
        public void RevertToSelfContextRevertsAndDisposes()
        {
            using (new RevertToSelfContext())
            {
            }
        }
    }
}
