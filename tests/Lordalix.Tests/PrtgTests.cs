/*
 * Builds Prtg documents in memory and compares their ToString output with all spaces and line
 * breaks removed. That stripping is why "Free %" is expected as "Free%". The tests cover the error
 * form of the document, the per-channel elements, and culture-independent number formatting.
 */
using System.Globalization;
using System.Threading;
using Lordalix.Xml;
using Xunit;

namespace Lordalix.Tests
{
    public class PrtgTests
    {
        [Fact]
        public void ErrorDocumentHoldsOnlyErrorAndText()
        {
            // The true argument produces an error document, and results added later are left out
            // of it.
            Prtg prtg = new Prtg("Timeout", true);
            prtg.Results.Add(new Result("ignored", 1));

            Assert.Equal("<prtg><error>1</error><text>Timeout</text></prtg>", prtg.ToString().Replace(" ", "").Replace("\n", "").Replace("\r", ""));
        }

        [Fact]
        public void ChannelsCarryValueUnitModeAndLimitsInInvariantCulture()
        {
            // Under de-DE, 12.5 would normally print as "12,5", so the "12.5" expected below shows
            // that values are written in the invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Prtg prtg = new Prtg("OK");
            // A double value adds <float>1</float>, and the limit elements follow limitMode in the
            // order shown below.
            prtg.Results.Add(new Result("Free %", 12.5) { Unit = UnitType.Percent, LimitMode = true, LimitMinWarning = 10, LimitMinError = 5, DecimalMode = DecimalModeType.All });
            // A long value adds no float element, and an empty ValueLookup writes no lookup
            // element.
            prtg.Results.Add(new Result("Blocks", 7L) { Unit = UnitType.Count, Mode = ModeType.Difference, ValueLookup = "" });
            // Uses a numeric channel 3 with value 2, and Warning adds <warning>1</warning>.
            prtg.Results.Add(new Result(3, 2) { Warning = true });

            string xml = prtg.ToString().Replace(" ", "").Replace("\n", "").Replace("\r", "");

            Assert.Contains("<result><channel>Free%</channel><value>12.5</value><float>1</float><unit>Percent</unit><decimalMode>All</decimalMode><limitMode>1</limitMode><limitMinWarning>10</limitMinWarning><limitMinError>5</limitMinError></result>", xml);
            Assert.Contains("<result><channel>Blocks</channel><value>7</value><unit>Count</unit><mode>Difference</mode></result>", xml);
            Assert.Contains("<result><channel>3</channel><value>2</value><warning>1</warning></result>", xml);
            Assert.EndsWith("<text>OK</text></prtg>", xml);
        }
    }
}
