/*
 * Builds a Config with five items and checks how parseArguments fills them and reports failures.
 * Item names match case-insensitively, and unset items keep their default or stay null. Errors
 * come back through the out string and name the item or rule that failed.
 */
using Lordalix.Config;
using Xunit;

namespace Lordalix.Tests
{
    public class ConfigTests
    {
        private static Config.Config Sensor()
        {
            // Host must be given with a value, Debug accepts an empty value, Type defaults to
            // "SU", Port defaults to 104 within the range 1 to 65535, and Count has no default.
            Config.Config config = new Config.Config();
            config.Items.Add(new ConfigItem("Host", "host", "Host", true));
            config.Items.Add(new ConfigItem("Debug", "debug", "Debug", false, true));
            config.Items.Add(new ConfigItem("Type", "type", "Type", "SU"));
            config.Items.Add(new ConfigItemInteger("Port", "port", "Port", 104) { Minimum = 1, Maximum = 65535 });
            config.Items.Add(new ConfigItemInteger("Count", "count", "Count", false));
            return config;
        }

        [Fact]
        public void ArgumentsFillItemsFoundByNameIgnoringCase()
        {
            Config.Config config = Sensor();

            // "-debug=" stores an empty string, not null.
            Assert.True(config.parseArguments(new[] { "-host=pacs", "-PORT=4242", "-debug=" }, out string error));
            Assert.Equal("", error);
            Assert.Equal("pacs", config["host"]);
            Assert.Equal(4242, (int)config["port"]);
            Assert.Equal("", config["Debug"]);
            Assert.Equal("SU", config["TYPE"]);
            // Count was not passed and has no default, so it reads as null.
            Assert.Null(config["count"]);
        }

        [Theory]
        [InlineData("-port=104", "-host")]
        [InlineData("-host=", "-host")]
        [InlineData("-host=a -port=0", "between 1 and 65535")]
        [InlineData("-host=a -port=x", "not an integer")]
        public void BadArgumentsFailNamingTheItem(string args, string message)
        {
            // Splitting on spaces gives one argument per item. The first case omits -host
            // entirely, and the second gives it an empty value.
            Assert.False(Sensor().parseArguments(args.Split(' '), out string error));
            Assert.Contains(message, error);
        }
    }
}
