/*
 * Checks that lengths follow the document's units through the converter and the formatter, that
 * the logger writes into a fixed folder under the temporary folder, and how ConduitRoutingHelper
 * rounds feet and inches to a fraction.
 */
using System;
using System.IO;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Logging;
using Xunit;

namespace Calrerel.Electrical.Revit.Tests
{
    [Collection("Settings folder")]
    public class UnitsAndLoggingTests
    {
        [Fact]
        public void LengthsAreShownInTheDocumentsUnits()
        {
            var document = TestModelFile.Empty();
            var converter = new Revit.FeetAndInchesConverter(document);
            var formatter = new Revit.DoubleFormatter(document.GetUnits());

            // 1.5 feet is 1 foot and 6 inches; the formatter is expected to give the same text as
            // the converter for 2.25.
            Assert.Equal("1' - 6\"", converter.Convert(1.5, false));
            Assert.Equal(converter.Convert(2.25, false), formatter.Format(2.25));
            // With the second argument true a zero length is shown as empty text; with false it is
            // still written out.
            Assert.Equal("", converter.Convert(0.0, true));
            Assert.NotEqual("", converter.Convert(0.0, false));
        }

        [Fact]
        public void LogIsWrittenToTheTempFolder()
        {
            // The GUID makes the message unique, so finding it proves this call wrote to the log
            // file rather than some earlier run.
            string message = "setup check " + Guid.NewGuid().ToString("N");

            LogManager.Logger.Info(message);

            string logFile = Path.Combine(Path.GetTempPath(), "Calrerel.Electrical.Revit", "Log.txt");
            Assert.Contains(message, File.ReadAllText(logFile));
        }

        [Fact]
        public void FeetAndInchFractionsAreRoundedToTheDenominator()
        {
            Assert.Equal("1'-6\"", Helpers.ConduitRoutingHelper.FormatFeetInchFraction(1.5, 16));
            // 0.0625 feet is 0.75 inches, shown as 3/4 with zero feet; -(2 + 1.5 / 12) feet is 2
            // feet 1.5 inches with one leading sign.
            Assert.Equal("0'-3/4\"", Helpers.ConduitRoutingHelper.FormatFeetInchFraction(0.0625, 16));
            Assert.Equal("-2'-1 1/2\"", Helpers.ConduitRoutingHelper.FormatFeetInchFraction(-(2 + 1.5 / 12), 16));
        }
    }
}
