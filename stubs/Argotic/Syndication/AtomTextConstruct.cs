// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
namespace Argotic.Syndication
{
    /// <summary>
    /// A human-readable Atom text (title, summary).
    /// </summary>
    public class AtomTextConstruct
    {
        public AtomTextConstruct(string content)
        {
            Content = content;
        }

        public string Content { get; set; }
    }
}
