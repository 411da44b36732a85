// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Collections.Specialized;
using System.Xml;

namespace DotNetNuke.Framework.Providers
{
    /// <summary>One &lt;add&gt; element of a provider section.</summary>
    public class Provider
    {
        private readonly NameValueCollection _attributes = new NameValueCollection();

        public Provider(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute attribute in attributes)
            {
                _attributes.Add(attribute.Name, attribute.Value);
            }
            Name = _attributes["name"];
        }

        public string Name { get; private set; }

        /// <summary>Every attribute of the element.</summary>
        public NameValueCollection Attributes
        {
            get { return _attributes; }
        }
    }
}
