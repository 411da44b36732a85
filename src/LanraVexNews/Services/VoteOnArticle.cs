/*
 * Records a like or dislike on one article and answers with a small JSON status object.
 * CustomValidate parses itemId, checks the Vote value and looks for a per-item cookie, storing the
 * parsed id in a field that Process_Request later uses. Process_Request adds the vote through the
 * data layer, clears the related cache for the portal and writes either the new count or an error
 * message.
 */
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;
using EvriRen.Modules.LanraVexnews.Library;
using System;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EvriRen.Modules.LanraVexNews.Services
{
    public class VoteOnArticle : HttpHandlerBase, IRequiresSessionState
    {
        private int itemId;

        /// <summary>
        /// Returns true when itemId does not parse, when Vote is missing or is neither Like nor
        /// Dislike (the comparison is case sensitive), or when the item cookie is present; it
        /// returns false only when all three checks pass.
        /// </summary>
        protected override bool CustomValidate(HttpContext context)
        {
            if (!StringHelpers.TryParseIntPrimaryKeySql(context.Request["itemId"], out this.itemId))
            {
                return true;
            }

            if (string.IsNullOrEmpty(context.Request["Vote"]) || context.Request["Vote"] != "Like" && context.Request["Vote"] != "Dislike")
            {
                return true;
            }

            // The cookie name embeds the item id, so item 42 checks "LanraVexNews42". A repeat
            // vote is refused only while the client still sends that cookie.
            if (context.Request.Cookies["LanraVexNews" + this.itemId.ToString()] != null)
            {
                return true;
            }

            return false;
        }

        protected override void Process_Request(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;

            int votes = 0;
            try
            {
                if (!this.validBaseParameters)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Write(DataContractHelper.Serialize(new ResponseInfo(false, "Generic Error Please Contact Support")));
                    this.CompleteContext(context);
                    return;
                }
                // The count returned by the data layer becomes the message, so a stored total of
                // 17 is sent as message "17" with success true.
                if (context.Request["Vote"] == "Like")
                {
                    votes = DataAccess.AddArticleGoodVote(this.itemId);
                }
                else if (context.Request["Vote"] == "Dislike")
                {
                    votes = DataAccess.AddArticleBadVote(this.itemId);
                }
                edsCacheManager.ClearNewsArticleAndRotatorCacheByPortal(this.portalId, this.itemId);
                // An Expires of -1 marks the reply as already stale, so browsers do not reuse a
                // cached count.
                context.Response.Expires = -1;
                context.Response.StatusCode = 200;
            }
            catch
            {
                // Any exception from the vote or from the cache clearing lands here, so a vote
                // that was already stored can still produce a 500 reply.
                context.Response.StatusCode = 500;
                context.Response.Write(DataContractHelper.Serialize(new ResponseInfo(false, "Generic Error Please Contact Support")));
                this.CompleteContext(context);
                return;
            }

            context.Response.Write(DataContractHelper.Serialize(new ResponseInfo(true, votes.ToString())));
            this.CompleteContext(context);
        }

        [DataContract(Name = "response")]
        public class ResponseInfo
        {
            public ResponseInfo(bool success, string message)
            {
                this.Success = success;
                this.Message = message;
            }

            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "message")]
            public String Message { get; set; }
        }
    }
}
