// Stand-in for Argotic's syndication library (reads and writes RSS/Atom through System.Xml): only what the module calls.
namespace Argotic.Syndication.Specialized
{
    /// <summary>
    /// A Really Simple Discovery document; the module only creates one.
    /// </summary>
    public class RsdDocument
    {
    }
}
