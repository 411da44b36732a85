// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Argotic.Syndication
{
    /// <summary>
    /// An Atom 1.0 feed: its entries, read from a feed document.
    /// </summary>
    public class AtomFeed
    {
        public AtomFeed()
        {
            Entries = Enumerable.Empty<AtomEntry>();
        }

        public IEnumerable<AtomEntry> Entries { get; set; }

        /// <summary>
        /// Reads the Atom feed at the address (a web address or a file). A document whose root is
        /// not an Atom feed throws a FormatException; one that is not XML, an XmlException.
        /// </summary>
        public static AtomFeed Create(Uri source)
        {
            XDocument document = XDocument.Load(source.IsFile ? source.LocalPath : source.AbsoluteUri);
            XElement root = document.Root;
            if (root == null || root.Name != AtomEntry.Atom + "feed")
                throw new FormatException("The document at " + source + " is not an Atom feed.");

            var feed = new AtomFeed();
            feed.Entries = root.Elements(AtomEntry.Atom + "entry").Select(AtomEntry.Read).ToList();
            return feed;
        }
    }
}
