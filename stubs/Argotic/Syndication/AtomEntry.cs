// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Argotic.Syndication
{
    /// <summary>
    /// One Atom entry. Elements of other namespaces (for instance content:encoded) are kept as
    /// its extensions.
    /// </summary>
    public class AtomEntry
    {
        internal static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        public AtomEntry()
        {
            Links = new Collection<AtomLink>();
            Extensions = new List<XElement>();
        }

        public AtomTextConstruct Title { get; set; }
        public AtomTextConstruct Summary { get; set; }
        public AtomContent Content { get; set; }
        public DateTime PublishedOn { get; set; }
        public Collection<AtomLink> Links { get; private set; }
        public IEnumerable<XElement> Extensions { get; private set; }

        internal static AtomEntry Read(XElement element)
        {
            var entry = new AtomEntry();
            XElement title = element.Element(Atom + "title");
            XElement summary = element.Element(Atom + "summary");
            XElement content = element.Element(Atom + "content");
            if (title != null) entry.Title = new AtomTextConstruct(title.Value);
            if (summary != null) entry.Summary = new AtomTextConstruct(summary.Value);
            if (content != null) entry.Content = new AtomContent(content.Value);

            XElement published = element.Element(Atom + "published") ?? element.Element(Atom + "updated");
            DateTime publishedOn;
            if (published != null && DateTime.TryParse(published.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out publishedOn))
                entry.PublishedOn = publishedOn;

            foreach (XElement link in element.Elements(Atom + "link"))
            {
                string href = (string)link.Attribute("href");
                if (string.IsNullOrEmpty(href)) continue;
                var atomLink = new AtomLink(new Uri(href, UriKind.RelativeOrAbsolute));
                atomLink.Relation = (string)link.Attribute("rel") ?? "alternate";
                entry.Links.Add(atomLink);
            }

            entry.Extensions = element.Elements().Where(e => e.Name.Namespace != Atom).Select(e => new XElement(e)).ToList();
            return entry;
        }

        /// <summary>
        /// The entry written as an Atom entry element; the navigator stands on the document root.
        /// </summary>
        public XPathNavigator CreateNavigator()
        {
            var element = new XElement(Atom + "entry");
            if (Title != null) element.Add(new XElement(Atom + "title", Title.Content));
            foreach (AtomLink link in Links)
                element.Add(new XElement(Atom + "link", new XAttribute("rel", link.Relation), new XAttribute("href", link.Uri.ToString())));
            if (PublishedOn != default(DateTime)) element.Add(new XElement(Atom + "published", XmlConvert.ToString(PublishedOn, XmlDateTimeSerializationMode.RoundtripKind)));
            if (Summary != null) element.Add(new XElement(Atom + "summary", Summary.Content));
            if (Content != null) element.Add(new XElement(Atom + "content", Content.Content));
            foreach (XElement extension in Extensions)
                element.Add(new XElement(extension));
            return new XDocument(element).CreateNavigator();
        }
    }
}
