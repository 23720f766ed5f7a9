/*
 * Exposes the loginConfig settings from Login.config: the login executable's path and the
 * named-pipe address it serves. Each setting falls back to its default when absent.
 */
using System.Configuration;

namespace Rad.RPCBroker.Common.Client
{
    public class LoginConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("ViewerPath", DefaultValue = "Rad.CalreVel.Login/Rad.CalreVel.Login.exe")]
        public string ViewerPath
        {
            get
            {
                return (string)this["ViewerPath"];
            }
        }

        [ConfigurationProperty("ViewerUri", DefaultValue = "net.pipe://localhost/RPCBrokerService")]
        public string ViewerUri
        {
            get
            {
                return (string)this["ViewerUri"];
            }
        }
    }
}
