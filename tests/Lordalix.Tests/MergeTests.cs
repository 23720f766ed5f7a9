/*
 * Runs the INI merge tool under Mono in a temporary folder. Settings from Current.ini are merged
 * into Installed.ini, and the previous Installed.ini is kept as Installed_OLD.ini. Current values
 * and comments win, keys found only in Installed are added, sections found only in Current are
 * carried over, and keys before the first section end up in [General]. A missing file or argument
 * stops the tool before it writes anything.
 */
using System.IO;
using Tests.Common;
using Xunit;

namespace Lordalix.Tests
{
    public class MergeTests
    {
        private const string Exe = "CalreVel.WELDANIX.Merge.exe";

        [Fact]
        public void MergeKeepsCurrentValuesAddsNewKeysAndKeepsCurrentOnlySections()
        {
            string dir = Run.TempDir();
            // LogLevel comes before any section, and "!" lines are comments tied to the following
            // key.
            File.WriteAllLines(Path.Combine(dir, "Current.ini"), new[] { "LogLevel=3", "[Database]", "! the host", "Host=db01", "Local=1", "[END_SECTION]", "[Local]", "Printer=P1", "[END_SECTION]" });
            File.WriteAllLines(Path.Combine(dir, "Installed.ini"), new[] { "LogLevel=1", "[Database]", "! new host", "Host=localhost", "Timeout=30", "[END_SECTION]" });

            Assert.Contains("End of INI Merge", Run.Mono(Exe, "Current.ini Installed.ini", dir));

            string merged = File.ReadAllText(Path.Combine(dir, "Installed.ini"));
            // Carriage returns are removed so the checks hold whatever line endings the tool
            // writes, and top-level keys land in a [General] section.
            Assert.Contains("[General]\nLogLevel=3\n[END_SECTION]", merged.Replace("\r", ""));
            // Shows the expected order: Current's comment and Host, then the new Timeout key, then
            // Current's own Local key.
            Assert.Contains("[Database]\n! the host\nHost=db01\nTimeout=30\nLocal=1\n[END_SECTION]", merged.Replace("\r", ""));
            Assert.Contains("[Local]\nPrinter=P1\n[END_SECTION]", merged.Replace("\r", ""));
            // The replaced Host=localhost survives only in the backup file.
            Assert.Contains("Host=localhost", File.ReadAllText(Path.Combine(dir, "Installed_OLD.ini")));
        }

        [Fact]
        public void MissingFileOrArgumentStopsBeforeWriting()
        {
            string dir = Run.TempDir();
            File.WriteAllText(Path.Combine(dir, "Current.ini"), "A=1");

            Assert.Contains("Invalid source/destination file path", Run.Mono(Exe, "Current.ini Missing.ini", dir));
            Assert.Contains("Invalid arguments", Run.Mono(Exe, "Current.ini", dir));
            // Only Current.ini remains, so neither failure created or renamed a file.
            Assert.Single(Directory.GetFiles(dir));
        }
    }
}
