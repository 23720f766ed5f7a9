/*
 * Sends Console.Out to a StringWriter to check the PRTG XML documents that ExitToPRTG and
 * HandleError write, and the Environment.ExitCode each one sets. The finally block restores both
 * so later tests see the real console and exit code 0.
 */
using System;
using System.IO;
using Xunit;

namespace CustomSensors.Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void ResultsAndErrorsSetTheExitCodePrtgReads()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // A string value is written with <float>1</float> and its text is escaped ("<ms>"
                // becomes "&lt;ms&gt;"); the warning return gives exit code 1.
                Globals.ExitToPRTG("1.25", "jitter <ms>", Globals.eReturn.PrtgWarning, false, new DebugWriter());
                Assert.Equal(1, Environment.ExitCode);
                // An integer value gets no float tag, and OK gives exit code 0.
                Globals.ExitToPRTG(7, "jobs", Globals.eReturn.OK, false, null);
                Assert.Equal(0, Environment.ExitCode);
                Exception error = new InvalidOperationException("outer", new Exception("inner"));
                error.Data["queue"] = "q1";
                // The error document joins the message, the exception type, each Data entry as
                // key=value and the inner exception's message, and sets exit code 2.
                Globals.HandleError(error, null, false);
                Assert.Equal(2, Environment.ExitCode);
            }
            finally
            {
                Console.SetOut(console);
                Environment.ExitCode = 0;
            }

            // "\r" is removed and the trailing newline trimmed so that the split yields exactly
            // three lines on any platform.
            Assert.Equal(new[]
            {
                "<prtg><result><channel>Value</channel><value>1.25</value><float>1</float></result><text>jitter &lt;ms&gt;</text></prtg>",
                "<prtg><result><channel>Value</channel><value>7</value></result><text>jobs</text></prtg>",
                "<prtg><error>1</error><text>ErrorDetails:outer Type:InvalidOperationException Data:queue=q1 Details: inner</text></prtg>"
            }, output.ToString().Replace("\r", "").TrimEnd().Split('\n'));
        }
    }
}
