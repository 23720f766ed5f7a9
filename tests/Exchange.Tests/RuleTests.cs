/*
 * Calls ExchangeSensorProgram's static methods directly, passing PSObjects built from anonymous
 * objects in place of PowerShell results. ResultOutput and isExchange2010 are static fields that
 * the methods write, so each test sets them before calling and then reads them afterwards. The
 * tests cover how properties become channel values, the exceptions for empty or multi-object
 * input, the text kept when no content-index error message is present, and how the product version
 * sets the Exchange 2010 flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using ExchangeSensorPS;
using Lordalix.Xml;
using Xunit;

namespace Exchange.Tests
{
    /// <summary>
    /// The rules the channels rest on, through the sensor's own static methods.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// AsPSObject wraps each anonymous object so that its properties appear as PSObject
        /// properties, as they would in real cmdlet output.
        /// </summary>
        private static Collection<PSObject> Objects(params object[] items) => new Collection<PSObject>(items.Select(PSObject.AsPSObject).ToList());

        [Fact]
        public void PropertiesBecomeValuesByTheirUnit()
        {
            // Reset first, because ParseStatis adds its results to whatever document ResultOutput
            // holds.
            ExchangeSensorProgram.ResultOutput = new Prtg("Ok");
            // Channels 7 to 9 are appended to the mailbox mapping, and since no "Unknown" property
            // exists, channel 9 yields no result.
            ExchangeSensorProgram.ParseStatis(Objects(new
            {
                TotalItemSize = "1.5 GB (1,610,612,736 bytes)",
                ItemCount = 7,
                LastLogonTime = DateTime.Now.AddHours(-36.5),
                Status = "Resynchronizing",
                ContentIndexState = "NotAState"
            }), Types.Mailbox.Concat(new[] { Tuple.Create(7, "Status"), Tuple.Create(8, "ContentIndexState"), Tuple.Create(9, "Unknown") }).ToArray());

            var results = ExchangeSensorProgram.ResultOutput.Results;
            // Results follow the mapping order and skip channels without a matching property.
            Assert.Equal(new[] { "1", "2", "5", "7", "8" }, results.Select(r => r.Channel));
            // The byte count in parentheses is taken, not the "1.5 GB" figure.
            Assert.Equal(1610612736, results[0].IntValue);
            Assert.Equal(7, results[1].IntValue);
            // A logon 36.5 hours ago becomes the float value 36.5.
            Assert.Equal(36.5, results[2].FloatValue);
            Assert.Equal(Types.DbStates["Resynchronizing"], results[3].IntValue);
            // The unrecognized content-index state "NotAState" is expected to give 2.
            Assert.Equal(2, results[4].IntValue);
        }

        [Fact]
        public void EmptyOrAmbiguousResultsAbort()
        {
            // Zero objects and two objects each abort with an exception, because the channels need
            // exactly one object.
            Assert.Equal("no result from remote system, check settings",
                Assert.Throws<Exception>(() => ExchangeSensorProgram.ParseStatis(Objects(), Types.Mailbox)).Message);
            Assert.Equal("Ambiguous result-set, check settings",
                Assert.Throws<Exception>(() => ExchangeSensorProgram.ParseStatis(Objects(new { ItemCount = 1 }, new { ItemCount = 2 }), Types.Mailbox)).Message);
        }

        [Fact]
        public void MissingContentIndexErrorMessageLeavesTheText()
        {
            ExchangeSensorProgram.ResultOutput = new Prtg("Ok");
            // A null ContentIndexErrorMessage must not alter the text, and only channels 3 and 9
            // of the DAG mapping are filled.
            ExchangeSensorProgram.ParseStatis(Objects(new { ContentIndexState = "Healthy", ContentIndexErrorMessage = (string)null }), Types.DatabaseDAG);
            Assert.Equal("Ok", ExchangeSensorProgram.ResultOutput.Text);
            Assert.Equal(new[] { "3", "9" }, ExchangeSensorProgram.ResultOutput.Results.Select(r => r.Channel));
        }

        [Fact]
        public void VersionBelow15IsExchange2010()
        {
            // Reset before each call, so the assertion shows what that call itself set.
            ExchangeSensorProgram.isExchange2010 = false;
            ExchangeSensorProgram.GetExchangeProductVersion(Objects(new { IsE14OrLater = true, IsE15OrLater = false, AdminDisplayVersion = "Version 14.3 (Build 123.4)" }));
            Assert.True(ExchangeSensorProgram.isExchange2010);

            ExchangeSensorProgram.isExchange2010 = false;
            ExchangeSensorProgram.GetExchangeProductVersion(Objects(new { IsE14OrLater = true, IsE15OrLater = true, AdminDisplayVersion = "Version 15.1 (Build 2507.6)" }));
            Assert.False(ExchangeSensorProgram.isExchange2010);
        }
    }
}
