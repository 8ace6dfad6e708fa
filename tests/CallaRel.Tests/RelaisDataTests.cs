/*
 * Checks that Reset returns a relay row to idle, clearing every flag, text field and state that
 * was filled in beforehand.
 */
using CallaRel.Pages;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// One row of the relay test.
    /// </summary>
    public class RelaisDataTests
    {
        [Fact]
        public void Reset_ReturnsATestedRowToIdle()
        {
            // Every member gets a non-default value, so any member that Reset leaves untouched
            // makes one of the assertions fail.
            RelaisData objRow = new RelaisData()
            {
                RelaisIsAvailable = true,
                DataIsValid = true,
                SignalIsInverted = true,
                IsSwitchedON = true,
                PIN = "X1.12",
                SignalName = "Retarder",
                Port = "P3",
                TestRequest = "30 01 07",
                RelayState = RelaisState.ERROR,
                InSingleTestMode = true,
            };

            objRow.Reset();

            // The flags are combined into one assertion, so a failure does not say which flag
            // stayed set.
            Assert.False(objRow.RelaisIsAvailable || objRow.DataIsValid || objRow.SignalIsInverted || objRow.IsSwitchedON || objRow.InSingleTestMode);
            Assert.Equal(new[] { "", "", "", "" }, new[] { objRow.PIN, objRow.SignalName, objRow.Port, objRow.TestRequest });
            Assert.Equal(RelaisState.NotEvaluated, objRow.RelayState);
        }
    }
}
