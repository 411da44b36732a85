// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Registered in web.config for the <dotnetnuke><data> section:
//   <configSections><sectionGroup name="dotnetnuke"><section name="data"
//     type="DotNetNuke.Framework.Providers.ProviderConfigurationHandler, Stubs" /></sectionGroup></configSections>
// It keeps the section's XML; ProviderConfiguration reads it.
using System.Configuration;
using System.Xml;

namespace DotNetNuke.Framework.Providers
{
    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
