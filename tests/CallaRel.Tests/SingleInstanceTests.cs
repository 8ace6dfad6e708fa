/*
 * Tests SingleInstanceChannel inside one process. The first caller of InitializeAsFirstInstance
 * owns a name until Cleanup. Later callers get false, and their command lines go to the owner's
 * callback. The argument reader rejects a bad count. Each test uses a fresh random channel name,
 * and Dispose calls Cleanup so no registration outlives its test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// The single instance rule of App.Main (SingleInstance&lt;App&gt; hands it to SingleInstanceChannel,
    /// which uses no WPF type). Both "launches" run in this process.
    /// </summary>
    public class SingleInstanceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own name.
        /// </summary>
        private readonly string strName = "CallaRelTest_" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            SingleInstanceChannel.Cleanup();
        }

        [Fact]
        public void MainSequence_CheckCleanupRegister_MakesThisTheFirstInstanceUntilCleanup()
        {
            // The sequence is check, clean up, then register; once registered, the same name no
            // longer reports first, and Cleanup frees it again.
            Assert.True(SingleInstanceChannel.IsFirstInstance(strName));
            SingleInstanceChannel.Cleanup();

            Assert.True(SingleInstanceChannel.InitializeAsFirstInstance(strName, new string[0], args => { }));
            Assert.False(SingleInstanceChannel.IsFirstInstance(strName));

            SingleInstanceChannel.Cleanup();
            Assert.True(SingleInstanceChannel.IsFirstInstance(strName));
        }

        [Fact]
        public void LaterLaunches_HandTheirCommandLinesToTheFirstInstance()
        {
            List<IList<string>> lstReceived = new List<IList<string>>();
            // The callback can run on another thread, so the list is guarded by the same lock that
            // WaitForCount takes.
            SingleInstanceChannel.InitializeAsFirstInstance(strName, new string[0], args => { lock (lstReceived) { lstReceived.Add(args); } });

            // The second launch waits until the first has been taken over: Mono's pipes drop a
            // connection that queues while the first instance renews its listener.
            Assert.False(SingleInstanceChannel.InitializeAsFirstInstance(strName, new[] { "CallaRel.exe", "report.ecu", null }, args => { }));
            Assert.True(WaitForCount(lstReceived, 1));
            // A second later launch shows that the owner keeps accepting command lines after the
            // first handover.
            Assert.False(SingleInstanceChannel.InitializeAsFirstInstance(strName, new[] { "CallaRel.exe", "licence.alc" }, args => { }));
            Assert.True(WaitForCount(lstReceived, 2));

            // The null argument of the second launch arrives as an empty string.
            Assert.Equal(new[] { "CallaRel.exe", "report.ecu", "" }, lstReceived[0]);
            Assert.Equal(new[] { "CallaRel.exe", "licence.alc" }, lstReceived[1]);
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(1001)]
        public void ArgumentMessage_WithCountOutOfRange_IsRejected(int iCount)
        {
            // The message begins with an Int32 count written by BinaryWriter; -1 and 1001 lie on
            // either side of the accepted range, so ReadArguments returns null.
            MemoryStream objStream = new MemoryStream();
            new BinaryWriter(objStream).Write(iCount);
            objStream.Position = 0;

            Assert.Null(SingleInstanceChannel.ReadArguments(objStream));
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 s and returns false on timeout, so a lost message fails
        /// the assertion instead of hanging the test.
        /// </summary>
        private static bool WaitForCount(List<IList<string>> lstReceived, int iCount)
        {
            DateTime dtEnd = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < dtEnd)
            {
                lock (lstReceived)
                {
                    if (lstReceived.Count >= iCount)
                    {
                        return true;
                    }
                }
                Thread.Sleep(50);
            }
            return false;
        }
    }
}
