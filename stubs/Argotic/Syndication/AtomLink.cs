// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
using System;

namespace Argotic.Syndication
{
    /// <summary>
    /// A link of an Atom entry; Relation is the rel attribute ("alternate" when absent).
    /// </summary>
    public class AtomLink
    {
        public AtomLink(Uri href)
        {
            Uri = href;
            Relation = "alternate";
        }

        public Uri Uri { get; set; }
        public string Relation { get; set; }
    }
}
