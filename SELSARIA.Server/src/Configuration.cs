/*
 * Static state for a configuration section handler: two diagnostic switches plus thirteen integer
 * and two boolean settings, all starting at zero or false.
 */
using System.Configuration;
using System.Diagnostics;

namespace SELSARIA.Server
{
    public partial class Configuration : IConfigurationSectionHandler
    {
        /// <summary>
        /// Named through nameof, so it is enabled by a switch called traceSwitch in the
        /// application's diagnostics configuration and is off when none is set.
        /// </summary>
        private static readonly BooleanSwitch traceSwitch = new(nameof(traceSwitch), $@"Trace switch for {typeof(Configuration).Assembly.GetName().Name} messages.");
        /// <summary>
        /// Read the same way, from a switch called debugSwitch.
        /// </summary>
        private static readonly BooleanSwitch debugSwitch = new(nameof(debugSwitch), "Activates debug mode. [Russian Roulette: Pull the trigger or not.]");
        /// <summary>
        /// Static fields, so all instances share a single copy of each setting.
        /// </summary>
        private static int setting01;
        private static int setting02;
        private static int setting03;
        private static int setting04;
        private static int setting05;
        private static int setting06;
        private static int setting07;
        private static int setting08;
        private static int setting09;
        private static int setting10;
        private static int setting11;
        private static int setting12;
        private static int setting13;
        private static bool flag01;
        private static bool flag02;
    }
}
