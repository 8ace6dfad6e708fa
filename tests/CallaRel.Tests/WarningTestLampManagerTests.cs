/*
 * Tests WarningTestLampManager with no ECU attached, reaching its internal poller by reflection to
 * call private handlers and decoders directly. The constructor clears the synchronization context
 * while creating the manager, so worker reports arrive on pool threads where the tests can poll
 * for them. Dispose stops the worker. Simulation tests check request ids, failed answers and the
 * reset of feature availability. Decoder tests feed answer strings and lamp states to the poller
 * and check the parsed results. DecodeEntry first waits for the worker's first pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CallaRel.Pages;
using VDT.ApplicationFramework.CommunicationLayer;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// The warning lamp test's manager: simulation requests, event memory and feature availability.
    /// No ECU is attached, so the worker finds no protocol. The decoders of ECU answers are private
    /// and are reached by reflection.
    /// </summary>
    public class WarningTestLampManagerTests : IDisposable
    {
        /// <summary>
        /// NonPublic is included so reflection finds the private poller field and its private
        /// methods.
        /// </summary>
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly WarningTestLampManager objManager;
        private readonly object objPoller;

        public WarningTestLampManagerTests()
        {
            // Without a synchronization context the worker's reports arrive on the thread pool.
            SynchronizationContext objContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                objManager = new WarningTestLampManager();
            }
            finally
            {
                // The previous context is restored in finally, so later code on this thread is
                // unaffected even if construction throws.
                SynchronizationContext.SetSynchronizationContext(objContext);
            }
            // Every reflection call below targets this poller object, not the manager.
            objPoller = typeof(WarningTestLampManager).GetField("objInternalDataPoller", Instance).GetValue(objManager);
        }

        public void Dispose()
        {
            // Stops the worker started by the constructor so it does not keep running after the
            // test.
            objManager.StopInternalMachine();
        }

        [Fact]
        public void SimulationRequestsWithoutEcu_AreAnsweredAsFailedUnderTheirIds()
        {
            List<SimulationResultEventArgs> lstResults = new List<SimulationResultEventArgs>();
            // Answers arrive on pool threads, hence the lock around the shared list.
            objManager.event_SimulatedHandler += (sender, e) => { lock (lstResults) { lstResults.Add(e); } };
            RequestEventInformation objFirst = new RequestEventInformation() { FaultCode = "123456" };
            RequestEventInformation objSecond = new RequestEventInformation() { FaultCode = "654321" };

            int iFirstId = objManager.RequestSimulatedEventAsynch(objFirst);
            int iSecondId = objManager.RequestSimulatedEventAsynch(objSecond);

            // Ids start at 1 for a new manager, rise by one, and are also written into each
            // request object.
            Assert.Equal(new[] { 1, 2 }, new[] { iFirstId, iSecondId });
            Assert.Equal(new[] { 1, 2 }, new[] { objFirst.RequestID, objSecond.RequestID });
            Assert.True(WaitFor(() => { lock (lstResults) { return lstResults.Count == 2; } }));
            // The ids are sorted because the two answers may arrive in either order.
            Assert.Equal(new[] { 1, 2 }, lstResults.Select(x => x.SimulationID).OrderBy(x => x));
            Assert.All(lstResults, x => Assert.False(x.SimulationSuccess));
        }

        [Fact]
        public void SimulationWithoutEcu_SetsFeatureAvailabilityBackToUnknown()
        {
            // Availability is first raised to Available through the poller's handler, so the later
            // fall back to Unknown can be observed.
            Invoke(objPoller, "OnFeatureAvailibilityChanged", new FeatureAvailableEventArgs(FeatureAvailable.Available));
            Assert.Equal(FeatureAvailable.Available, objManager.FeatureAvailableInECU);

            objManager.RequestSimulatedEventAsynch(new RequestEventInformation() { FaultCode = "123456" });

            Assert.True(WaitFor(() => objManager.FeatureAvailableInECU == FeatureAvailable.Unknown));
        }

        [Fact]
        public void StoppedMachine_AnswersNoLaterRequest()
        {
            int iAnswers = 0;
            objManager.event_SimulatedHandler += (sender, e) => Interlocked.Increment(ref iAnswers);

            objManager.StopInternalMachine();
            // The pause lets the worker actually stop before the request is sent; the test then
            // waits 2.5 s for any answer.
            Thread.Sleep(1500);
            objManager.RequestSimulatedEventAsynch(new RequestEventInformation() { FaultCode = "123456" });

            Assert.False(WaitFor(() => iAnswers > 0, 2500));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EventMemoryReport_SetsTheListOnlyWhenItsDataIsValid(bool bDataIsValid)
        {
            List<SimulatedEventMemEntry> lstEntries = new List<SimulatedEventMemEntry>() { new SimulatedEventMemEntry() };

            Invoke(objPoller, "OnEventMemoryChanged", new EventMemoryAventArgs() { DataIsValid = bDataIsValid, EventMemoryInformation = lstEntries });

            Assert.Equal(bDataIsValid, objManager.EventMemoryIsAvailable);
            // Assert.Same shows that a valid report stores the very list instance it carried; an
            // invalid one leaves the info null.
            Assert.Same(bDataIsValid ? lstEntries : null, objManager.EventMemoryInfo);
        }

        /// <summary>
        /// Row 1: count 02 followed by two three-byte entries, 12 34 E0 and 56 78 E0; each yields a
        /// request of 17 plus the entry's first two bytes. "58 0B" claims eleven entries but
        /// carries none and still gives an empty list. The answer starting 7F gives null.
        /// </summary>
        [Theory]
        [InlineData("58 02 12 34 E0 56 78 E0", new[] { "17 12 34", "17 56 78" })]
        [InlineData("58 00", new string[0])]
        [InlineData("58 0B", new string[0])]
        [InlineData("7F 18 12", null)]
        public void KwpEventList_GivesOneReadRequestPerListedEntry(string strAnswer, string[] astrExpected)
        {
            List<string> lstRequests = (List<string>)Invoke(objPoller, "CheckDTSList", strAnswer);

            Assert.Equal(astrExpected, lstRequests == null ? null : lstRequests.ToArray());
        }

        /// <summary>
        /// ResultState 0 and -100 both decode; the -1 row of the next test gives no entry.
        /// </summary>
        [Theory]
        [InlineData(0, "E0", EventStates.active)]
        [InlineData(-100, "60", EventStates.active)]
        [InlineData(0, "5F", EventStates.passive)]
        public void KwpEventEntry_IsDecodedIntoCodePriorityCounterAndState(int iResultState, string strStatus, EventStates objExpectedState)
        {
            // Byte 4 status, bytes 6, 5 and 7 the event code, byte 9 priority, byte 11 counter.
            string strAnswer = "57 01 00 00 " + strStatus + " 34 12 56 00 03 00 05";

            SimulatedEventMemEntry objEntry = DecodeEntry(iResultState, strAnswer);

            Assert.NotNull(objEntry);
            Assert.Equal("123456", objEntry.FaultCode);
            Assert.Equal(3, objEntry.Priority);
            Assert.Equal(5, objEntry.OccurenceCounter);
            Assert.Equal(objExpectedState, objEntry.EventState);
        }

        [Theory]
        [InlineData(-1, "57 01 00 00 E0 34 12 56 00 03 00 05")]
        [InlineData(0, "7F 17 12")]
        [InlineData(0, "57 01 00 00 E0 34 12")]
        public void KwpEventEntry_FailedNegativeOrShortAnswer_GivesNoEntry(int iResultState, string strAnswer)
        {
            Assert.Null(DecodeEntry(iResultState, strAnswer));
        }

        [Theory]
        [InlineData(LampStates.NotAvailable, LampStates.NotAvailable, LampStates.NotAvailable, 0xFF)]
        [InlineData(LampStates.LampOff, LampStates.LampOff, LampStates.LampOff, 0xC0)]
        [InlineData(LampStates.LampOff, LampStates.LampOff, LampStates.LampOn, 0xC1)]
        [InlineData(LampStates.LampOff, LampStates.LampOff, LampStates.NotUsed, 0xC2)]
        [InlineData(LampStates.LampOff, LampStates.LampOn, LampStates.LampOff, 0xC4)]
        [InlineData(LampStates.LampOn, LampStates.LampOff, LampStates.LampOff, 0xD0)]
        [InlineData(LampStates.NotUsed, LampStates.LampOff, LampStates.LampOff, 0xE0)]
        public void DirectCanMessageLampByte_PacksRedAmberProtectUnderFixedTopBits(LampStates objRed, LampStates objAmber, LampStates objProtect, int iExpected)
        {
            // Per the rows, each lamp takes two bits (off 00, on 01, not used 10, not available
            // 11): red at bits 4-5, amber at 2-3, protect at 0-1, with bits 6 and 7 set. For
            // example, amber on gives 0xC0 | 0x04 = 0xC4, and all not available gives 0xFF.
            DiagnosticLampStates objLamps = new DiagnosticLampStates() { RedStopLampState = objRed, AmberStopLampState = objAmber, ProtectLampState = objProtect };

            BitArray objBits = (BitArray)Invoke(objPoller, "GetDiagnosticLampStateBitArray", objLamps);

            int iByte = 0;
            // BitArray index i becomes bit i of the byte, so index 0 is the least significant bit.
            for (int i = 0; i < objBits.Length; i++)
            {
                iByte |= objBits[i] ? 1 << i : 0;
            }
            Assert.Equal(8, objBits.Length);
            Assert.Equal(iExpected, iByte);
        }

        private SimulatedEventMemEntry DecodeEntry(int iResultState, string strAnswer)
        {
            // The worker creates the description lookup on its first pass.
            FieldInfo objIniField = objPoller.GetType().GetField("eventINImanager", Instance);
            // eventINImanager is filled in asynchronously by the worker, so decoding is only
            // attempted once it exists.
            Assert.True(WaitFor(() => objIniField.GetValue(objPoller) != null));
            CommunicationResult objResult = new CommunicationResult() { ResultState = iResultState, Result = strAnswer };
            return (SimulatedEventMemEntry)Invoke(objPoller, "CheckEventEntry", objResult);
        }

        private static object Invoke(object objTarget, string strMethod, object objArgument)
        {
            // GetMethod by name alone requires a single method with that name, and any exception
            // inside arrives wrapped in TargetInvocationException.
            return objTarget.GetType().GetMethod(strMethod, Instance).Invoke(objTarget, new[] { objArgument });
        }

        private static bool WaitFor(Func<bool> objCondition, int iTimeoutMs = 10000)
        {
            // The condition is tested before the deadline, so a condition that becomes true on the
            // last poll still returns true.
            DateTime dtEnd = DateTime.UtcNow.AddMilliseconds(iTimeoutMs);
            while (!objCondition())
            {
                if (DateTime.UtcNow > dtEnd)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
