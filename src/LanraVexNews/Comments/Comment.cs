/*
 * Two serializable data carriers. Comment holds one comment on an article: its author or anonymous
 * name, text, votes, approval and deletion flags, the commenter's email and IP, and the comment it
 * replies to with its depth. ResponseMeta bundles a block of rendered comment HTML with counts of
 * items loaded and still remaining, plus a button caption.
 */
using System;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Host;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Comments
{
[Serializable]
public class Comment
{
	public int CommentID { get; set; }
	public int PortalID { get; set; }
	public int ArticleID { get; set; }
	public int UserID { get; set; }
	public string AnonymName { get; set; }
	public string CommentText { get; set; }
	public DateTime DateAdded { get; set; }
	public int GoodVotes { get; set; }
	public int BadVotes { get; set; }
	public bool Approved { get; set; }
	public string CommentersEmail { get; set; }

	/// <summary>
	/// ReplayCommentID names the comment this one answers, and ReplayLevel gives its nesting depth.
	/// </summary>
	public int ReplayCommentID { get; set; }
	public int ReplayLevel { get; set; }

	public string CommenterIP { get; set; }
    public bool IsDeleted { get; set; }

}

[Serializable]
public class ResponseMeta
{
	public string CommentsHtml { get; set; }
	public int ItemsLoaded { get; set; }
	public int ItemsRemaining { get; set; }
	public string ButtonText { get; set; }
}
}
