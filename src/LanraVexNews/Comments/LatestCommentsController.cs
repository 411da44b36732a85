/*
 * LatestCommentsController holds link settings as plain properties: social parameters,
 * query-string parameters, the friendly-URL switch, and the default module and tab ids. Its two
 * HTML methods return an empty string. RecentComment adds an ArticleLink to a Comment and turns it
 * into a URL through GarleRioLinkManager.CreateArticleLink. That call passes the comment's own id,
 * so the link can point at this comment inside the article.
 */
using System;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Comments
{
public class LatestCommentsController
{
	private string _SocialParams;
	public string SocialParams {
		get { return _SocialParams; }
		set { _SocialParams = value; }
	}
	private string _QueryStringParameters;
	public string QueryStringParameters {
		get { return _QueryStringParameters; }
		set { _QueryStringParameters = value; }
	}
	private Boolean _UseFriendlyUrls;
	public Boolean UseFriendlyUrls {
		get { return _UseFriendlyUrls; }
		set { _UseFriendlyUrls = value; }
	}
	private int _LinkDefaultModuleId;
	public int LinkDefaultModuleId {
		get { return _LinkDefaultModuleId; }
		set { _LinkDefaultModuleId = value; }
	}
	private int _LinkDefaultTabId;
	public int LinkDefaultTabId {
		get { return _LinkDefaultTabId; }
		set { _LinkDefaultTabId = value; }
	}
	public string GetItemHtml()
	{
		return string.Empty;
	}
	public string GetHtml()
	{
		return string.Empty;
	}
}
public class RecentComment : Comment
{
	private ArticleLink _ArticleLink;
	public ArticleLink ArticleLink {
		get { return _ArticleLink; }
		set { _ArticleLink = value; }
	}
	/// <summary>
	/// Uses friendly URLs and passes no social, user or category parameters.
	/// </summary>
	public string GetLink()
	{
		return GetLink(true, null, null, null);
	}

	/// <summary>
	/// ArticleLink must be set before calling, because every link value is read from it.
	/// socialParams and userIDParameter are joined into one argument. C# treats null as empty when
	/// concatenating, so two nulls give "" and "a" plus null gives "a". PortalId is passed twice,
	/// once as the article's portal and once as the final argument.
	/// </summary>
	public string GetLink(bool useFriendlyUrls, string socialParams, string userIDParameter, string categoryURLParameter)
	{

		return GarleRioLinkManager.CreateArticleLink(
			useFriendlyUrls,
			this.ArticleLink.PortalId,
			this.ArticleLink.ArticleId.ToString(),
			this.ArticleLink.RecurringId,
			this.ArticleLink.Title,
			this.ArticleLink.TitleLink,
			this.ArticleLink.DetailType,
			this.ArticleLink.DetailTypeData,
			this.ArticleLink.LinkModuleId,
			this.ArticleLink.LinkTabId,
			socialParams + userIDParameter,
			categoryURLParameter, this.CommentID,
			this.ArticleLink.PortalId);
	}
}
}
