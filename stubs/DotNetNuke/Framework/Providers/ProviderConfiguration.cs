// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Read from web.config: <dotnetnuke><data defaultProvider="..."><providers><add name="..."
// objectQualifier="..." databaseOwner="..." /></providers></data></dotnetnuke>
// (section registered with ProviderConfigurationHandler).
using System.Collections;
using System.Configuration;
using System.Xml;

namespace DotNetNuke.Framework.Providers
{
    public class ProviderConfiguration
    {
        private readonly Hashtable _providers = new Hashtable();

        public string DefaultProvider { get; private set; }

        /// <summary>The providers by name.</summary>
        public Hashtable Providers
        {
            get { return _providers; }
        }

        /// <summary>The named section of &lt;dotnetnuke&gt;, or null when web.config has none.</summary>
        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            var section = ConfigurationManager.GetSection("dotnetnuke/" + strProvider) as XmlNode;
            if (section == null)
            {
                return null;
            }
            var configuration = new ProviderConfiguration();
            XmlAttribute defaultProvider = section.Attributes["defaultProvider"];
            configuration.DefaultProvider = defaultProvider == null ? null : defaultProvider.Value;
            XmlNode providers = section.SelectSingleNode("providers");
            if (providers != null)
            {
                foreach (XmlNode node in providers.ChildNodes)
                {
                    if (node.Name == "add")
                    {
                        var provider = new Provider(node.Attributes);
                        configuration._providers[provider.Name] = provider;
                    }
                }
            }
            return configuration;
        }
    }
}
