using System;
using System.IO;
using System.Text.RegularExpressions;
using Tests.Common;
using Xunit;

namespace Exchange.Tests
{
    /// <summary>
    /// J10 and J11: the sensor run as a process through the stand-in launcher, over the stand-in's
    /// exchange.json.
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// Ends in a space so the item arguments can be appended directly.
        /// </summary>
        private const string Logon = "-server=mbx01.corp.example -user=CORP\\prtg -password=Secret!1 ";

        private static string Sensor(string args, string dataFile = null)
        {
            var output = Run.Program("dotnet", "\"" + Path.Combine(Run.Dir, "ExchangeStandIn.dll") + "\" " + args, out _, null, null, ("EXCHANGE_STANDIN_DATA", dataFile));
            // Removes whitespace only between a closing and an opening angle bracket, so "<a>\n
            // <b>" becomes "<a><b>" while text inside elements is kept.
            return Regex.Replace(output, ">\\s+<", "><").Trim();
        }

        /// <summary>
        /// For example, Channel(2, "25") gives
        /// "&lt;channel&gt;2&lt;/channel&gt;&lt;value&gt;25&lt;/value&gt;", the inside of one
        /// result element.
        /// </summary>
        private static string Channel(int id, string value) => "<channel>" + id + "</channel><value>" + value + "</value>";

        [Fact]
        public void MetaItemsListNamesAndIds()
        {
            Assert.Contains("<item><name>Alice Example</name><id>5b0c1f9e-2d3a-4b5c-8d9e-0f1a2b3c4d5e</id></item>", Sensor(Logon + "-item=metamailbox"));

            // Public folders are listed as the folder name, " - " and the full path, and the
            // IPM_SUBTREE root must not appear.
            var folders = Sensor(Logon + "-item=metapublicfolder");
            Assert.Contains("<name>Reports - \\Sales\\Reports</name><id>000000001A447390AA6611CD9BC800AA002FC45A0300C3</id>", folders);
            Assert.DoesNotContain("IPM_SUBTREE", folders);

            var databases = Sensor(Logon + "-item=metadatabases");
            Assert.Contains("<name>DB02</name><id>9a8b7c6d-1e2f-4a3b-8c4d-5e6f7a8b9c0d</id>", databases);
            Assert.Contains("<name>PFDB01</name>", databases);

            // For DAG databases and queues the name also serves as the id, so the whole document
            // is compared.
            Assert.Equal("<prtg><item><name>DB01</name><id>DB01</id></item></prtg>", Sensor(Logon + "-item=metadatabasesdag"));
            Assert.Equal("<prtg><item><name>MBX01</name><id>MBX01</id></item></prtg>", Sensor(Logon + "-item=metaqueue"));
        }

        [Fact]
        public void WorkItemsGiveChannels()
        {
            // The two channels are joined by "</result><result>", so this also checks that channel
            // 1 comes directly before channel 2.
            Assert.Contains(Channel(1, "1610612736") + "</result><result>" + Channel(2, "1523"),
                Sensor(Logon + "-item=mailbox -object=5b0c1f9e-2d3a-4b5c-8d9e-0f1a2b3c4d5e"));
            Assert.Contains(Channel(1, "3145728") + "</result><result>" + Channel(2, "25"),
                Sensor(Logon + "-item=publicfolder -object=\\Sales\\Reports"));
            Assert.Contains(Channel(1, "972722094080"), Sensor(Logon + "-item=mailboxdatabase -object=3f2c8b1e-5a7d-4c1b-9e0a-1b2c3d4e5f60"));

            var backup = Sensor(Logon + "-item=backup -object=9a8b7c6d-1e2f-4a3b-8c4d-5e6f7a8b9c0d");
            // A Last Full Backup reported as null gives value 0 with the warning flag set, plus an
            // explanatory text.
            Assert.Contains(Channel(1, "0") + "<warning>1</warning>", backup);
            Assert.Contains("Last Full Backup property was reported as 'null'", backup);

            // Uses a different server than Logon, and the active copy is reported in the text.
            var dag = Sensor("-server=mbx02.corp.example -user=CORP\\prtg -password=Secret!1 -item=dag -object=DB01");
            Assert.Contains(Channel(1, "1") + "</result><result>" + Channel(2, "0") + "</result><result>" + Channel(3, "1") + "</result><result>" + Channel(4, "3"), dag);
            Assert.Contains("<text>ActiveDbCopy: mbx01</text>", dag);

            // Secret!1 in Base64 in place of the plain password.
            Assert.Equal("<prtg><result>" + Channel(1, "10") + "</result><result>" + Channel(2, "2") + "</result><result>" + Channel(3, "1")
                + "</result><result>" + Channel(4, "4") + "</result><text>Ok</text></prtg>",
                Sensor("-server=mbx01.corp.example -user=CORP\\prtg -password= -secpw=U2VjcmV0ITE= -item=queue"));
        }

        [Fact]
        public void UnmountedDatabaseFailsAndIsRemounted()
        {
            // Gives each run a private copy, since the second call below depends on the state that
            // the first call leaves in this file.
            var data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "exchange.json"), data);
            try
            {
                var args = Logon + "-item=mailboxdatabase -object=9a8b7c6d-1e2f-4a3b-8c4d-5e6f7a8b9c0d ";
                // With remount requested, the unmounted database gives an error document whose
                // text mentions the remount attempt.
                Assert.Equal("<prtg><error>1</error><text> Ok The Database is currently not mounted. Trying to remount...</text></prtg>",
                    Sensor(args + "-unmount=error -remount=true", data));
                // Without -remount, channel 3 reads 1, which relies on the remount the previous
                // call recorded in data.
                Assert.Contains(Channel(3, "1"), Sensor(args + "-unmount=error", data));
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary copy is always removed.
                File.Delete(data);
            }
        }

        [Fact]
        public void ObjectMatchingNothingIsAnError()
        {
            // An unknown object id produces an error document rather than empty channels.
            Assert.Equal("<prtg><error>1</error><text> No Mailbox with ID 'nobody' found</text></prtg>", Sensor(Logon + "-item=mailbox -object=nobody"));
        }
    }
}
