/*
 * Tests DoubleValueObject under the invariant culture: assigning Value keeps it, shows it with two
 * decimals and raises change notifications, while assigning FormatedValue parses the text or falls
 * back to "n.a.". The constructor and Dispose swap the thread culture so "." parses as the decimal
 * point on any machine.
 */
using System;
using System.Globalization;
using System.Threading;
using CallaRel.Pages;
using VDT.BasicApplicationLayer.Defines;
using Xunit;

namespace CallaRel.Tests
{
    /// <summary>
    /// The figures of the reporter's driving analysis dialog (consumption, costs per litre, mileage,
    /// currency conversion), which VDTReporter reads back through Value.
    /// </summary>
    public class DoubleValueObjectTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the caller's
        /// culture for Dispose to restore.
        /// </summary>
        private readonly CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;

        public DoubleValueObjectTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = objCulture;
        }

        [Fact]
        public void ValueSetByTheDialog_IsKeptShownWithTwoDecimalsAndAnnounced()
        {
            DoubleValueObject objConversion = new DoubleValueObject();
            string strChanged = "";
            objConversion.PropertyChanged += (sender, e) => strChanged += e.PropertyName + ";";

            objConversion.Value = 1.25;

            Assert.Equal(1.25, objConversion.Value);
            Assert.Equal("1.25", objConversion.FormatedValue);
            // Pins the order: FormatedValue is announced before Value.
            Assert.Equal("FormatedValue;Value;", strChanged);
        }

        [Theory]
        [InlineData(" 1234.567 ", "1234.57", 1234.567)]
        [InlineData("abc", "n.a.", Constants.dNotAvailable)]
        public void FormatedValue_ParsesTheTextOrFallsBackToNotAvailable(string strText, string strExpectedText, double dExpectedValue)
        {
            DoubleValueObject objValue = new DoubleValueObject();
            // A prior value of 3 shows that unparsable text replaces it with the not-available
            // constant rather than leaving it.
            objValue.FormatedValue = "3";

            objValue.FormatedValue = strText;

            Assert.Equal(strExpectedText, objValue.FormatedValue);
            Assert.Equal(dExpectedValue, objValue.Value);
        }
    }
}
