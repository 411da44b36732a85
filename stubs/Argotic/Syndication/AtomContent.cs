// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
namespace Argotic.Syndication
{
    /// <summary>
    /// The content of an Atom entry and its content type.
    /// </summary>
    public class AtomContent
    {
        public AtomContent(string content, string contentType)
        {
            Content = content;
            ContentType = contentType;
        }

        public string Content { get; set; }
        public string ContentType { get; set; }
    }
}
