// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// DNN's search indexer calls GetModifiedSearchDocuments on a module's business controller.
using System;
using System.Collections.Generic;
using DotNetNuke.Services.Search.Entities;

namespace DotNetNuke.Entities.Modules
{
    public abstract class ModuleSearchBase
    {
        public abstract IList<SearchDocument> GetModifiedSearchDocuments(ModuleInfo moduleInfo, DateTime beginDateUtc);
    }
}
