// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// DNN's lists (countries, regions) live in its database, which is not here: no list has entries.
using System.Collections.Generic;

namespace DotNetNuke.Common.Lists
{
    public class ListController
    {
        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName)
        {
            return new List<ListEntryInfo>();
        }

        public IEnumerable<ListEntryInfo> GetListEntryInfoItems(string listName, string parentKey)
        {
            return new List<ListEntryInfo>();
        }

        public ListEntryInfo GetListEntryInfo(int entryId)
        {
            return null;
        }
    }
}
