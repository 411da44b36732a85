// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
using System.Collections.Generic;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.WebApi.LanraVexsimpleForum.Models;

namespace EvriRen.WebApi.LanraVexsimpleForum.DbContext
{
    /// <summary>
    /// The forum's topics. No forum is installed here: there are no topics, and a topic posted
    /// is not stored (id 0).
    /// </summary>
    public static class TopicDB
    {
        public static int GetTopicsCount(PortalSettings portalSettings, UserInfo userInfo, Filter filter)
        {
            return 0;
        }

        public static List<TopicMeta> GetTopics(PortalSettings portalSettings, UserInfo userInfo, Filter filter)
        {
            return new List<TopicMeta>();
        }

        public static TopicMeta GetTopicMeta(PortalSettings portalSettings, UserInfo userInfo, int topicId, ModuleInfo moduleInfo)
        {
            return null;
        }

        public static Topic GetTopic(int topicId)
        {
            return null;
        }

        public static int PostTopic(int portalId, Topic topic)
        {
            return 0;
        }

        public static void PutTopic(PortalSettings portalSettings, Topic topic)
        {
        }

        public static int GetTopicCommentsCount(int topicId)
        {
            return 0;
        }
    }
}
