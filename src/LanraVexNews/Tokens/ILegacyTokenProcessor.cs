/*
 * Internal contract, since it has no access modifier, for older token handling: replacing event
 * user and article tokens in text, cleaning up event user tokens, and removing CF tokens.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Common.View;

namespace EvriRen.Modules.LanraVexNews.Tokens
{
    interface ILegacyTokenProcessor
    {
        string EventUserTokenCleanUp(string text);
        string EventUserTokenReplace(string text, int portalId, int moduleId, int? tabId, SharingInfo sharingInfo);
        string ArticleTokenReplace(string text, int portalId, int? tabId, SharingInfo sharingInfo, string legacyListInstance = "");
        string RemoveCFTokens(string text);
    }
}
