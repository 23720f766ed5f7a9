/*
 * Runs the section handler example under Mono and checks that its printed settings and flags match
 * the values read from its configuration section.
 */
using Tests.Common;
using Xunit;

namespace Lordalix.Tests
{
    public class SectionHandlerTests
    {
        [Fact]
        public void ExampleReadsAttributesAndElementsOfItsSection()
        {
            string output = Run.Mono("SELSARIA.Server.Example.exe", "");

            Assert.Contains("setting01=10 setting02=20 setting03=0", output);
            Assert.Contains("setting13=130 flag01=True flag02=True", output);
        }
    }
}
