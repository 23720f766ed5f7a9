/*
 * Reads the two settings of the loginConfig section: the helper program's path and the named-pipe
 * address template. Callers replace the template's "{id}" placeholder with the Windows session id.
 */
using System.Configuration;

namespace CalreVel.Broker.Common.Client
{
    public class CalreVelLoginConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("ViewerPath", DefaultValue = "CalreVel.Broker.Login/CalreVel.Broker.Login.exe")]
        public string ViewerPath
        {
            get
            {
                return (string)this["ViewerPath"];
            }
        }
        [ConfigurationProperty("ViewerUri", DefaultValue = "net.pipe://localhost/CalreVelBrokerService/{id}")]
        public string ViewerUri
        {
            get
            {
                return (string)this["ViewerUri"];
            }
        }
    }
}
