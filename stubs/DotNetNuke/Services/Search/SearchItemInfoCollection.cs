// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Collections.Generic;

namespace DotNetNuke.Services.Search
{
    public class SearchItemInfoCollection : List<SearchItemInfo>
    {
    }
}
