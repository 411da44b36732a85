// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
namespace Argotic.Syndication
{
    /// <summary>
    /// The content of an Atom entry.
    /// </summary>
    public class AtomContent
    {
        public AtomContent(string content)
        {
            Content = content;
        }

        public string Content { get; set; }
    }
}
