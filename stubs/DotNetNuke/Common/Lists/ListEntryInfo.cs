// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
